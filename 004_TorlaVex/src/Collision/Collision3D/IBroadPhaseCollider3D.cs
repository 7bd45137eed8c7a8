/*
 * Broad-phase 3D collider: registers collidables, clears them, and runs DoCollisions.
 */
namespace TorlaVex.Collision.Collision3D
{
    public interface IBroadPhaseCollider3D
    {
        void Add(ICollidable3D collidable);
        void Remove(ICollidable3D collidable);
        void Clear();
        void DoCollisions();
    }
}
