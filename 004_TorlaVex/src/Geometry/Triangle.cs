/*
 * Holds three corner points and derives a unit normal from the cross product of the two edges
 * leaving Vertex1, so the normal's direction follows the order of the vertices.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Geometry
{
    public class Triangle
    {
        public Triangle(Vector3 vertex1, Vector3 vertex2, Vector3 vertex3)
        {
            Vertex1 = vertex1;
            Vertex2 = vertex2;
            Vertex3 = vertex3;
        }

        public Vector3 Vertex1 { get; set; }
        public Vector3 Vertex3 { get; set; }
        public Vector3 Vertex2 { get; set; }

        public Vector3 CalculateNormal()
        {
            Vector3 normal = Vector3.Cross(Vertex2 - Vertex1, Vertex3 - Vertex1);
            normal.Normalize();
            return normal;
        }
    }
}
