using TorlaVex.Misc;
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision2D
{
    public class BoundingSphere2D
    {
        private float radius;

        public BoundingSphere2D(float radius)
        {
            this.radius = radius;
        }

        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        /// <summary>
        /// Circles that only touch count as colliding, because the comparison is &lt;=.
        /// </summary>
        internal static bool Colliding(BoundingSphere2D sphere1, ref Vector2 sphere1Position, BoundingSphere2D sphere2, ref Vector2 sphere2Position)
        {
            float sphereDist = sphere1.Radius + sphere2.Radius;
            // Squared lengths are compared, which avoids a square root. For example, radii 2 and 3
            // collide when the squared distance is at most 25.
            float distance = STMaths.DistanceSquared(ref sphere1Position, ref sphere2Position);

            // If the squared distance is less than the square of the sum of the two spheres' radii.
            if (distance <= sphereDist * sphereDist)
                return true;
            return false;
        }
    }
}
