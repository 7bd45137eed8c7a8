/*
 * Finds broad-phase collision candidates by testing every unordered pair in the collision manager
 * and registering each pair it allows; no structure is kept here.
 */
namespace TorlaVex.Collision.Collision2D
{
    /// <summary>
    /// Implements a very simple, slow and perfectly accurate collider that simply checks every possible pair of collidables.
    /// </summary>
    public class BruteForceCollider2D : IBroadPhaseCollider2D
    {
        public BruteForceCollider2D(STGame game, CollisionManager2D collisionManager)
        {
            this.game = game;
            this.collisionManager = collisionManager;
        }

        private STGame game;
        private CollisionManager2D collisionManager;

        public void DoCollisions()
        {
            for (int i = 0; i < collisionManager.Count; i++)
            {
                // j starts at i + 1, so each pair is tested once and no collidable is paired with
                // itself; 4 collidables give 6 checks, n(n-1)/2.
                for (int j = i + 1; j < collisionManager.Count; j++)
                {
                    ICollidable2D collidable1 = collisionManager[i];
                    ICollidable2D collidable2 = collisionManager[j];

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
        public void Add(ICollidable2D collidable)
        {
        }

        public void Remove(ICollidable2D collidable)
        {
        }

        public void Clear()
        {
        }
    }
}
