/*
 * Finds broad-phase collision candidates in 3D by testing every unordered pair in the collision
 * manager and registering each pair it allows; no structure is kept here.
 */
namespace TorlaVex.Collision.Collision3D
{
    /// <summary>
    /// Implements a very simple, slow and perfectly accurate collider that simply checks every possible pair of collidables.
    /// </summary>
    public class BruteForceCollider3D : IBroadPhaseCollider3D
    {
        public BruteForceCollider3D(STGame game, CollisionManager3D collisionManager)
        {
            this.game = game;
            this.collisionManager = collisionManager;
        }

        private STGame game;
        private CollisionManager3D collisionManager;

        public void DoCollisions()
        {
            for (int i = 0; i < collisionManager.Count; i++)
            {
                // Starting j at i + 1 visits each pair once, with the lower index first, and never
                // pairs a collidable with itself; 5 collidables give 10 checks.
                for (int j = i + 1; j < collisionManager.Count; j++)
                {
                    ICollidable3D collidable1 = collisionManager[i];
                    ICollidable3D collidable2 = collisionManager[j];

                    if (collisionManager.CanCollide(collidable1, collidable2))
                    {
                        collisionManager.RegisterBroadPhaseCollision(collidable1, collidable2, true);
                    }
                } 
            }
        }

        /// <summary>
        /// Left empty because DoCollisions reads the manager's collidables directly on each call.
        /// </summary>
        public void Add(ICollidable3D collidable)
        {
        }

        public void Remove(ICollidable3D collidable)
        {
        }

        public void Clear()
        {
        }
    }
}
