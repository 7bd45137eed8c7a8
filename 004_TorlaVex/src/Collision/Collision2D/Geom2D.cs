/*
 * Holds the bounding volumes used in a shape's collision tests: a bounding circle, an
 * untransformed box, and a working box that UpdateAABB rebuilds with a world transform. It can
 * also hold an IShape2D for furthest-point queries. Sizes come from an explicit radius or extents,
 * or from the shape's own AABB when a shape is given.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision2D
{
    /// <summary>
    /// Geom2D class is the base class for all boundable or collidable shapes. It's essentially a
    /// data store for the bounding geometry of a shape
    /// </summary>
    public class Geom2D
    {
        #region Variables

        // Shape wrappers for intersection testing
        private BoundingSphere2D boundingSphere;
        private AABB2D originalAABB, boundingBox;

        #endregion

        #region Constructor

        public Geom2D()
        {
            boundingSphere = new BoundingSphere2D(0.0f);
            originalAABB = new AABB2D(Vector2.Zero);
            boundingBox = new AABB2D(Vector2.Zero);
        }

        public Geom2D(float boundingSphereRadius)
        {
            boundingSphere = new BoundingSphere2D(boundingSphereRadius);
            
            // A radius-only geom gets a square box whose side is the circle's diameter; for
            // example, radius 3 gives size (6, 6).
            originalAABB = new AABB2D(new Vector2(2.0f * boundingSphereRadius));
            boundingBox = new AABB2D(new Vector2(2.0f*boundingSphereRadius));
        }

        public Geom2D(float boundingSphereRadius, Vector2 aabbBounds)
        {
            boundingSphere = new BoundingSphere2D(boundingSphereRadius);

            originalAABB = new AABB2D(aabbBounds);
            boundingBox = new AABB2D(aabbBounds);
        }

        public Geom2D(IShape2D shape)
        {
            Shape = shape;

            originalAABB = shape.GetAABB();
            // The working box starts with the same size as the shape's box, and the radius comes
            // from that box's GetDiagonalDistance.
            boundingBox = new AABB2D(originalAABB.Size);
            boundingSphere = new BoundingSphere2D(originalAABB.GetDiagonalDistance());
        }

        #endregion

        public void UpdateAABB(Matrix transform)
        {
            // originalAABB is never reassigned after construction, so every call passes the same
            // reference box, the transform, and boundingBox, which is the instance the BoundingBox
            // property returns.
            AABB2D.UpdateAABB(originalAABB, ref transform, boundingBox);
        }

        public Vector2 GetFurthestPoint(ref Vector2 dir)
        {
            // Only the IShape2D constructor or the Shape setter provide a shape; geoms built from
            // a radius or extents return the origin for every direction.
            if (Shape == null)
            {
                return Vector2.Zero;
            }

            return Shape.GetFurthestPoint(ref dir);
        }

        #region Properties

        public BoundingSphere2D BoundingSphere
        {
            get { return boundingSphere; }
        }

        public AABB2D BoundingBox
        {
            get { return boundingBox; }
        }

        public IShape2D Shape
        {
            get;
            set;
        }

        #endregion
    }
}
