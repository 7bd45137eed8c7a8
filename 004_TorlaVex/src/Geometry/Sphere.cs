/*
 * Holds a sphere as a centre point and a radius, both settable after construction.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Geometry
{
    public class Sphere
    {
        public Sphere(Vector3 origin, float radius)
        {
            Origin = origin;
            Radius = radius;
        }

        public Vector3 Origin { get; set; }

        public float Radius { get; set; }
    }
}
