using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision2D
{
    /// <summary>
    /// A ray from Origin along Direction. By default it points along +Y from the zero vector.
    /// </summary>
    public class Ray2D
    {
        public Ray2D()
        {
            Direction = new Vector2(0, 1);
            Origin = Vector2.Zero;
        }

        /// <summary>
        /// Tests whether another ray intersects runs into this ray.
        /// </summary>
        /// <param name="ray">Other ray.</param>
        /// <returns>Whether interseciton occurred.</returns>
        public bool Intersects(Ray2D ray)
        {
            Vector2 dummy;
            return Intersects(ray, out dummy);
        }

        /// <summary>
        /// Tests whether another ray intersects run into this ray.
        /// </summary>
        /// <param name="ray">Other ray.</param>
        /// <param name="intersection">The intersection point.</param>
        /// <returns>Whether intersection occurred.</returns>
        public bool Intersects(Ray2D ray, out Vector2 intersection)
        {
            Vector2 r1 = Origin;
            Vector2 r2 = ray.Origin;

            Vector2 d1 = Direction;
            Vector2 d2 = ray.Direction;

            // Each ray becomes a line through its origin and origin plus direction. For example,
            // origin (1,2) and direction (0,3) give the points (1,2) and (1,5).
            float x3 = r1.X;
            float x4 = d1.X + r1.X;
            float y3 = r1.Y;
            float y4 = d1.Y + r1.Y;

            float x1 = r2.X;
            float x2 = d2.X + r2.X;
            float y1 = r2.Y;
            float y2 = d2.Y + r2.Y;

            bool does = Intersections.IntersectLines(x3, y3, x4, y4, x1, y1, x2, y2, out intersection);

            if (does)
            {
                // check forward, as a ray (as in unbounded line) is still a vector
                if (Vector2.Dot(intersection - r1, d1) < 0 || Vector2.Dot(intersection - r2, d2) < 0)
                {
                    return false;
                }

                return does;
            }

            return false;
        }

        public Vector2 Direction{ get; set; }
        public Vector2 Origin{ get; set; }
    }
}
