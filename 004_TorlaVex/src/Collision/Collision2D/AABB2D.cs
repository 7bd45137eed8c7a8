/*
 * Keeps an axis-aligned box as a full size and a half size that stay in step, because setting
 * either property recomputes the other. The box holds no position, so the static overlap test
 * takes each box's centre position as a separate argument. UpdateAABB computes the half size a box
 * needs in order to enclose another box after that box is rotated or scaled by a matrix.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex.Collision.Collision2D
{
    public class AABB2D
    {
        #region Fields

        private Vector2 size;
        private Vector2 halfSize;

        #endregion

        #region Constructors

        public AABB2D(Vector2 size)
        {
            this.halfSize = Vector2.Zero;
            // Goes through the property so that halfSize is derived at once. For example, a size
            // of (10,4) gives a half size of (5,2).
            this.Size = size;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 
        /// Calculates the half size of this AABB.
        /// Useful for when the size of the AABB
        /// has changed, and requires updating.
        /// 
        /// </summary>
        private void CalculateHalfSize()
        {
            halfSize.X = size.X / 2;
            halfSize.Y = size.Y / 2;
        }

        private void CalculateSize()
        {
            size.X = halfSize.X * 2;
            size.Y = halfSize.Y * 2;
        }
        
        #endregion

        #region Accessors
        
        public float GetDiagonalDistance()
        {
            // Measures from the origin to the full size vector, so the result spans the box from
            // corner to corner rather than from its centre.
            return STMaths.Distance(Vector2.Zero, size);
        }

        #endregion

        #region Properties

        public Vector2 Size 
        { 
            get { return size; } 
            set { size = value; CalculateHalfSize();  } 
        }

        public Vector2 HalfSize 
        { 
            get { return halfSize; } 
            set { halfSize = value; CalculateSize(); } 
        }

        #endregion

        #region Statics

        //Not used by GJK yet or even tested.
        public static bool Colliding(AABB2D box1, ref Vector2 box1Position, 
            AABB2D box2, ref Vector2 box2Position)
        {
            // X axis test. The boxes are apart when one box's right edge lies left of the other
            // box's left edge, or the other way round. The comparisons are strict, so edges that
            // exactly touch count as overlapping.
            if (box1Position.X + box1.HalfSize.X < box2Position.X - box2.HalfSize.X ||
                box1Position.X - box1.HalfSize.X > box2Position.X + box2.HalfSize.X)
            {
                return false;
            }

            // Y axis test, done in the same way. The result is true only when both axes overlap.
            // For example, centres (0,0) and (4,0) with half sizes (2,2) touch at x=2 and so
            // collide.
            if (box1Position.Y + box1.HalfSize.Y < box2Position.Y - box2.HalfSize.Y ||
                box1Position.Y - box1.HalfSize.Y > box2Position.Y + box2.HalfSize.Y)
            {
                return false;
            }

            return true;
        }

        public static void UpdateAABB(AABB2D originalAABB, ref Matrix transform, AABB2D resultAABB)
        {

            // The value read here is only used as a Vector2 to fill in. Both of its components are
            // overwritten below.
            Vector2 center = resultAABB.HalfSize;
            center.X = 0;
            // Each new half extent is the sum of the absolute matrix terms times the original half
            // extents. With a 90 degree rotation (M11=0, |M21|=1, |M12|=1, M22=0), a half size of
            // (5,2) becomes (2,5). Translation terms are not read.
            center.X += Math.Abs(transform.M11) * originalAABB.HalfSize.X;
            center.X += Math.Abs(transform.M21) * originalAABB.HalfSize.Y;

            center.Y = 0;
            center.Y += Math.Abs(transform.M12) * originalAABB.HalfSize.X;
            center.Y += Math.Abs(transform.M22) * originalAABB.HalfSize.Y;

            // Goes through the property so that resultAABB's Size is recomputed as well.
            resultAABB.HalfSize = center;
        }

        #endregion
    }
}
