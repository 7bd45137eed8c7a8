using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TorlaVex.Misc
{
    /// <summary>
    /// Class containing special math methods
    /// </summary>
    public class STMaths
    {
        static Random random = new Random();
        public enum InterpolationType
        {
            Linear,
            Cosine,
            Cubic,
        };
        /// <summary>
        /// The vector2 Compare method
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns>1 if item1 is better, 2 if equal, -1 if scond is better</returns>
        public delegate int STCompare<T>(T item1, T item2);

        /// <summary>
        /// Returns the angle of point1 - point2 from the +X axis, in the range [0, 2π). When Y is
        /// positive the angle is mirrored: for example (0, 1) gives 2π - π/2 = 3π/2. Identical
        /// points return 0.
        /// </summary>
        public static float CalculateAngle(Vector2 point1, Vector2 point2)
        {
            Vector2 vector = Vector2.Zero;
            Vector2 vector2 = new Vector2(1, 0);

            vector = point1 - point2;
            if (vector.X == 0 && vector.Y == 0)
            {//SAME!
                return 0;
            }

            vector.Normalize();

            // Float rounding after Normalize can push dot just past ±1, where ACos returns NaN, so
            // it is clamped.
            float dot = MathHelper.Clamp(Vector2.Dot(vector2, vector), -1, 1);
            float rotation = ACos(dot);
            if (vector.Y > 0)
            {
                rotation = (MathHelper.TwoPi) - rotation;
            }

            return rotation;
        }

        /// <summary>
        /// The vector is rotated in place through the ref argument and also returned.
        /// </summary>
        public static Vector2 RotateVector2(ref Vector2 vector, float angle)
        {
            Matrix mat = Matrix.CreateRotationZ(angle);

            //do matrix math
            Vector2.Transform(ref vector, ref mat, out vector);

            return vector;

        }

        public static Vector3 RotateYVector3(ref Vector3 vector, float angle)
        {
            Matrix mat = Matrix.CreateRotationY(angle);

            //do matrix math
            Vector3.Transform(ref vector, ref mat, out vector);

            return vector;
        }

        public static Vector3 RotateZVector3(ref Vector3 vector, float angle)
        {
            Matrix mat = Matrix.CreateRotationZ(angle);

            //do matrix math
            Vector3.Transform(ref vector, ref mat, out vector);

            return vector;
        }

        public static void ToAxisAngle(ref Quaternion q, out Vector3 axis, out float angle)
        {
            // Math.Acos returns NaN when |W| exceeds 1, so this expects a unit quaternion.
            angle = (float)Math.Acos(q.W);
            float scale = 0;
            if (angle != 0 && angle != Math.PI)
            {
                // At angle 0 or π, scale stays 0 and the axis comes out as the zero vector.
                scale = (1 / (float)Math.Sin(angle));
            }
            angle = angle * 2;
            // The axis is negated, which flips the sense of rotation compared with the usual
            // conversion.
            axis = new Vector3(-(q.X * scale), -(q.Y * scale), -(q.Z * scale));
        }

        public static Quaternion CalculateRotationBetweenPoints(Vector3 point1, Vector3 point2)
        {
            Vector3 vec = point2 - point1;
            float length = vec.Length();

            // Coincident points give no direction, so there is no rotation.
            if (length == 0)
                return Quaternion.Identity;

            float rotX, rotY;

            rotX = 0;
            // When X is 0 the target lies straight along Z, a quarter turn either way.
            if (vec.X != 0)
                rotX = (float)Math.Atan(vec.Z / vec.X);
            else
                rotX = Math.Sign(vec.Z) * MathHelper.PiOver2;

            rotY = -(float)Math.Asin(vec.Y / length);

            Vector3 axisX, axisY;

            axisX = new Vector3(0, 0, 1);
            axisY = new Vector3(0, 1, 0);

            // Atan only covers half of the circle; this corrects the yaw when the target lies on
            // the -X side.
            if (point2.X < point1.X)
                rotX -= MathHelper.Pi;

            Quaternion rotationX, rotationY;

            rotationX = Quaternion.CreateFromAxisAngle(axisY, rotX);
            rotationY = Quaternion.CreateFromAxisAngle(axisX, rotY);

            return Quaternion.Concatenate(rotationX, rotationY);
        }

        public static float DistanceSquared(Vector3 point1, Vector3 point2)
        {
            float distance1 = (point1.X - point2.X);
            distance1 *= distance1;

            float distance2 = (point1.Y - point2.Y);
            distance2 *= distance2;

            float distance3 = (point1.Z - point2.Z);
            distance3 *= distance3;

            return (distance2 + distance1 + distance3);
        }

        public static float DistanceSquared(ref Vector3 point1, ref Vector3 point2)
        {
            float distance1 = (point1.X - point2.X);
            distance1 *= distance1;

            float distance2 = (point1.Y - point2.Y);
            distance2 *= distance2;

            float distance3 = (point1.Z - point2.Z);
            distance3 *= distance3;

            return (distance2 + distance1 + distance3);
        }

        public static float DistanceSquared(ref Vector2 point1, ref Vector2 point2)
        {
            float distance1 = (point1.X - point2.X);
            distance1 *= distance1;

            float distance2 = (point1.Y - point2.Y);
            distance2 *= distance2;

            return (distance2 + distance1);
        }

        public static float DistanceSquared(Vector2 point1, Vector2 point2)
        {
            float distance1 = (point1.X - point2.X);
            distance1 *= distance1;

            float distance2 = (point1.Y - point2.Y);
            distance2 *= distance2;

            return (distance2 + distance1);
        }

        public static float DistanceSquared(float x1, float y1, float x2, float y2)
        {
            float distance1 = (x1 - x2);
            distance1 *= distance1;

            float distance2 = (y1 - y2);
            distance2 *= distance2;

            return (distance2 + distance1);
        }

        public static float Distance(ref Vector2 point1, ref Vector2 point2)
        {
            float distanceSquared = DistanceSquared(ref point1, ref point2);
            return (float)Math.Sqrt(distanceSquared);
        }

        public static float Distance(Vector2 point1, Vector2 point2)
        {
            float distanceSquared = DistanceSquared(ref point1, ref point2);
            return (float)Math.Sqrt(distanceSquared);
        }

        /// <summary>
        /// Rotates the vector a quarter turn clockwise, in place: (x, y) becomes (y, -x). For
        /// example (1, 0) becomes (0, -1).
        /// </summary>
        public static void Perp(ref Vector2 vec)
        {
            float temp = vec.Y;
            vec.Y = -vec.X;
            vec.X = temp;
        }

        /// <summary>
        /// This is the z part of the 3D cross product, a positive value when b is counterclockwise
        /// from a.
        /// </summary>
        public static float Cross(ref Vector2 a, ref Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        public static float Distance(Vector3 point1, Vector3 point2)
        {
            float distanceSquared = DistanceSquared(ref point1, ref point2);
            return (float)Math.Sqrt(distanceSquared);
        }

        public static float Clamp(float value, float max)
        {
            if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// The argument order is max first, then min. If min is greater than max, values above max
        /// return max.
        /// </summary>
        public static float Clamp(float value, float max, float min)
        {

            if (value > max)
            {
                return max;
            }
            else if (value < min)
            {
                return min;
            }

            return value;
        }

        /// <summary>
        /// Method will clamp the min and max values of the vector2 by float comparisons
        /// </summary>
        public static void Clamp(ref Vector2 value, float max, float min)
        {
            value.X = STMaths.Clamp(value.X, max, min);
            value.Y = STMaths.Clamp(value.Y, max, min);
        }

        public static float Cos(float angle)
        {
            angle = (float)Math.Cos(angle);
            return angle;
        }

        public static float ACos(float angle)
        {
            angle = (float)Math.Acos(angle);
            return angle;
        }

        public static float Sin(float angle)
        {
            angle = (float)Math.Sin(angle);
            return angle;
        }

        public static float ASin(float angle)
        {
            angle = (float)Math.Asin(angle);
            return angle;
        }

        public static float Tan(float angle)
        {
            angle = (float)Math.Tan(angle);
            return angle;
        }

        public static float ATan(float angle)
        {
            angle = (float)Math.Atan(angle);
            return angle;
        }

        /// <summary>
        /// This is an in-place selection sort, O(n²). Items that compare lower move to the front.
        /// It is not stable.
        /// </summary>
        public static void SelectionSort<T>(List<T> list, STCompare<T> compare)
        {
            int min;
            for (int i = 0; i < list.Count - 1; i++)
            {
                min = i;
                for (int k = i + 1; k < list.Count; k++)
                {
                    if (compare(list[k], list[min]) < 0)
                    {
                        min = k;
                    }
                }
                T temp = list[min];
                list[min] = list[i];
                list[i] = temp;
            }
        }

        /// <summary>
        /// Method returns a random integer between two numbers
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int RandomInt(int min, int max)
        {
            // max is exclusive, as in Random.Next: RandomInt(0, 3) yields 0, 1 or 2.
            return random.Next(min, max);
        }

        /// <summary>
        /// Method returns a random byte
        /// </summary>
        /// <returns></returns>
        public static byte RandomByte()
        {
            return (byte)random.Next(256);
        }

        /// <summary>
        /// Method returns a random float
        /// </summary>
        /// <returns></returns>
        public static float RandomFloat()
        {
            return (float)random.NextDouble();
        }

        /// <summary>
        /// Method returns a random floating point between two floting points
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float RandomFloat(float min, float max)
        {
            float percent = STMaths.RandomFloat();
            // Maps [0, 1) onto [min, max); for example 0.5 with a range of 2 to 6 gives 4.
            return (percent * (max - min)) + min;
        }

        public static float Ceiling(float val)
        {
            return (float)Math.Ceiling(val);
        }

        public static float Floor(float val)
        {
            return (float)Math.Floor(val);
        }

        /// <summary>
        /// Steps startAngle toward targetAngle by turnStep per call, using angles in [0, 2π). The
        /// first two branches take the short way across 0 when one angle is in the first quadrant
        /// and the other in the fourth.
        /// </summary>
        public static float GetRotatedAngle(float startAngle, float targetAngle, float turnStep)
        {
            float distance = targetAngle - startAngle;
            if (Math.Abs(distance) > float.Epsilon)
            {
                // Within one step, the function snaps to the target to avoid overshooting it.
                if (Math.Abs(distance) < turnStep)
                {
                    startAngle = targetAngle;
                    return startAngle;
                }

                //Determing how need rotate
                int rotateStep = 1;
                if (targetAngle <= MathHelper.PiOver2 && startAngle >= MathHelper.PiOver2 * 3)
                {
                    rotateStep = 1;
                }
                else if (targetAngle >= MathHelper.PiOver2 * 3 && startAngle <=
                    MathHelper.PiOver2)
                {
                    rotateStep = -1;
                }
                else if (distance < 0)
                {
                    rotateStep = -1;
                }

                startAngle += turnStep * rotateStep;


                // The result is wrapped back into [0, 2π).
                if (startAngle < 0) startAngle += MathHelper.Pi * 2;
                else
                {
                    startAngle %= MathHelper.Pi * 2;
                }
            }
            else
            {
                startAngle = targetAngle;
            }
            return startAngle;
        }

        /// <summary>
        /// Finds the point on the list of points furthest in the direction
        /// </summary>
        /// <param name="dir">direction to travel</param>
        /// <param name="points">The list of points</param>
        /// <returns>the index o fthe furthest points</returns>
        public static int GetFurthestPoint(Vector3 dir, List<Vector3> points)
        {
            // Passing a null visible set makes this a pure argmax. It returns -1 for an empty
            // list.
            return GetVisblePoints(dir, points, Single.MinValue, null);
        }

        /// <summary>
        /// Finds the point on the list of points furthest in the direction
        /// </summary>
        /// <param name="dir">direction to travel</param>
        /// <param name="points">The list of points</param>
        /// <param name="startMax"></param>
        /// <returns>the index o fthe furthest points</returns>
        public static int GetFurthestPoint(Vector3 dir,
            List<Vector3> points, float startMax)
        {
            // The result of this call is discarded; the loop below repeats the same search.
            GetVisblePoints(dir, points, startMax, null);

            //setup the test variables
            int maxIndex = -1;
            float currentMax = startMax;

            //start looping through each point
            for (int i = 0; i < points.Count; i++)
            {
                //project the dot
                float projectedDot = Vector3.Dot(points[i], dir);

                //test it
                if (currentMax < projectedDot)
                {
                    //new winner gets crowned
                    currentMax = projectedDot;
                    maxIndex = i;
                }
            }

            // Returns -1 if no point projects above startMax.
            return maxIndex;
        }

        /// <summary>
        /// Returnst the points raytraced in the direction
        /// </summary>
        /// <param name="dir">direction to travel</param>
        /// <param name="points">The list of points</param>
        /// <param name="startMax"></param>
        /// <param name="visibleSet"></param>
        /// <returns>the index o fthe furthest points</returns>
        public static int GetVisblePoints(Vector3 dir, List<Vector3> points, float startMax,
            List<Vector3> visibleSet)
        {
            //setup the test variables
            int maxIndex = -1;
            float currentMax = startMax;

            //start looping through each point
            for (int i = 0; i < points.Count; i++)
            {
                //project the dot
                float projectedDot = Vector3.Dot(points[i], dir);

                //test it
                if (currentMax < projectedDot)
                {
                    //new winner gets crowned
                    currentMax = projectedDot;
                    maxIndex = i;
                }

                //if there is a visible set..
                if (visibleSet != null)
                {
                    // Points are collected by comparing against startMax, not against the running
                    // maximum.
                    if (projectedDot > startMax)
                        visibleSet.Add(points[i]);
                }
            }

            return maxIndex;
        }

        /// <summary>
        /// 3 Interpolation methods
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static float BilinearInterpolate(float a, float b, float c, float d, float x, float y)
        {
            // a and b are blended along x first, c and d after that, and the two results are then
            // blended along y.
            float e = LinearInterpolate(a, b, x);
            float f = LinearInterpolate(c, d, x);
            return LinearInterpolate(e, f, y);
        }

        public static float LinearInterpolate(float a, float b, float x)
        {
            // x = 0 gives a and x = 1 gives b. Values outside [0, 1] extrapolate.
            return (a * (1.0F - x)) + (b * x);
        }

        /// <summary>
        /// Cosine method is slower than Linear but will give a smooth transition
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static float CosineInterpolate(float a, float b, float x)
        {
            float ft = x * MathHelper.Pi;
            // Maps x in [0, 1] to an eased weight: 0 gives 0, 0.5 gives 0.5 and 1 gives 1.
            float f = (1 - (float)Math.Cos(ft)) * .5f;

            return (a * (1 - f)) + (b * f);
        }

        /// <summary>
        /// Cubic interpolation is the slowest but is the nicest
        /// interpolation method of the 3
        /// </summary>
        /// <param name="v0"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="v3"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static float CubicInterpolate(float v0, float v1, float v2, float v3, float x)
        {
            // Interpolates between v1 (x = 0) and v2 (x = 1), using v0 and v3 as the outer
            // neighbours. Check: at x = 1, p + q + r + s = v2.
            float p = (v3 - v2) - (v0 - v1);
            float q = (v0 - v1) - p;
            float r = v2 - v0;
            float s = v1;

            return (p * x * x * x) + (q * x * x) + (r * x) + s;
        }
    }
}
