/*
 * Tracks collidable objects and turns their overlaps into pooled CollisionPair3D objects that
 * persist across frames while contact lasts. DoCollisions runs once per frame. It bumps a byte
 * frame counter and lets each broad-phase collider report candidates through
 * RegisterBroadPhaseCollision, which finds or creates a pair and stamps it with the counter. It
 * then tests every live pair and returns pairs no longer touching to the pool after calling
 * Seperate. Add and Remove keep the collidable list and every broad-phase collider in step, and
 * Remove also recycles the pairs that involve the removed object.
 */
using System;
using System.Collections.Generic;
using TorlaVex;
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision3D
{
    public class CollisionManager3D
    {

        private STGame game;
        /// <summary>
        /// Frame stamp compared against each pair's Check. As a byte it wraps from 255 back to 0.
        /// </summary>
        private byte check;

        // Keep track of the collidables added to the manager
        private List<ICollidable3D> collidables;

        // Keep track of all the the pairs to test against each other for collision
        private List<CollisionPair3D> collisionPairs;
        /// <summary>
        /// Pool of unused pairs. DoNarrowPhase and Remove both return pairs here, so they are
        /// reused instead of reallocated.
        /// </summary>
        private Queue<CollisionPair3D> deadPairs;

        // Contains references to all our BroadPhaseColliders
        private List<IBroadPhaseCollider3D> broadPhaseColliders;

        // The INarrowPhaseCollider used to perform detailed collision detection
        private INarrowPhaseCollider3D narrowPhaseCollider;

        public bool Enabled
        {
            get;
            set;
        }

        public bool DebugDraw
        {
            get;
            set;
        }

        public int Count
        {
            get
            {
                return collidables.Count;
            }
        }

        public ICollidable3D this[int index]
        {
            get
            {
                return collidables[index];
            }
        }

        public CollisionManager3D(STGame game, int capacity)
        {
            this.game = game;

            Enabled = true;

            collidables = new List<ICollidable3D>();
            broadPhaseColliders = new List<IBroadPhaseCollider3D>();
            // Every manager starts with a brute-force broad phase; AddBroadPhaseCollider can add
            // more.
            broadPhaseColliders.Add(new BruteForceCollider3D(game, this));

            collisionPairs = new List<CollisionPair3D>();
            collisionPairs.Capacity = capacity;
            deadPairs = new Queue<CollisionPair3D>();

            // Pre-fills the pool with capacity pairs, so the first capacity contacts allocate
            // nothing. The same number also sizes the live list.
            for (uint i = 0; i < capacity; i++)
                deadPairs.Enqueue(new CollisionPair3D(game, this));
        }

        public void Draw(Camera camera)
        {
            
        }

        public void Add(ICollidable3D collidable)
        {
            collidables.Add(collidable);
            foreach (IBroadPhaseCollider3D collider in broadPhaseColliders)
                collider.Add(collidable);
        }

        public void Remove(ICollidable3D collidable)
        {
            collidables.Remove(collidable);
            foreach (IBroadPhaseCollider3D collider in broadPhaseColliders)
                collider.Remove(collidable);

            // Its pairs go back to the pool; Reset tells both sides of a live contact that it ended.
            for (int index = collisionPairs.Count - 1; index >= 0; index--)
            {
                CollisionPair3D pair = collisionPairs[index];
                if (pair.Collidable1 == collidable || pair.Collidable2 == collidable)
                {
                    // Walking backwards lets RemoveAt drop entries without shifting the ones still
                    // to be visited.
                    collisionPairs.RemoveAt(index);
                    pair.Reset();
                    deadPairs.Enqueue(pair);
                }
            }
        }

        public void DoCollisions()
        {
            if (!Enabled)
                return;

            // Advanced before the broad phase, so the pairs it reports this frame receive the new
            // stamp.
            check++;

            DoBroadPhase();
            DoNarrowPhase();
        }

        private void DoBroadPhase()
        {
            // Tell each Broad Phase Collider to check for collisions
            foreach (IBroadPhaseCollider3D collider in broadPhaseColliders)
                collider.DoCollisions();
        }

        private void DoNarrowPhase()
        {
            for (int index = 0; index < collisionPairs.Count; index++)
            {
                CollisionPair3D pair = collisionPairs[index];

                // A pair the broad phase did not report this frame is still tested, but it is
                // forced to pass the bounds test first.
                if (pair.Check != check)
                    pair.BoundsCheckRequired = true;

                pair.TestCollision();

                // With no contact, the pair is told it separated and goes back to the pool. The
                // index-- makes the loop revisit the slot that RemoveAt just filled with the next
                // pair.
                if (!pair.Collision)
                {
                    pair.Seperate();
                    collisionPairs.RemoveAt(index);
                    deadPairs.Enqueue(pair);
                    index--;
                }
            }
        }

        internal void RegisterBroadPhaseCollision(ICollidable3D collidable1,
            ICollidable3D collidable2,
            bool boundsCheck)
        {
            CollisionPair3D pair = GetCollisionPair(collidable1, collidable2);
            // This stamp marks the pair as seen by the broad phase this frame, which DoNarrowPhase
            // compares against.
            pair.Check = check;
        }

        private CollisionPair3D GetCollisionPair(ICollidable3D collidable1,
            ICollidable3D collidable2)
        {
            // Orders the two so the higher CollisionID comes first. For IDs 3 and 7 the lookup
            // always uses (7, 3), whichever order the broad phase reported them in.
            if (collidable1.CollisionID < collidable2.CollisionID)
            {
                ICollidable3D tmp = collidable1;
                collidable1 = collidable2;
                collidable2 = tmp;
            }

            CollisionPair3D pair = null;
            // Linear search over live pairs, so each reported candidate costs time in proportion
            // to the number of current contacts.
            foreach (CollisionPair3D cp in collisionPairs)
            {
                if (cp.Equals(collidable1, collidable2))
                {
                    pair = cp;
                    break;
                }
            }

            if (pair == null)
            {
                // An empty pool falls back to allocating, so capacity is a starting size rather
                // than a limit.
                if (deadPairs.Count == 0)
                {
                    pair = new CollisionPair3D(game, this);
                }
                else
                {
                    pair = deadPairs.Dequeue();
                }

                // The list count is passed before appending, so it equals the index the pair is
                // about to occupy.
                pair.InitArbiter(collisionPairs.Count, collidable1, collidable2);
                collisionPairs.Add(pair);
            }

            return pair;
        }

        public bool BoundsIntersect(ICollidable3D collidable1, ICollidable3D collidable2)
        {
            Vector3 position1 = collidable1.Position;
            Vector3 position2 = collidable2.Position;

            BoundingSphere3D boundingSphere1 = collidable1.Geom.BoundingSphere;
            BoundingSphere3D boundingSphere2 = collidable2.Geom.BoundingSphere;

            // The cheaper sphere test gates the box test. Boxes are compared only when the spheres
            // overlap, and both tests use each collidable's current Position.
            if (BoundingSphere3D.Colliding(boundingSphere1, ref position1, boundingSphere2, ref position2))
            {
                AABB3D boundingBox1 = collidable1.Geom.BoundingBox;
                AABB3D boundingBox2 = collidable2.Geom.BoundingBox;
                return AABB3D.Colliding(boundingBox1, ref position1, boundingBox2, ref position2);
            }
            else
                return false;
        }

        public bool Colliding(CollisionPair3D pair)
        {
            // When no bounds check is required, the pair is assumed to overlap. If either side is
            // BoundsOnly, the answer stops here; otherwise the narrow phase runs only when the
            // bounds said yes.
            bool colliding = pair.BoundsCheckRequired ? BoundsIntersect(pair.Collidable1, pair.Collidable2) : true;

            if (!(pair.Collidable1.BoundsOnly || pair.Collidable2.BoundsOnly))
                if (colliding)
                    colliding = narrowPhaseCollider.TestCollision(ref pair);

            return colliding;
        }

        internal bool CanCollide(ICollidable3D collidable1, ICollidable3D collidable2)
        {
            // A collidable without geometry, or one that is disabled, never collides. This
            // overload needs both sides to pass.
            if (collidable1.Geom == null || collidable2.Geom == null)
                return false;

            if (!collidable1.Enabled || !collidable2.Enabled)
                return false;

            return true;
        }

        internal bool CanCollide(ICollidable3D collidable)
        {
            if (collidable.Geom == null)
                return false;

            if (!collidable.Enabled)
                return false;

            return true;
        }

        public void AddBroadPhaseCollider(IBroadPhaseCollider3D broadPhaseCollider)
        {
            broadPhaseColliders.Add(broadPhaseCollider);
            // The new collider is cleared and then given every collidable already added, so it
            // starts with the same set as the others.
            broadPhaseCollider.Clear();
            for (int index = 0; index < collidables.Count; index++)
                broadPhaseCollider.Add(collidables[index]);
        }

        private void SetNarrowPhaseCollider(INarrowPhaseCollider3D narrowPhaseCollider)
        {
            this.narrowPhaseCollider = narrowPhaseCollider;
        }

    }
}
