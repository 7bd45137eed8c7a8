/*
 * Contract for 3D collidable objects: position, transform, ID, geometry, enabled and bounds-only
 * flags, plus Collision and Seperation methods taking only the other object.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision3D
{
    public interface ICollidable3D
    {
        Vector3 Position { get; set; }
        Matrix Transform { get; set; }

        uint CollisionID { get; set; }

        /// <summary>
        /// Collision Geometry
        /// </summary>
        Geom3D Geom { get; }

        bool Enabled { get; set; }
        bool BoundsOnly { get; set; }

        bool Collision(ICollidable3D collidable);
        void Seperation(ICollidable3D collidable);
    }
}
