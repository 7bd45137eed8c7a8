/*
 * Contract for 2D collidable objects: position, transform, ID, geometry, enabled and bounds-only
 * flags, and three methods that each receive the CollisionPair2D and the other collidable.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision2D
{
    public interface ICollidable2D
    {
        Vector2 Position { get; set; }
        Matrix Transform { get; set; }

        uint CollisionID { get; set; }

        Geom2D Geom { get; }

        bool Enabled { get; set; }
        bool BoundsOnly { get; set; }

        bool Collision(CollisionPair2D pair, ICollidable2D collidable);
        void Seperation(CollisionPair2D pair, ICollidable2D collidable);
        void ContinuedCollision(CollisionPair2D pair, ICollidable2D collidable);
    }
}
