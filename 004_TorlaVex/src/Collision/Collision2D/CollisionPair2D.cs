using System;
using Microsoft.Xna.Framework;


namespace TorlaVex.Collision.Collision2D
{
    /// <summary>
    /// Holds the state of one pair of collidables between frames, so enter, stay and exit callbacks
    /// each fire at the right time.
    /// </summary>
    public class CollisionPair2D
    {
        #region Class Variables

        private STGame game;

        private CollisionManager2D collisionManager;

        private int index;

        private ICollidable2D collidable1, collidable2;  

        private bool collision;

        private byte check;

        private bool boundsCheckRequired;

        #endregion

        #region Properties

        public int Index
        {
            get
            {
                return index;
            }
        }

        public byte Check
        {
            get { return check; }
            set { check = value; }
        }

        public Vector2 Normal
        {
            get;
            set;
        }

        public float Penetration
        {
            get;
            set;
        }

        public ICollidable2D Collidable1
        {
            get
            {
                return collidable1;
            }
        }

        public ICollidable2D Collidable2
        {
            get
            {
                return collidable2;
            }
        }

        public bool Collision
        {
            get
            {
                return collision;
            }
        }

        public bool BoundsCheckRequired
        {
            get
            {
                return boundsCheckRequired;
            }
            set
            {
                boundsCheckRequired = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The pair starts empty; InitArbiter must run before TestCollision or Equals, which both
        /// read the collidables.
        /// </summary>
        public CollisionPair2D(STGame game, CollisionManager2D collisionManager)
        {
            this.game = game;

            this.collisionManager = collisionManager;
        }


        #endregion

        #region Pair Management

        /// <summary>
        /// Initial setup for the arbiter
        /// </summary>
        public void InitArbiter(int index, ICollidable2D collidable1, ICollidable2D collidable2)
        {
            // Set our index, indiciating it's place in the manager's list of pairs
            this.index = index;

            // Setup the collidables
            this.collidable1 = collidable1;
            // Either collidable can be first; Equals matches a pair in both orders.
            this.collidable2 = collidable2;

            // Set the collison flag to false to indiciated the two collidables are not colliding
            collision = false;

            // Flag that the bounds of the two collidables still need to be checked. The intersection
            // function will determine whether or not they are actually colliding
            boundsCheckRequired = true;

            // Normal and Penetration are cleared so a reused pair does not carry results from its
            // last owner.
            Normal = Vector2.Zero;
            Penetration = 0.0f;
        }

        /// <summary>
        /// Predominantly used to reset the arbiter, call the seperation event in case they were colliding before
        /// and reset the collidables and the collison flags
        /// </summary>
        public void Reset()
        {
            // Check to make sure we're not already seperated
            if (collision)
            {
                // Cleared first, as in Seperate, so a callback that calls Seperate does nothing.
                collision = false;

                // Call the seperation functions, in cases that a seperation event needs to called such
                // as sounds being played
                collidable1.Seperation(this, collidable2);
                // Both sides are told of the separation before the references are cleared below,
                // because the callbacks need them.
                collidable2.Seperation(this, collidable1);
            }

            // Reset the collidables
            collidable1 = null;
            // After this the pair holds no collidables, so TestCollision and Equals would fail
            // until InitArbiter runs again.
            collidable2 = null;

            // Make sure they're not seen as colliding
            collision = false;
        }

        /// <summary>
        /// Main test funtion to test the collidables for a frame. This function will only execute code if a pair is colliding
        /// for the first time, is no longer colliding or is continuing to collide. Pairs that are not colliding will silently
        /// exit the update loop
        /// </summary>
        public bool TestCollision()
        {
            // Check to see if the pair are colliding
            bool colliding = collisionManager.Colliding(this);

            // If they are colliding and have just newly collided...
            if (colliding && !collision)
            {
                // Set our flag
                collision = true;

                // Call the collision handlers of both collidables
                // Entry fires once, on the first frame the manager reports contact; later frames
                // go to ContinuedCollision.
                collidable1.Collision(this, collidable2);
                collidable2.Collision(this, collidable1);
            }
            // If they were colliding but then no longer are...
            else if (collision && !colliding)
            {
                // Call the seperation handler
                Seperate();
            }
            // If the pair were colliding and still are colliding...
            else
            {
                // Persistent collision
                if (colliding)
                {
                    // Runs every frame contact lasts, after the frame that fired Collision.
                    collidable1.ContinuedCollision(this, collidable2);
                    collidable2.ContinuedCollision(this, collidable1);
                }
            }

            //  Return our colliding flag
            return colliding;
        }

        /// <summary>
        /// Function to seperate the collidables in the pair
        /// </summary>
        public void Seperate()
        {
            // The flag guards against firing Seperation twice for one contact, whether it ends
            // here or in Reset.
            if (collision)
            {
                // The flag is cleared before the callbacks run, so a callback that calls Seperate
                // again does nothing.
                collision = false;

                collidable1.Seperation(this, collidable2);
                collidable2.Seperation(this, collidable1);
            }
        }

        #endregion

        #region Equals

        public override bool Equals(Object obj)
        {
            if (obj is CollisionPair2D)
            {
                CollisionPair2D pair = obj as CollisionPair2D;
                // Two pairs are equal when they hold the same two collision IDs, whatever their
                // order or index.
                return Equals(pair.collidable1, pair.collidable2);
            }
            return false;
        }

        public bool Equals(ICollidable2D collidable1, ICollidable2D collidable2)
        {
            // Matches on CollisionID, not on reference, in both orders: (A,B) equals (B,A).
            if ((collidable1.CollisionID == this.collidable1.CollisionID && collidable2.CollisionID == this.collidable2.CollisionID) ||
                (collidable1.CollisionID == this.collidable2.CollisionID && collidable2.CollisionID == this.collidable1.CollisionID))
            {
                return true;
            }
            return false;
        }

        #endregion


    }
}
