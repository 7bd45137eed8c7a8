/*
 * Narrow-phase 2D tests, either on a pair or on two transformed shapes giving a normal and
 * distance; IShape2D supplies bounds and furthest points.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision2D
{
    public interface INarrowPhaseCollider2D
    {
        bool TestCollision(ref CollisionPair2D pair);
        bool TestCollision(IShape2D shape1, IShape2D shape2, ref Matrix transform1, ref Matrix transform2, out Vector2 normal, out float dis);
    }

    public interface IShape2D
    {
        AABB2D GetAABB();

        Vector2 GetFurthestPoint(ref Vector2 dir);

        int MaxPointCount { get; set; }
    }
}
