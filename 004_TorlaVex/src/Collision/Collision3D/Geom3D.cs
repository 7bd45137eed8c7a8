/*
 * Holds a 3D object's collision bounds: a bounding sphere plus an axis-aligned box kept in two
 * copies. originalAABB keeps the box as it was built, and UpdateAABB passes it with a transform to
 * AABB3D.UpdateAABB, which writes into boundingBox. Only BoundingSphere and BoundingBox are
 * exposed.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Collision.Collision3D
{
    public class Geom3D
    {
        private BoundingSphere3D boundingSphere;
        /// <summary>
        /// Both boxes start from the same size vector; originalAABB is never assigned after
        /// construction.
        /// </summary>
        private AABB3D originalAABB;
        private AABB3D boundingBox;

        public Geom3D()
        {
            this.boundingSphere = new BoundingSphere3D(0.0f);
            this.originalAABB = new AABB3D(Vector3.Zero);
            this.boundingBox = new AABB3D(Vector3.Zero);
        }

        /// <summary>
        /// The box gets twice the radius on every axis, so radius 1.5 gives new Vector3(3),
        /// enclosing the sphere.
        /// </summary>
        public Geom3D(float boundingSphereRadius)
        {
            this.boundingSphere = new BoundingSphere3D(boundingSphereRadius);
            this.originalAABB = new AABB3D(new Vector3(boundingSphereRadius * 2.0f));
            this.boundingBox = new AABB3D(new Vector3(boundingSphereRadius * 2.0f));
        }

        public Geom3D(float boundingSphereRadius, Vector3 aabbBounds)
        {
            this.boundingSphere = new BoundingSphere3D(boundingSphereRadius);
            this.originalAABB = new AABB3D(aabbBounds);
            this.boundingBox = new AABB3D(aabbBounds);
        }

        public void UpdateAABB(ref Matrix transform)
        {
            AABB3D.UpdateAABB(originalAABB, ref transform, boundingBox);
        }

        public Vector3 GetFurthestPoint(ref Vector2 dir)
        {
            return Vector3.Zero;
        }

        public BoundingSphere3D BoundingSphere { get { return boundingSphere; } }
        public AABB3D BoundingBox { get { return boundingBox; } }
    }
}
