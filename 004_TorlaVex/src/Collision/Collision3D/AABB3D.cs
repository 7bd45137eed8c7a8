/*
 * Keeps an axis-aligned box as a full size and a half size held in step, since setting either
 * property recomputes the other. Boxes carry no position: Colliding takes both centres by ref and
 * checks each axis for overlap, and UpdateAABB writes into an existing box the extents that
 * enclose the original after a matrix's rotation and scale.
 */
using System;
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision3D
{
    public class AABB3D
    {
        Vector3 size;
        Vector3 halfSize;


        /// <summary>
        /// A size of (4, 2, 6) gives a half size of (2, 1, 3).
        /// </summary>
        public AABB3D(Vector3 size)
        {
            this.size = size;

            halfSize = Vector3.Zero;
            CalculateHalfSize();
        }

        private void CalculateHalfSize()
        {
            halfSize.X = size.X / 2f;
            halfSize.Y = size.Y / 2f;
            halfSize.Z = size.Z / 2f;
        }

        private void CalculateSize()
        {
            size.X = halfSize.X * 2f;
            size.Y = halfSize.Y * 2f;
            size.Z = halfSize.Z * 2f;
        }

        public Vector3 Size
        {
            get { return size; }
            set
            {
                size = value;
                CalculateHalfSize();
            }
        }

        public Vector3 HalfSize
        {
            get { return halfSize; }
            set
            {
                halfSize = value;
                CalculateSize();
            }
        }

        /// <summary>
        /// Method for checking if two AABB are colliding in 3D space. 
        /// </summary>
        /// <param name="box1"></param>
        /// <param name="box1Position"></param>
        /// <param name="box2"></param>
        /// <param name="box2Position"></param>
        /// <returns></returns>
        public static bool Colliding(AABB3D box1,
                                     ref Vector3 box1Position,
                                     AABB3D box2,
                                     ref Vector3 box2Position)
        {
            // Returns false on the first axis that shows a gap between the boxes. The comparisons
            // are strict, so boxes whose faces just touch count as colliding: centres 0 and 3 with
            // half widths 1 and 2 test 1 < 1, which is false.
            if (box1Position.X + box1.HalfSize.X < box2Position.X - box2.HalfSize.X ||
                box1Position.X - box1.HalfSize.X > box2Position.X + box2.HalfSize.X)
                return false;

            if (box1Position.Y + box1.HalfSize.Y < box2Position.Y - box2.HalfSize.Y ||
                box1Position.Y - box1.HalfSize.Y > box2Position.Y + box2.HalfSize.Y)
                return false;

            if (box1Position.Z + box1.HalfSize.Z < box2Position.Z - box2.HalfSize.Z ||
                box1Position.Z - box1.HalfSize.Z > box2Position.Z + box2.HalfSize.Z)
                return false;

            return true;
        }

        /// <summary>
        /// Calculates a transformed <see cref="AABB3D"/>.
        /// </summary>
        /// <param name="originalAABB">The original axis aligned bounding box.</param>
        /// <param name="transform">The <see cref="Matrix"/> transformation to apply.</param>
        /// <param name="resultAABB">The result <see cref="AABB3D"/></param>
        public static void UpdateAABB(AABB3D originalAABB, ref Matrix transform, AABB3D resultAABB)
        {
            // Works on a local copy and writes it back through the HalfSize setter, so Size is
            // recomputed too. Because the original's half size is only read until then, the same
            // box may be passed as both original and result.
            Vector3 halfSize = resultAABB.HalfSize;

            // x returns minimum projection of center onto major axis
            halfSize.X = 0;
            // Each new half extent sums the absolute matrix entries times the original half
            // extents. A 90° rotation about Y turns (1, 2, 3) into (3, 2, 1). The translation row
            // is never read, so the box stays centred where it was.
            halfSize.X += Math.Abs(transform.M11) * originalAABB.HalfSize.X;
            halfSize.X += Math.Abs(transform.M21) * originalAABB.HalfSize.Y;
            halfSize.X += Math.Abs(transform.M31) * originalAABB.HalfSize.Z;

            halfSize.Y = 0;
            halfSize.Y += Math.Abs(transform.M12) * originalAABB.HalfSize.X;
            halfSize.Y += Math.Abs(transform.M22) * originalAABB.HalfSize.Y;
            halfSize.Y += Math.Abs(transform.M32) * originalAABB.HalfSize.Z;

            halfSize.Z = 0;
            halfSize.Z += Math.Abs(transform.M13) * originalAABB.HalfSize.X;
            halfSize.Z += Math.Abs(transform.M23) * originalAABB.HalfSize.Y;
            halfSize.Z += Math.Abs(transform.M33) * originalAABB.HalfSize.Z;

            resultAABB.HalfSize = halfSize;
        }
    }
}
