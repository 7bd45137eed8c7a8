/*
 * Internal narrow-phase 3D test on a CollisionPair3D passed by reference.
 */
namespace TorlaVex.Collision.Collision3D
{
    interface INarrowPhaseCollider3D
    {
        bool TestCollision(ref CollisionPair3D pair);
    }
}
