/*
 * Static geometry queries: furthest-point search over point lists by largest dot product,
 * intersection of infinite 2D lines, and slab-based ray and segment tests against 3D axis-aligned
 * boxes. The ray test runs the per-axis slab routine over X, Y and Z, carrying one entry/exit
 * interval through all three. The segment test reuses the ray test and then rejects hits beyond
 * the segment's end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision
{
    /// <summary>
    /// Collection of static intersection functions. Functions vary from
    /// utility such as gettng a shapes furthest point to primative/primitive
    /// AABB collisions.
    /// </summary>
    public class Intersections
    {
        /// <summary>
        /// Returns the index of the point with the largest dot product with dir. Ties keep the
        /// earlier index because the comparison is strict, and an empty list returns 0. For dir
        /// (1,0) and points (0,0), (2,1), (2,5) the dots are 0, 2, 2, so the result is 1.
        /// </summary>
        public static int GetFurthestPoint(List<Vector2> points, ref Vector2 dir)
        {
            int point = 0;

            float maxDot = float.MinValue; // Reset the dot product
            for (int i = 0; i < points.Count; i++)
            {
                float dot = Vector2.Dot(dir, points[i]);
                if (maxDot < dot)
                {
                    maxDot = dot;
                    point = i;
                }
            }

            return point;
        }

        public static int GetFurthestPoint(List<Vector2> points, List<int> indices, ref Vector2 dir)
        {
            return GetFurthestPoint(points, indices, ref dir, float.MinValue);
        }

        /// <summary>
        /// Same search limited to the listed indices. Negative entries are skipped and only dots
        /// above minValue count. The result is a point index read back from indices, or -1 when
        /// nothing qualifies.
        /// </summary>
        public static int GetFurthestPoint(List<Vector2> points, List<int> indices, ref Vector2 dir, float minValue)
        {
            int point = -1;

            float maxDot = minValue; // Reset the dot product
            for (int i = 0; i < indices.Count; i++)
            {
                int index = indices[i];
                if (index >= 0)
                {
                    float dot = Vector2.Dot(dir, points[indices[i]]);
                    if (maxDot < dot)
                    {
                        maxDot = dot;
                        point = i;
                    }
                }
            }

            // If the point is -1 no valid index was found
            if (point == -1)
            {
                return point;
            }

            return indices[point];
        }

        /// <summary>
        /// Intersects the infinite lines through (x1,y1)-(x2,y2) and (x3,y3)-(x4,y4), so the point
        /// may lie outside both segments. For example, (0,0)-(2,2) and (0,2)-(2,0) give denom -8,
        /// side1 0, side2 -4 and the point (1,1).
        /// </summary>
        public static bool IntersectLines(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, out Vector2 intersectionPoint)
        {
            intersectionPoint = Vector2.Zero;

            float vec1, vec2;

            vec1 = x1 - x2;
            vec2 = x3 - x4;
            
            float vec3, vec4;

            vec3 = y1 - y2;
            vec4 = y3 - y4;

            float denom = vec1 * vec4 - vec3 * vec2;

            // A near-zero determinant means the lines are parallel or coincident; this is reported
            // as no intersection, with the point left at zero.
            if (Math.Abs(denom) < float.Epsilon)
            {                    
                return false;
            }

            float side1 = x1 * y2 - y1 * x2;
            float side2 = x3 * y4 - y3 * x4;

            intersectionPoint.X = (side1 * vec2 - side2 * vec1) / denom;
            intersectionPoint.Y = (side1 * vec4 - side2 * vec3) / denom;

            return true;
        }

        public static bool IntersectLineSegmentWithBox(Vector3 lineStart, Vector3 lineEnd, Vector3 boxPosition, Vector3 boxHalfSize)
        {
            return false;
        }

        public static bool IntersectLineSegmentAABB(Vector3 lineStart, Vector3 lineEnd, Vector3 aabbMin, Vector3 aabbMax, out float distance, out Vector3 intersectionPoint)
        {
            Vector3 direction = lineEnd - lineStart;
            
            // Normalizing makes the distance returned by the ray test a length in world units
            // along the segment.
            direction.Normalize();

            // Try to intersect
            if (IntersectRayAABB(lineStart, direction, aabbMin, aabbMax, out distance, out intersectionPoint))
            {
                // Check if intersection point is indeed on our line
                float newDistance = Vector3.Dot(intersectionPoint - lineEnd, -direction);
                // This dot product is negative only when the hit lies past lineEnd.
                if (newDistance < 0) // No
                {
                    return false;
                }
                // Yes!
                return true;
            }
            return false;
        }

        public static bool IntersectRayAABB(Vector3 rayOrigin, Vector3 rayDirection, Vector3 aabbMin, Vector3 aabbMax, out float distance, out Vector3 intersectionPoint)
        {          
            distance = float.MaxValue;
            intersectionPoint = Vector3.Zero;

            // Starting tmin at 0 discards hits behind the origin. If the origin is inside the box,
            // distance is 0 and the point is the origin itself.
            float tmin = 0.0f;
            float tmax = float.MaxValue;

            // All three axes narrow the same tmin/tmax interval, and any one of them can end the
            // test early.
            if(!IntersectRaySlabComponent(rayDirection.X, rayOrigin.X, aabbMin.X, aabbMax.X, ref tmin, ref tmax)) { return false; }
            if(!IntersectRaySlabComponent(rayDirection.Y, rayOrigin.Y, aabbMin.Y, aabbMax.Y, ref tmin, ref tmax)) { return false; }
            if (!IntersectRaySlabComponent(rayDirection.Z, rayOrigin.Z, aabbMin.Z, aabbMax.Z, ref tmin, ref tmax)) { return false; }

            distance = tmin;
            intersectionPoint = rayOrigin + rayDirection * tmin;
            return true;
        }

        public static bool IntersectRaySlabComponent(float rayLength, float rayOrigin, float slabMin, float slabMax, ref float tmin, ref float tmax)
        {
            // Check to see if ray is parralel to slab
            if (Math.Abs(rayLength) < float.Epsilon)
            {
                // A zero direction component never crosses this axis's planes, so the ray can only
                // hit if its origin already lies between them.
                if (rayOrigin < slabMin || rayOrigin > slabMax)
                {
                    return false;
                }
            }
            else
            {
                // Okay, find intersect distances
                float inverseRayLength = 1.0f / rayLength;
                // These are the entry and exit parameters along the ray; for example, origin 0,
                // component 2 and slab [1, 3] give 0.5 and 1.5. A negative component makes them
                // come out reversed, hence the swap below.
                float minDistance = (slabMin - rayOrigin) * inverseRayLength;
                float maxDistance = (slabMax - rayOrigin) * inverseRayLength;

                // Swap if backwards
                if (minDistance > maxDistance)
                {
                    float temp = minDistance;
                    minDistance = maxDistance;
                    maxDistance = temp;
                }

                // Max of near
                tmin = Math.Max(minDistance, tmin);

                // Min or far
                tmax = Math.Min(maxDistance, tmax);

                // Check if we missed
                if (tmin > tmax || tmax < 0) return false;
            }

            // All intersected
            return true;
        }

        


    }
}
