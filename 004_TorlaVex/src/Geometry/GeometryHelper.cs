using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TorlaVex.Geometry
{
    /// <summary>
    /// Static geometry helper class to return geometry for primatives
    /// and vectors
    /// </summary>
    public class GeometryHelper
    {
        /// <summary>
        /// Function to take a point 'q' and project it onto a vector. Essentially this function will translate
        /// the point 'q' into a world space where it is only measured by the vector 'v'. This means in
        /// terms of the vectors dot product, 'q' can be measured as a dot product.
        /// </summary>
        public static float ProjectPointOntoVector(Vector3 p, Vector3 d, Vector3 q)
        {
            // Return the dot product of the vector and 'q' translated by the vector and the vector origin and 'q'
            return Vector3.Dot(d, q - p);
        }

        public static Vector3 GetClosestPointOnRay(Ray ray, Vector3 q)
        {
            // Call overload function
            return GetClosestPointOnRay(ray.Position, ray.Direction, q);
        }

        /// <summary>
        /// Allows points behind p (negative dp), so it acts on the full line, not a one-sided ray;
        /// d must be unit length.
        /// </summary>
        public static Vector3 GetClosestPointOnRay(Vector3 p, Vector3 d, Vector3 q)
        {
            float dp = ProjectPointOntoVector(p, d, q);
            
            return p + d*dp;
        }
                
        public static Vector3 GetClosestPointOnPlane(Plane plane, Vector3 q)
        {
            return GetClosestPointOnPlane(plane.Origin, plane.Normal, q); // call overloaded function
        }

        public static Vector3 GetClosestPointOnPlane(Vector3 p, Vector3 n, Vector3 q)
        {
            // Normal's dot product with the planes is the maginitude of p along n
            float dp = Vector3.Dot(p, n);

            // q['] = q + (d-dp) * n where d is the magnitude of q along n
            return q + (dp - Vector3.Dot(q, n))*n;
        }

        public static Vector3 GetClosestPointOnSphere(Sphere sphere, Vector3 q)
        {
            // Call overload function
            return GetClosestPointOnSphere(sphere.Origin, sphere.Radius, q);
        }

        public static Vector3 GetClosestPointOnSphere(Vector3 c, float r, Vector3 q)
        {
            // Closest point = c + r * (normalise(q-c))
            // normalise(q-c) is the direction from c towards q
            Vector3 normal = q - c;
            // When q equals c the direction has zero length and cannot be normalized.
            normal.Normalize();

            return c + normal * r;   
        }
    }
}
