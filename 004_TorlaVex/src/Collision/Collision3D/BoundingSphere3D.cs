using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex.Collision.Collision3D
{
    /// <summary>
    /// The boundignsphere representation in 3D space
    /// </summary>
    public class BoundingSphere3D
    {
        float radius;

        public BoundingSphere3D(float radius)
        {
            this.radius = radius;
        }

        #region Properties
        /// <summary>
        /// The radius of the sphere
        /// </summary>
        public float Radius
        {
            get { return radius; }
            set { this.radius = value; }
        }

        #endregion

        #region Collision Check
        /// <summary>
        /// Performs a collisioon check against two bounding spheres
        /// to see if they intersection. we're using squared lengths here
        /// to improve the speed of the method
        /// </summary>
        /// <param name="sphere1">The furst sphere</param>
        /// <param name="sphere1Position">The position of the first</param>
        /// <param name="sphere2">The second sphere</param>
        /// <param name="sphere2Position">The position of the second</param>
        /// <returns>True if the spheres are colliding, false otherwise</returns>
        internal static bool Colliding(BoundingSphere3D sphere1, ref Vector3 sphere1Position,
            BoundingSphere3D sphere2, ref Vector3 sphere2Position)
        {
            //calculate the radius + between the two spheres
            float radii = sphere1.Radius + sphere2.Radius;

            //get the distance squared between the two positions
            float distanceSquared = STMaths.DistanceSquared(ref sphere1Position,
                        ref sphere2Position);

            //if the distance is less than or equal to the
            //two radii, then we're colliding
            if (distanceSquared <= radii*radii)
                return true;

            return false;
        }
        #endregion
    }
}
