using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TorlaVex.Graphics;
using TorlaVex.Geometry;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// Static builders that fill vertex and index lists and pass them to BuildPrimitive. Indices
    /// are stored as ushort, so a mesh must keep its vertex count at or below 65536.
    /// </summary>
    public class PrimitiveFactory
    {
        /// <summary>
        /// Creates a visual represtentation of three axis as green lines out the from the origin.
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <returns></returns>
        public static Primitive CreateAxis(
            GraphicsDevice graphicsDevice, float axisLength)
        {
            // Four vertices: the origin and one end point on each of X, Z and Y, all at axisLength
            // from the origin.
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            AddVertex(vertices, Vector3.Zero, Vector3.Up);
            AddVertex(vertices, Vector3.UnitX * axisLength, Vector3.Up);
            AddVertex(vertices, Vector3.UnitZ * axisLength, Vector3.Up);
            AddVertex(vertices, Vector3.UnitY * axisLength, Vector3.Up);

            // Each index pair is one line from the origin (vertex 0) to an axis end.
            AddIndex(indices, 0);
            AddIndex(indices, 1);

            AddIndex(indices, 0);
            AddIndex(indices, 2);

            AddIndex(indices, 0);
            AddIndex(indices, 3);

            // LineList takes two indices per line, so six indices give three lines.
            return BuildPrimitive(graphicsDevice, vertices, indices,
                PrimitiveType.LineList, (indices.Count / 2));
        }

        /// <summary>
        /// Creates a cylinder with the specified height about the center.
        /// </summary>
        /// <param name="graphicsDevice"><see cref="GraphicsDevice"/> to use for creation.</param>
        /// <param name="height">Height of the cylinder in any unit.<see cref="float"/></param>
        /// <param name="diameter">Diameter of the cylinder in any unit.<see cref="float"/></param>
        /// <param name="tessellation">Amount of points per circle. min/default = 3<see cref="float"/></param>
        /// <returns>a <see cref="Primitive"/>.</returns>
        public static Primitive CreateCylinder(GraphicsDevice graphicsDevice,
                                           float height, float diameter,
                                           int tessellation)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            // Fewer than three points cannot enclose a ring. The torus and the sphere make the
            // same check.
            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            // Halved so the rings sit at plus and minus half the height, centred on the origin. A
            // height of 4 gives rings at y = 2 and y = -2.
            height /= 2;
            float radius = diameter / 2;

            // Create a ring of vertices at the top and bottom of the cylinder.
            for (int i = 0; i < tessellation; ++i)
            {
                // A unit vector in the XZ plane, so it serves both as the ring direction and as
                // the outward side normal.
                Vector3 normal = GetCircleVector(i, tessellation);

                // Vertices alternate top then bottom, so vertex 2i is on the top ring and 2i+1 is
                // on the bottom ring.
                AddVertex(vertices, normal * radius + Vector3.Up * height, normal,
                    new Vector2(0, 1));
                AddVertex(vertices, normal * radius + Vector3.Down * height, normal,
                    Vector2.Zero);

                // Create triangle indices
                AddIndex(indices, i * 2);
                AddIndex(indices, i * 2 + 1);
                // The modulo wraps the last quad back to the first pair. With tessellation 8, i =
                // 7 gives 16 % 16 = 0.
                AddIndex(indices, (i * 2 + 2) % (tessellation * 2));

                AddIndex(indices, i * 2 + 1);
                AddIndex(indices, (i * 2 + 3) % (tessellation * 2));
                AddIndex(indices, (i * 2 + 2) % (tessellation * 2));
            }

            // Create flat triangle fan caps to seal the top and bottom.
            CreateCap(vertices, indices, tessellation, height, radius, Vector3.Up);
            CreateCap(vertices, indices, tessellation, height, radius, Vector3.Down);

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Creates a torus out of triangles.
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="diameter"></param>
        /// <param name="thickness"></param>
        /// <param name="tessellation"></param>
        /// <returns></returns>
        public static Primitive CreateTorus(GraphicsDevice graphicsDevice,
                                            float diameter, float thickness,
                                            int tessellation)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            // First we loop around the main ring of the torus.
            for (int i = 0; i < tessellation; i++)
            {
                float outerAngle = i * MathHelper.TwoPi / tessellation;

                // Create a transform matrix that will align geometry to
                // slice perpendicularly though the current ring position.
                Matrix transform = Matrix.CreateTranslation(diameter / 2, 0, 0) *
                                   Matrix.CreateRotationY(outerAngle);

                // Now we loop along the other axis, around the side of the tube.
                for (int j = 0; j < tessellation; j++)
                {
                    float innerAngle = j * MathHelper.TwoPi / tessellation;

                    float dx, dy;

                    dx = (float)Math.Cos(innerAngle);
                    dy = (float)Math.Sin(innerAngle);

                    // Create a vertex.
                    Vector3 normal = new Vector3(dx, dy, 0);
                    // thickness / 2 is the tube radius.
                    Vector3 position = normal * thickness / 2;

                    position = Vector3.Transform(position, transform);
                    // TransformNormal drops the translation, so the normal is only rotated.
                    normal = Vector3.TransformNormal(normal, transform);

                    AddVertex(vertices, position, normal);

                    // And create indices for two triangles.
                    int nextI = (i + 1) % tessellation;
                    int nextJ = (j + 1) % tessellation;

                    AddIndex(indices, i * tessellation + j);
                    AddIndex(indices, i * tessellation + nextJ);
                    AddIndex(indices, nextI * tessellation + j);

                    AddIndex(indices, i * tessellation + nextJ);
                    AddIndex(indices, nextI * tessellation + nextJ);
                    AddIndex(indices, nextI * tessellation + j);
                }
            }

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Creates a spehre out of triangles.
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="diameter"></param>
        /// <param name="tessellation"></param>
        /// <returns></returns>
        public static Primitive CreateSphere(GraphicsDevice graphicsDevice, float diameter, int tessellation)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            int verticalSegents = tessellation;
            // Longitude covers a full turn and latitude covers half a turn, so twice as many
            // horizontal segments keeps the cells roughly square. There are 2 + (tessellation - 1)
            // * tessellation * 2 vertices, so tessellation 3 gives 14.
            int horizontalSegments = tessellation * 2;
            float radius = diameter / 2;

            // Step around the sphere latitudinaly
            AddVertex(vertices, Vector3.Down * radius, Vector3.Down);
            // we skip the top and bottom points since we add them manually.
            for (int i = 0; i < verticalSegents - 1; i++)
            {
                // Angles rise from the bottom pole at -Pi/2, and i + 1 skips the pole itself. With
                // four vertical segments the rings sit at -Pi/4, 0 and Pi/4.
                float latitudeAngle = (i + 1) * MathHelper.Pi / verticalSegents - MathHelper.PiOver2;

                // Gives the x and z coords needed by the polar coordinate
                // from the radius of the current circle.
                float yValue = (float)Math.Sin(latitudeAngle);
                // cos gives the ring radius on a unit sphere, so the normal built below has length
                // one. Scaling it by radius then gives the position.
                float horizontalRadius = (float)Math.Cos(latitudeAngle);

                // Step around the sphere longditudaly
                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitudeAngle = j * MathHelper.TwoPi / horizontalSegments;

                    float dx, dz;

                    // calculate the horizontal direction and distance an angle theta from the normal
                    // and the horizontal distance
                    // x = cos(theta) * r
                    // z = sin(theta) * r
                    dx = (float)Math.Cos(longitudeAngle) * horizontalRadius;
                    dz = (float)Math.Sin(longitudeAngle) * horizontalRadius;

                    // internal function to cos and sin wave from the xz axis to dx, dz distance
                    // our values are the custom fucntion at specified angles.
                    Vector3 normal = new Vector3(dx, yValue, dz);
                    AddVertex(vertices, normal * radius, normal);
                }
            }
            // Top point
            AddVertex(vertices, Vector3.Up * radius, Vector3.Up);


            // Add Indices for the bottom cap
            for (int i = 0; i < horizontalSegments; ++i)
            {
                AddIndex(indices, 0);
                // Fan from the bottom pole into ring 0, which starts at index 1.
                AddIndex(indices, 1 + (i + 1) % horizontalSegments);
                AddIndex(indices, 1 + i);
            }

            // Add indices for inner sphere
            for (int i = 0; i < verticalSegents - 2; ++i)
            {
                for (int j = 0; j < horizontalSegments; ++j)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    AddIndex(indices, 1 + i * horizontalSegments + j);
                    AddIndex(indices, 1 + i * horizontalSegments + nextJ);
                    AddIndex(indices, 1 + nextI * horizontalSegments + j);

                    AddIndex(indices, 1 + i * horizontalSegments + nextJ);
                    AddIndex(indices, 1 + nextI * horizontalSegments + nextJ);
                    AddIndex(indices, 1 + nextI * horizontalSegments + j);
                }
            }

            // Add indices for the top cap
            for (int i = 0; i < horizontalSegments; ++i)
            {
                // No vertices are added after the top pole, so vertices.Count is fixed here.
                // Counting back from vertices.Count - 2 walks the last ring in reverse, and the
                // modulo wraps the final triangle to that ring's last vertex.
                AddIndex(indices, vertices.Count - 1);
                AddIndex(indices, vertices.Count - 2 - (i + 1) % horizontalSegments);
                AddIndex(indices, vertices.Count - 2 - i);
            }

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Creates a cube out of traingles
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Primitive CreateCube(GraphicsDevice graphicsDevice, float size)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            // A cube has six faces, each one pointing in a different direction.
            Vector3[] facing = new Vector3[]
        {
            new Vector3(0, 0, 1),
            new Vector3(0, 0, -1),
            new Vector3(1, 0, 0),
            new Vector3(-1, 0, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, -1, 0),
        };

            // Create each face in turn.
            foreach (Vector3 normal in facing)
            {
                // Rotating the components gives a vector perpendicular to any axis-aligned normal,
                // and the cross product gives the third axis. Normal (0,0,1) gives perpendicular
                // (0,1,0) and side (-1,0,0).
                Vector3 perpendicular = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side = Vector3.Cross(normal, perpendicular);

                // Six indices (two triangles) per face.
                AddIndex(indices, vertices.Count);
                AddIndex(indices, vertices.Count + 1);
                AddIndex(indices, vertices.Count + 2);

                AddIndex(indices, vertices.Count);
                AddIndex(indices, vertices.Count + 2);
                AddIndex(indices, vertices.Count + 3);

                // Four vertices per face.
                AddVertex(vertices, (normal - perpendicular - side) * size / 2, normal);
                AddVertex(vertices, (normal - perpendicular + side) * size / 2, normal);
                AddVertex(vertices, (normal + perpendicular + side) * size / 2, normal);
                AddVertex(vertices, (normal + perpendicular - side) * size / 2, normal);
            }

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Creates a cuboid out of traingles
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static Primitive CreateCuboid(GraphicsDevice graphicsDevice,
                                             float width, float height, float depth)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            // A cube has six faces, each one pointing in a different direction.
            Vector3[] facing = new Vector3[]
        {
            new Vector3(0, 0, 1),
            new Vector3(0, 0, -1),
            new Vector3(1, 0, 0),
            new Vector3(-1, 0, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, -1, 0),
        };

            // The multiply below is per component, and each corner component is plus or minus one.
            // So width, height and depth scale X, Y and Z: 2, 4, 6 gives corners at (±1, ±2, ±3).
            Vector3 dimensions = new Vector3(width, height, depth);

            // Create each face in turn.
            foreach (Vector3 normal in facing)
            {
                Vector3 perpendicular = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side = Vector3.Cross(normal, perpendicular);

                // Six indices (two triangles) per face.
                AddIndex(indices, vertices.Count);
                AddIndex(indices, vertices.Count + 1);
                AddIndex(indices, vertices.Count + 2);

                AddIndex(indices, vertices.Count);
                AddIndex(indices, vertices.Count + 2);
                AddIndex(indices, vertices.Count + 3);

                // Four vertices per face.
                AddVertex(vertices,
                    (normal - perpendicular - side) * dimensions / 2, normal);
                AddVertex(vertices,
                    (normal - perpendicular + side) * dimensions / 2, normal);
                AddVertex(vertices,
                    (normal + perpendicular + side) * dimensions / 2, normal);
                AddVertex(vertices,
                    (normal + perpendicular - side) * dimensions / 2, normal);
            }

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Creates a quad out of triangles.
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Primitive CreateQuad(GraphicsDevice graphicsDevice, float size)
        {
            List<VertexPositionNormalTexture> vertices =
                new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();

            
            // Every corner includes the normal, so the quad lies in the plane y = size / 2, not
            // through the origin.
            Vector3 normal = new Vector3(0, 1, 0);
            Vector3 perpendicular = new Vector3(normal.Y, normal.Z, normal.X);
            Vector3 side = Vector3.Cross(normal, perpendicular);

            // Six indices (two triangles) per face.
            AddIndex(indices, vertices.Count);
            AddIndex(indices, vertices.Count + 1);
            AddIndex(indices, vertices.Count + 2);

            AddIndex(indices, vertices.Count);
            AddIndex(indices, vertices.Count + 2);
            AddIndex(indices, vertices.Count + 3);

            // Four vertices per face.
            AddVertex(vertices, (normal - perpendicular - side) * size / 2, normal,
                Vector2.Zero);
            // Texture coordinates run (0,0), (0,1), (1,1), (1,0) in the same order as the corners.
            AddVertex(vertices, (normal - perpendicular + side) * size / 2, normal,
                new Vector2(0,1));
            AddVertex(vertices, (normal + perpendicular + side) * size / 2, normal,
                Vector2.One);
            AddVertex(vertices, (normal + perpendicular - side) * size / 2, normal,
                new Vector2(1, 0));

            return BuildPrimitive(graphicsDevice, vertices, indices);
        }

        /// <summary>
        /// Helper for checking circle winding on an axis.
        /// </summary>
        /// <param name="i">segment of circle.</param>
        /// <param name="tessellation">Amount of points in cirlce.</param>
        /// <returns>A <see cref="Vector3"/> representing the point on the unit circle.</returns>
        public static Vector3 GetCircleVector(int i, int tessellation)
        {
            // i = 0 gives (1, 0, 0). With tessellation 4, i = 1 gives (0, 0, 1) up to float
            // rounding, so points run from +X toward +Z.
            float angle = i * MathHelper.TwoPi / tessellation;

            float dx = (float)Math.Cos(angle);
            float dz = (float)Math.Sin(angle);

            return new Vector3(dx, 0, dz);
        }

        /// <summary>
        /// Helper method for getting a Primative from lists of vertices and indices.
        /// </summary>
        /// <returns></returns>
        public static Primitive BuildPrimitive(GraphicsDevice graphicsDevice,
                                                List<VertexPositionNormalTexture> vertices,
                                                List<ushort> indices)
        {
            // Triangle lists use three indices per triangle.
            return BuildPrimitive(graphicsDevice, vertices, indices,
                                  PrimitiveType.TriangleList, indices.Count / 3);
        }

        /// <summary>
        /// Copies both lists into new buffers owned by the returned Primitive. Each buffer holds
        /// only this mesh, so both start offsets are zero. The caller's primitiveCount must agree
        /// with primitiveType and the index count.
        /// </summary>
        public static Primitive BuildPrimitive(GraphicsDevice graphicsDevice,
                                        List<VertexPositionNormalTexture> vertices,
                                        List<ushort> indices,
                                        PrimitiveType primitiveType,
                                        int primitiveCount)
        {
            Primitive primitive = new Primitive();
            primitive.VertexType = typeof(VertexPositionNormalTexture);
            VertexBuffer vertexBuffer =
                new VertexBuffer(graphicsDevice,
                                 primitive.VertexType,
                                 vertices.Count,
                                 BufferUsage.None);

            vertexBuffer.SetData<VertexPositionNormalTexture>(vertices.ToArray());

            primitive.IndexType = typeof(ushort);
            // Sized by IndexElementSize: MonoGame's constructor that takes the index type cannot
            // measure it.
            IndexBuffer indexBuffer =
                new IndexBuffer(graphicsDevice,
                                IndexElementSize.SixteenBits,
                                indices.Count,
                                BufferUsage.None);

            indexBuffer.SetData<ushort>(indices.ToArray());

            primitive.VertexBuffer = vertexBuffer;
            primitive.VertexCount = vertices.Count;
            primitive.VertexStart = 0;

            primitive.IndexBuffer = indexBuffer;
            primitive.IndexStart = 0;

            primitive.PrimitiveType = primitiveType;
            primitive.PrimitiveCount = primitiveCount;

            return primitive;
        }

        /// <summary>
        /// Helper for creating end caps.
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="indices"></param>
        /// <param name="tessellation"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        /// <param name="normal"></param>
        static void CreateCap(List<VertexPositionNormalTexture> vertices, List<ushort> indices,
                              int tessellation, float height, float radius, Vector3 normal)
        {
            // A fan of tessellation - 2 triangles around the first cap vertex. Indices are written
            // before the cap vertices, so vertices.Count is that first vertex. i + 2 stays below
            // tessellation, so no index reaches past the cap.
            for (int i = 0; i < tessellation - 2; i++)
            {
                // The bottom cap swaps the last two indices so its triangles wind the other way
                // and face down.
                if (normal.Y > 0)
                {
                    AddIndex(indices, vertices.Count);
                    AddIndex(indices, vertices.Count + (i + 1) % tessellation);
                    AddIndex(indices, vertices.Count + (i + 2) % tessellation);
                }
                else
                {
                    AddIndex(indices, vertices.Count);
                    AddIndex(indices, vertices.Count + (i + 2) % tessellation);
                    AddIndex(indices, vertices.Count + (i + 1) % tessellation);
                }
            }

            for (int i = 0; i < tessellation; i++)
            {
                // Same positions as the side ring at that end, so the cap meets the wall.
                Vector3 position = GetCircleVector(i, tessellation) *
                                   radius + normal * height;
                AddVertex(vertices, position, normal);
            }
        }

        public static void AddVertex(List<VertexPositionNormalTexture> vertices,
                                     Vector3 position, Vector3 normal)
        {
            AddVertex(vertices, position, normal, Vector2.Zero);
        }

        public static void AddVertex(List<VertexPositionNormalTexture> vertices,
                             Vector3 position, Vector3 normal, Vector2 textureCoords)
        {
            vertices.Add(
                new VertexPositionNormalTexture(position, normal, textureCoords));
        }

        public static void AddVertex(List<VertexPositionNormalTexture> vertices,
                             Vector3 position, Vector3 normal, float u, float v)
        {
            vertices.Add(
                new VertexPositionNormalTexture(position, normal, new Vector2(u, v)));
        }

        /// <summary>
        /// The cast truncates, so an index above 65535 wraps around instead of throwing.
        /// </summary>
        public static void AddIndex(List<ushort> indices, int index)
        {
            indices.Add((ushort)index);
        }
    }
}
