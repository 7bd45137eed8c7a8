/*
 * Broad-phase 2D collider: registers collidables, clears them, and runs DoCollisions.
 */
namespace TorlaVex.Collision.Collision2D
{
    public interface IBroadPhaseCollider2D
    {
        void Add(ICollidable2D collidable);
        void Remove(ICollidable2D collidable);
        void Clear();
        void DoCollisions();
    }
}
