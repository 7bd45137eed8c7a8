/*
 * Tracks collidable objects, gives each a rising CollisionID and mirrors every addition and
 * removal into each registered broad-phase collider. DoCollisions bumps a round stamp, runs each
 * broad-phase collider, then walks the live collision pairs. RegisterBroadPhaseCollision finds or
 * creates the pair for two collidables and stamps it with the current round. The narrow phase
 * flags unstamped pairs for a bounds recheck, tests every pair and moves those whose Collision
 * flag ends false to a queue of reusable pairs. Colliding combines CanCollide, the bounds tests
 * and the narrow-phase collider into one answer for a pair.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace TorlaVex.Collision.Collision2D {
    /// <summary>
    /// 
    /// </summary>
    public class CollisionManager2D {
        private STGame game;
        /// <summary>
        /// Round stamp compared against each pair's Check; as a byte it wraps from 255 to 0, and
        /// only equality with a pair's Check is ever tested.
        /// </summary>
        private byte check;
        private List<ICollidable2D> collidables;
        private List<CollisionPair2D> collisionPairs;
        /// <summary>
        /// Pool of unused pairs; the constructor fills it with capacity pairs and GetCollisionPair
        /// allocates only when it is empty.
        /// </summary>
        private Queue<CollisionPair2D> deadPairs;
        private List<IBroadPhaseCollider2D> broadPhaseColliders;
        private INarrowPhaseCollider2D narrowPhaseCollider;
        /// <summary>
        /// Starts at 1 and grows by one per Add, so a collidable added again after Remove gets a
        /// new ID.
        /// </summary>
        private uint nextID = 1;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="game"></param>
        /// <param name="capacity"></param>
        public CollisionManager2D(STGame game, int capacity) {
            this.game = game;
            Enabled = true;
            collidables = new List<ICollidable2D>();
            broadPhaseColliders = new List<IBroadPhaseCollider2D>();
            collisionPairs = new List<CollisionPair2D>();
            collisionPairs.Capacity = capacity;
            deadPairs = new Queue<CollisionPair2D>();
            // Preallocates capacity pairs so the first capacity contacts need no allocation; a
            // capacity of 0 leaves the pool empty.
            for (uint i = 0; i < capacity; ++i)
                deadPairs.Enqueue(new CollisionPair2D(game, this));
        }

        ///<summary>
        ///
        ///</summary>
        public void Draw(Camera camera) {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collidable"></param>
        public void Add(ICollidable2D collidable) {
            // The ID is set before the collidable reaches any broad-phase collider, and
            // GetCollisionPair relies on IDs to order each pair.
            collidable.CollisionID = nextID++;
            collidables.Add(collidable);
            foreach (var colider in broadPhaseColliders) {
                colider.Add(collidable);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collidable"></param>
        public void Remove(ICollidable2D collidable) {
            collidables.Remove(collidable);
            foreach (var colider in broadPhaseColliders) {
                colider.Remove(collidable);
            }
            // Its pairs go back to the pool; Reset tells both sides of a live contact that it ended.
            for (int i = collisionPairs.Count - 1; i >= 0; --i) {
                var pair = collisionPairs[i];
                if (pair.Collidable1 == collidable || pair.Collidable2 == collidable) {
                    collisionPairs.RemoveAt(i);
                    pair.Reset();
                    deadPairs.Enqueue(pair);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void DoCollisions() {
            if (!Enabled) return;
            // New stamp for this round; the broad phase runs after it so pairs it reports carry
            // the new value.
            check++;
            DoBroadPhase();
            DoNarrowPhase();
        }

        /// <summary>
        /// 
        /// </summary>
        private void DoBroadPhase() {
            foreach (var phase in broadPhaseColliders)
                phase.DoCollisions();
        }

        /// <summary>
        /// 
        /// </summary>
        private void DoNarrowPhase() {
            for(int i = 0; i < collisionPairs.Count; ++i) {
                var pair = collisionPairs[i];
                // A pair the broad phase did not report this round, such as one kept alive from an
                // earlier round, has a stale Check and is told to redo the bounds test.
                if (pair.Check != check)
                    pair.BoundsCheckRequired = true;
                pair.TestCollision();
                // Removing at i and stepping i back keeps the loop on the element that slid into
                // slot i.
                if (!pair.Collision) {
                    collisionPairs.RemoveAt(i);
                    deadPairs.Enqueue(pair);
                    --i;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collidable1"></param>
        /// <param name="collidable2"></param>
        /// <param name="boundsCheck"></param>
        internal void RegisterBroadPhaseCollision(ICollidable2D collidable1, ICollidable2D collidable2, bool boundsCheck) {
            // Pairs with a missing Geom or a disabled side are never created or stamped.
            if (!CanCollide(collidable1, collidable2))
                return;
            var pair = GetCollisionPair(collidable1, collidable2);
            pair.Check = check;
        }

        private CollisionPair2D GetCollisionPair(ICollidable2D collidable1, ICollidable2D collidable2) {
            // Puts the higher ID first so the pair key does not depend on argument order: IDs 3
            // and 7 in either order become (7, 3).
            if (collidable1.CollisionID < collidable2.CollisionID) {
                var temp = collidable1;
                collidable1 = collidable2;
                collidable2 = temp;
            }
            CollisionPair2D pair = null;
            // Linear search over live pairs, so each lookup costs time proportional to the number
            // of current pairs.
            foreach (var p in collisionPairs) {
                if (p.Equals(collidable1, collidable2)) {
                    pair = p;
                    break;
                }
            }
            if (pair == null) {
                if (deadPairs.Count == 0)
                    pair = new CollisionPair2D(game, this);
                else
                    pair = deadPairs.Dequeue();
                // The index given is the count before the Add, which is the slot the pair takes in
                // collisionPairs.
                pair.InitArbiter(collisionPairs.Count, collidable1, collidable2);
                collisionPairs.Add(pair);
            }
            return pair;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collidable1"></param>
        /// <param name="collidable2"></param>
        /// <returns></returns>
        public bool BoundsIntersect(ICollidable2D collidable1, ICollidable2D collidable2) {
            // Positions are copied into locals so they can be passed by ref to the static tests.
            Vector2 position1 = collidable1.Position;
            Vector2 position2 = collidable2.Position;
            BoundingSphere2D collidable1Sphere = collidable1.Geom.BoundingSphere;
            BoundingSphere2D collidable2Sphere = collidable2.Geom.BoundingSphere;
            // The sphere test is a cheap early reject; only when the spheres overlap does the box
            // test decide.
            if (!BoundingSphere2D.Colliding(collidable1Sphere, ref position1, collidable2Sphere, ref position2))
                return false;
            var collidable1Box = collidable1.Geom.BoundingBox;
            var collidable2Box = collidable2.Geom.BoundingBox;
            return AABB2D.Colliding(collidable1Box, ref position1, collidable2Box, ref position2);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public bool Colliding(CollisionPair2D pair) {
            if (!CanCollide(pair.Collidable1, pair.Collidable2)) return false;
            // When the pair is not flagged for a bounds recheck, the bounds test is skipped and
            // treated as passed.
            bool boundsCheck = pair.BoundsCheckRequired ? BoundsIntersect(pair.Collidable1, pair.Collidable2) : true;
            // If either side is BoundsOnly the bounds result is the answer; otherwise a passing
            // bounds test is confirmed by the narrow-phase collider, which SetNarrowPhaseCollider
            // must have set or this throws a NullReferenceException.
            if (!pair.Collidable1.BoundsOnly && !pair.Collidable2.BoundsOnly)
                if (boundsCheck)
                    boundsCheck = narrowPhaseCollider.TestCollision(ref pair);
            return boundsCheck;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="broadPhaseCollider"></param>
        public void AddBroadPhaseCollider(IBroadPhaseCollider2D broadPhaseCollider) {
            broadPhaseColliders.Add(broadPhaseCollider);
            // Clearing first and then adding every existing collidable lets a collider join at any
            // time and still start in step with the manager's list.
            broadPhaseCollider.Clear();
            for(int i = 0; i < collidables.Count; ++i) {
                broadPhaseCollider.Add(collidables[i]);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="narrowPhaseCollider"></param>
        public void SetNarrowPhaseCollider(INarrowPhaseCollider2D narrowPhaseCollider) {
            this.narrowPhaseCollider = narrowPhaseCollider;
        }
        internal bool CanCollide(ICollidable2D collidable1, ICollidable2D collidable2) {
            // Both collidables need a Geom and must be Enabled; the single-argument overload
            // applies the same rule to one.
            if (collidable1.Geom == null || collidable2.Geom == null) return false;
            if (!collidable1.Enabled || !collidable2.Enabled) return false;
            return true;
        }
        internal bool CanCollide(ICollidable2D collidable) {
            if (collidable.Geom == null) return false;
            if (!collidable.Enabled) return false;
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public bool DebugDraw { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public int Count {
            get { return collidables.Count; }
        }
        /// <summary>
        /// 
        /// </summary>
        public ICollidable2D this[int index] {
            get { return collidables[index]; }
        }
    }
}
