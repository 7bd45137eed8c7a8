/*
 * Builds the triangle meshes for the game's creature and pickup shapes and passes each to
 * PrimitiveFactory.BuildPrimitive for the given GraphicsDevice. The seeker mesh is assembled by
 * hand from 26 corner points. One half is listed explicitly and the other half comes from
 * mirroring it, and AddVertexIndexNormal gives every triangle its own three flat-shaded vertices.
 * The other four shapes start from a low-poly sphere made by AddSphere. CalculateNormals replaces
 * that sphere's normals, and each point is then stretched or randomly scaled before it becomes a
 * vertex. The seeker and power-object shapes call STMaths.RandomFloat, so repeated calls can
 * return meshes of different sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaVex.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Misc;

namespace Crawlers.Graphics
{
    class GamePrimitiveGenerator
    {
        /// <summary>
        /// Produces 68 triangles. The first 34 are listed for one half of the body, and the same 34
        /// are listed again in reverse vertex order after the points are mirrored across the z = 0
        /// plane. AddVertexIndexNormal never shares vertices, so the mesh ends with 204 vertices
        /// and 204 indices.
        /// </summary>
        public static Primitive GenerateSeekerPrimitive(GraphicsDevice device)
        {
            float width = 1f;
            float height = 1f;
            float depth = 1f;
            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();
            List<ushort> indices = new List<ushort>();
            // Base sizes for a unit body: halfWidth is 0.25, halfWidth2 is 0.5 and halfWidth3 is
            // 0.375 (0.25 / 2 * 3), and both the height pair and the depth pair are 0.25 and 0.5.
            float halfWidth = width / 4f;
            float halfWidth2 = width / 2f;
            float halfWidth3 = halfWidth / 2f * 3f;
            float halfHeight = height / 4;
            float halfHeight2 = height / 2;
            float halfDepth = depth / 4;
            float halfDepth2 = depth / 2;
            float pointyPartDepthOffset = depth / 8;
            float randomInfluenceDist = 0.1f;
            float randomOffset = randomInfluenceDist / 2;

            // Each of the seven sizes gets its own jitter of RandomFloat() * 0.1 - 0.05. A draw of
            // 0.8 gives +0.03, so halfWidth becomes 0.28, and every point built from that size
            // shifts by the same amount.
            halfWidth += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfWidth2 += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfWidth3 += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfHeight += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfHeight2 += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfDepth += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            halfDepth2 += STMaths.RandomFloat() * randomInfluenceDist - randomOffset;
            // Zeroing both terms makes each per-coordinate RandomFloat() * randomInfluenceDist -
            // randomOffset below evaluate to zero. The points therefore depend only on the
            // jittered sizes, although RandomFloat is still called once per coordinate.
            randomInfluenceDist = 0;
            randomOffset = 0;

            // The vertices
            List<Vector3> vertices = new List<Vector3>();
            // The 26 points are indexed 0 to 25 in the order they are added, and the triangle
            // lists below use those indices, so inserting or reordering a point shifts every later
            // reference. X takes the halfHeight values, Y the halfDepth values and Z the halfWidth
            // values. Every Z is either 0 or a negated size, which puts the whole half at Z ≤ 0.
            // The ten points with Z = 0 (3, 5, 7, 18, 19, 20, 22, 23, 24 and 25) form the seam
            // that both halves share.
            vertices.Add(new Vector3(
                -halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset, 
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset, 
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3(
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3(
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 2
            vertices.Add(new Vector3(
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 3
            vertices.Add(new Vector3(
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 4
            vertices.Add(new Vector3(
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 5
            vertices.Add(new Vector3(
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3(
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 7
            vertices.Add(new Vector3(
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset)); // 8
            vertices.Add(new Vector3( // Top
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom left
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom left forward
                -halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom left
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom point
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom forward
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Right
                halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth3 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Front
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Front right forward
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfWidth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Front left
                -halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom left forward
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom left
                -halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Frot forward
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom forward
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Front
                halfHeight2 + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Bottom
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                -halfDepth + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));
            vertices.Add(new Vector3( // Front right
                halfHeight + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset,
                0f + STMaths.RandomFloat() * randomInfluenceDist - randomOffset));

            // A half turn about Y maps (x, y, z) to (-x, y, -z) to within float rounding. This
            // turns the half built at Z ≤ 0 round to Z ≥ 0 before its triangles are emitted. The
            // seam points stay on the z = 0 plane.
            Matrix rotationMatrix = Matrix.CreateRotationY(MathHelper.Pi);
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 pos = vertices[i];
                vertices[i] = Vector3.Transform(pos, rotationMatrix);
            }

            // Up front
            AddVertexIndexNormal(verts, indices, vertices[0], vertices[1], vertices[2]);
            AddVertexIndexNormal(verts, indices, vertices[2], vertices[1], vertices[4]);

            AddVertexIndexNormal(verts, indices, vertices[3], vertices[0], vertices[2]);
            AddVertexIndexNormal(verts, indices, vertices[3], vertices[2], vertices[5]);

            // Mid front
            AddVertexIndexNormal(verts, indices, vertices[2], vertices[4], vertices[6]);
            AddVertexIndexNormal(verts, indices, vertices[5], vertices[2], vertices[6]);
            AddVertexIndexNormal(verts, indices, vertices[5], vertices[6], vertices[7]);

            // Mid back
            AddVertexIndexNormal(verts, indices, vertices[8], vertices[4], vertices[1]);
            AddVertexIndexNormal(verts, indices, vertices[0], vertices[1], vertices[2]);

            // Down front
            AddVertexIndexNormal(verts, indices, vertices[10], vertices[8], vertices[9]);
            AddVertexIndexNormal(verts, indices, vertices[13], vertices[8], vertices[10]);

            AddVertexIndexNormal(verts, indices, vertices[13], vertices[10], vertices[12]);
            AddVertexIndexNormal(verts, indices, vertices[13], vertices[17], vertices[14]);

            // Mid
            AddVertexIndexNormal(verts, indices, vertices[14], vertices[6], vertices[4]);
            AddVertexIndexNormal(verts, indices, vertices[16], vertices[6], vertices[15]);

            // Up back
            AddVertexIndexNormal(verts, indices, vertices[9], vertices[1], vertices[0]);
            AddVertexIndexNormal(verts, indices, vertices[10], vertices[9], vertices[11]);

            AddVertexIndexNormal(verts, indices, vertices[12], vertices[10], vertices[11]);
            AddVertexIndexNormal(verts, indices, vertices[9], vertices[0], vertices[3]);

            // Down back
            AddVertexIndexNormal(verts, indices, vertices[11], vertices[9], vertices[19]);
            AddVertexIndexNormal(verts, indices, vertices[12], vertices[11], vertices[19]);

            AddVertexIndexNormal(verts, indices, vertices[9], vertices[3], vertices[18]);
            AddVertexIndexNormal(verts, indices, vertices[19], vertices[9], vertices[18]);

            AddVertexIndexNormal(verts, indices, vertices[12], vertices[19], vertices[20]);

            // Right
            AddVertexIndexNormal(verts, indices, vertices[23], vertices[6], vertices[16]);
            AddVertexIndexNormal(verts, indices, vertices[23], vertices[7], vertices[6]);

            // Left
            AddVertexIndexNormal(verts, indices, vertices[22], vertices[17], vertices[13]);
            AddVertexIndexNormal(verts, indices, vertices[22], vertices[21], vertices[17]);

            // Front
            AddVertexIndexNormal(verts, indices, vertices[24], vertices[14], vertices[17]);
            AddVertexIndexNormal(verts, indices, vertices[24], vertices[17], vertices[21]);

            AddVertexIndexNormal(verts, indices, vertices[24], vertices[14], vertices[15]);
            AddVertexIndexNormal(verts, indices, vertices[24], vertices[15], vertices[25]);

            AddVertexIndexNormal(verts, indices, vertices[25], vertices[15], vertices[16]);
            AddVertexIndexNormal(verts, indices, vertices[25], vertices[16], vertices[23]);

            // put on back as well
            for (int i = 0; i < vertices.Count; i++)
            {
                // Negating Z mirrors every point across the z = 0 plane, which produces the other
                // half. The seam points with Z = 0 do not move, so the two halves meet along them.
                Vector3 pos = vertices[i];
                pos.Z = -pos.Z;
                vertices[i] = pos;
            }

            // Up front
            AddVertexIndexNormal(verts, indices, vertices[2], vertices[1], vertices[0]);
            AddVertexIndexNormal(verts, indices, vertices[4], vertices[1], vertices[2]);

            AddVertexIndexNormal(verts, indices, vertices[2], vertices[0], vertices[3]);
            AddVertexIndexNormal(verts, indices, vertices[5], vertices[2], vertices[3]);

            // Mid front
            AddVertexIndexNormal(verts, indices, vertices[6], vertices[4], vertices[2]);
            AddVertexIndexNormal(verts, indices, vertices[6], vertices[2], vertices[5]);
            AddVertexIndexNormal(verts, indices, vertices[7], vertices[6], vertices[5]);

            // Mid back
            AddVertexIndexNormal(verts, indices, vertices[1], vertices[4], vertices[8]);
            AddVertexIndexNormal(verts, indices, vertices[2], vertices[1], vertices[0]);

            // Down front
            AddVertexIndexNormal(verts, indices, vertices[9], vertices[8], vertices[10]);
            AddVertexIndexNormal(verts, indices, vertices[10], vertices[8], vertices[13]);

            AddVertexIndexNormal(verts, indices, vertices[12], vertices[10], vertices[13]);
            AddVertexIndexNormal(verts, indices, vertices[14], vertices[17], vertices[13]);

            // Mid
            AddVertexIndexNormal(verts, indices, vertices[4], vertices[6], vertices[14]);
            AddVertexIndexNormal(verts, indices, vertices[15], vertices[6], vertices[16]);

            // Up back
            AddVertexIndexNormal(verts, indices, vertices[0], vertices[1], vertices[9]);
            AddVertexIndexNormal(verts, indices, vertices[11], vertices[9], vertices[10]);

            AddVertexIndexNormal(verts, indices, vertices[11], vertices[10], vertices[12]);
            AddVertexIndexNormal(verts, indices, vertices[3], vertices[0], vertices[9]);

            // Down back
            AddVertexIndexNormal(verts, indices, vertices[19], vertices[9], vertices[11]);
            AddVertexIndexNormal(verts, indices, vertices[19], vertices[11], vertices[12]);

            AddVertexIndexNormal(verts, indices, vertices[18], vertices[3], vertices[9]);
            AddVertexIndexNormal(verts, indices, vertices[18], vertices[9], vertices[19]);

            AddVertexIndexNormal(verts, indices, vertices[20], vertices[19], vertices[12]);

            // Right
            AddVertexIndexNormal(verts, indices, vertices[16], vertices[6], vertices[23]);
            AddVertexIndexNormal(verts, indices, vertices[6], vertices[7], vertices[23]);

            // Left
            AddVertexIndexNormal(verts, indices, vertices[13], vertices[17], vertices[22]);
            AddVertexIndexNormal(verts, indices, vertices[17], vertices[21], vertices[22]);

            // Front
            AddVertexIndexNormal(verts, indices, vertices[17], vertices[14], vertices[24]);
            AddVertexIndexNormal(verts, indices, vertices[21], vertices[17], vertices[24]);

            AddVertexIndexNormal(verts, indices, vertices[15], vertices[14], vertices[24]);
            AddVertexIndexNormal(verts, indices, vertices[25], vertices[15], vertices[24]);

            AddVertexIndexNormal(verts, indices, vertices[16], vertices[15], vertices[25]);
            AddVertexIndexNormal(verts, indices, vertices[23], vertices[16], vertices[25]);

            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 pos = vertices[i];
                vertices[i] = Vector3.Transform(pos, rotationMatrix);
            }

            return PrimitiveFactory.BuildPrimitive(device, verts, indices);
        }

        /// <summary>
        /// Builds a sphere of diameter 1 with 4 vertical and 20 horizontal segments, giving 62
        /// points and 120 triangles. It then stretches the half with X ≥ 0 by 1.5, so the +X end
        /// sits 0.75 from the centre while the -X end stays at 0.5.
        /// </summary>
        public static Primitive GeneratePlayerPrimitive(GraphicsDevice device)
        {
            float diameter = 1f;
            int verticalSegments = 4;
            int horizontalSegments = 20;
            float depth = diameter / 2;

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<ushort> indices = new List<ushort>();
            AddSphere(diameter, verticalSegments, horizontalSegments, positions, normals, indices, Vector3.Zero);
            // Replaces the sphere's radial normals with per-triangle normals. This runs on the
            // unstretched positions, so the normals passed on below belong to the sphere rather
            // than to the stretched shape.
            CalculateNormals(indices, positions, ref normals);

            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();

            // Adds exactly one vertex per position, in the same order, so the indices from
            // AddSphere remain valid as indices into verts.
            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 vert = positions[i];
                // Points on the X = 0 plane are also multiplied by 1.5 but stay at X = 0, so the
                // stretched and unstretched halves remain joined.
                if (vert.X >= 0) vert.X = vert.X * 1.5f;
                PrimitiveFactory.AddVertex(verts, vert, normals[i]);
            }

            return PrimitiveFactory.BuildPrimitive(device, verts, indices);
        }

        /// <summary>
        /// Uses the same sphere as the player shape but stretches it upward instead. Points with Y
        /// ≥ 0 have Y scaled by 1.5, so the top pole moves from 0.5 to 0.75 while the bottom pole
        /// stays at -0.5.
        /// </summary>
        public static Primitive GenerateQueenPrimitive(GraphicsDevice device)
        {
            float diameter = 1f;
            int verticalSegments = 4;
            int horizontalSegments = 20;
            float depth = diameter / 2;

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<ushort> indices = new List<ushort>();
            AddSphere(diameter, verticalSegments, horizontalSegments, positions, normals, indices, Vector3.Zero);
            CalculateNormals(indices, positions, ref normals);

            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();

            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 vert = positions[i];
                if (vert.Y >= 0) vert.Y = vert.Y * 1.5f;
                PrimitiveFactory.AddVertex(verts, vert, normals[i]);
            }

            return PrimitiveFactory.BuildPrimitive(device, verts, indices);
        }

        /// <summary>
        /// Uses a coarser sphere with 12 horizontal segments (38 points, 72 triangles) and triples
        /// every Y. The result is a spindle running from Y = -1.5 to 1.5 whose ring at Y = 0 keeps
        /// its 0.5 radius.
        /// </summary>
        public static Primitive GenerateQueenProngPrimitive(GraphicsDevice device)
        {
            float diameter = 1f;
            int verticalSegments = 4;
            int horizontalSegments = 12;
            float depth = diameter / 2;

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<ushort> indices = new List<ushort>();
            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();
            AddSphere(diameter, verticalSegments, horizontalSegments, positions, normals, indices, Vector3.Zero);
            CalculateNormals(indices, positions, ref normals);
            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 vert = positions[i];
                vert.Y = vert.Y * 3;
                PrimitiveFactory.AddVertex(verts, vert, normals[i]);
            }

            return PrimitiveFactory.BuildPrimitive(device, verts, indices);
        }

        /// <summary>
        /// Builds a sphere of diameter 0.6 (radius 0.3) with 8 horizontal segments, giving 26
        /// points and 48 triangles, and then pushes randomly chosen points outward.
        /// </summary>
        public static Primitive GeneratePowerObjectPrimitive(GraphicsDevice device)
        {
            float diameter = 0.6f;
            int verticalSegments = 4;
            int horizontalSegments = 8;
            float depth = diameter / 2;

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<ushort> indices = new List<ushort>();
            AddSphere(diameter, verticalSegments, horizontalSegments, positions, normals, indices, Vector3.Zero);
            CalculateNormals(indices, positions, ref normals);

            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();

            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 vert = positions[i];
                float rand = STMaths.RandomFloat();
                // A point whose draw exceeds 0.5 is scaled about the origin by 0.8 + rand. For
                // example, a draw of 0.7 gives a factor of 1.5 and moves the point from radius 0.3
                // to 0.45. Any applied factor is above 1.3, so points only ever move outward. A
                // draw of 0.5 or less leaves the point on the sphere. Scaling about the origin
                // centres the effect on the sphere because AddSphere was given Vector3.Zero as its
                // offset.
                if (rand > 0.5f)
                {
                    vert *= 0.8f + rand;
                }
                PrimitiveFactory.AddVertex(verts, vert, normals[i]);
            }

            return PrimitiveFactory.BuildPrimitive(device, verts, indices);
        }

        /// <summary>
        /// Appends a sphere centred at positionOffset, made of a bottom pole, verticalSegments - 1
        /// rings of horizontalSegments points each, and a top pole. That is 2 + (verticalSegments -
        /// 1) * horizontalSegments points, or 62 for 4 and 20. It appends 6 * horizontalSegments *
        /// (verticalSegments - 1) indices, or 360 for 4 and 20. The cap and band indices are
        /// absolute and assume positions starts empty, which holds for every caller here because
        /// each passes a new list.
        /// </summary>
        private static void AddSphere(float diameter,
            int verticalSegments, int horizontalSegments,
            List<Vector3> positions, List<Vector3> normals, List<ushort> indices,
            Vector3 positionOffset)
        {
            float radius = diameter / 2;
            // The bottom pole is always index 0, and the bottom cap below refers to it by that
            // literal.
            positions.Add(-Vector3.Up * radius + positionOffset);
            normals.Add(-Vector3.Up);

            // Outer vertices of verticalSegments minus first and last
            for (int i = 0; i < verticalSegments - 1; i++)
            {
                // Latitudes lie strictly between the poles. For verticalSegments = 4 they are
                // -π/4, 0 and π/4, so the middle ring sits on Y = 0 at full radius and the other
                // two rings sit at about 0.707 of the radius.
                float latitude = (i + 1) * MathHelper.Pi / verticalSegments - MathHelper.PiOver2;
                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                for (int j = 0; j < horizontalSegments; j++)
                {
                    // Point j of ring i lands at index 1 + i * horizontalSegments + j, which is
                    // the formula the band loop below relies on.
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;
                    float dx = (float)Math.Cos(longitude) * dxz;
                    float dz = (float)Math.Sin(longitude) * dxz;

                    // On a unit sphere the outward direction equals the unscaled position, so one
                    // vector serves as the normal and, once scaled by the radius, as the position.
                    Vector3 normal = new Vector3(dx, dy, dz);
                    Vector3 position = new Vector3(dx, dy, dz);

                    positions.Add(position * radius + positionOffset);
                    normals.Add(normal);
                }
            }

            positions.Add(Vector3.Up * radius + positionOffset);
            normals.Add(Vector3.Up);

            for (int i = 0; i < horizontalSegments; i++)
            {
                // The bottom cap is a fan from the pole around ring 0. The modulo wraps the last
                // triangle back to the ring's first point, so with 20 segments i = 19 gives (0, 1,
                // 20). A horizontalSegments of 0 throws DivideByZeroException here.
                PrimitiveFactory.AddIndex(indices, 0);
                PrimitiveFactory.AddIndex(indices, 1 + (i + 1) % horizontalSegments);
                PrimitiveFactory.AddIndex(indices, 1 + i);
            }

            // Each pass joins ring i to ring i + 1, so verticalSegments - 2 bands connect the
            // verticalSegments - 1 rings. Each quad is split into two triangles that go round its
            // corners in the same sense.
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    PrimitiveFactory.AddIndex(indices, 1 + i * horizontalSegments + j);
                    PrimitiveFactory.AddIndex(indices, 1 + i * horizontalSegments + nextJ);
                    PrimitiveFactory.AddIndex(indices, 1 + nextI * horizontalSegments + j);

                    PrimitiveFactory.AddIndex(indices, 1 + i * horizontalSegments + nextJ);
                    PrimitiveFactory.AddIndex(indices, 1 + nextI * horizontalSegments + nextJ);
                    PrimitiveFactory.AddIndex(indices, 1 + nextI * horizontalSegments + j);
                }
            }

            for (int i = 0; i < horizontalSegments; i++)
            {
                // The top pole is the last point, and the last ring occupies the
                // horizontalSegments indices just before it, walked backwards through Count - 2 -
                // i. With 62 points, i = 0 gives (61, 59, 60) and i = 19 wraps to give (61, 60,
                // 41).
                PrimitiveFactory.AddIndex(indices, positions.Count - 1);
                PrimitiveFactory.AddIndex(indices, positions.Count - 2 - (i + 1) % horizontalSegments);
                PrimitiveFactory.AddIndex(indices, positions.Count - 2 - i);
            }
        }

        /// <summary>
        /// Each triple's face normal is written to all three of its vertices, overwriting earlier
        /// writes, so every vertex ends with the normal of the last triangle in index order that
        /// uses it. On an AddSphere mesh, the bottom pole therefore ends with the normal of the
        /// final bottom-cap triangle. The face normal is the negated, normalised cross product of
        /// the two edges from the first vertex, the same rule AddVertexIndexNormal uses.
        /// </summary>
        private static void CalculateNormals(List<ushort> indices, List<Vector3> positions, ref List<Vector3> normals)
        {
            // If the two lists differ in length, normals is rebuilt with one Up entry per position
            // so the indexed writes below stay in range. Any position that no triangle uses keeps
            // Up.
            if (normals.Count != positions.Count)
            {
                normals.Clear();

                foreach (Vector3 normal in positions)
                {
                    normals.Add(Vector3.Up);
                }
            }

            // Expects indices.Count to be a multiple of 3; a trailing partial triple would read
            // past the end of the list and throw.
            for (int i = 0; i < indices.Count; i += 3)
            {
                Vector3 v1 = positions[indices[i]];
                Vector3 v2 = positions[indices[i + 1]];
                Vector3 v3 = positions[indices[i + 2]];

                Vector3 vCalced = Vector3.Cross(v2 - v1, v3 - v1);
                vCalced = Vector3.Negate(vCalced);
                // A triangle with repeated or collinear points has a zero cross product, and
                // normalising a zero vector yields NaN components.
                vCalced.Normalize();
                normals[indices[i]] = vCalced;
                normals[indices[i + 1]] = vCalced;
                normals[indices[i + 2]] = vCalced;
            }
        }

        /// <summary>
        /// Appends one flat-shaded triangle as three new vertices carrying the same face normal,
        /// plus three indices pointing at them, so no vertex is shared with another triangle. The
        /// normal is -((b - a) × (c - a)), normalised. For a = (0,0,0), b = (1,0,0) and c =
        /// (0,1,0), the cross product is (0,0,1) and the stored normal is (0,0,-1); swapping b and
        /// c flips the sign.
        /// </summary>
        private static void AddVertexIndexNormal(List<VertexPositionNormalTexture> verts, List<ushort> indices,
            Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 normal = Vector3.Cross(b - a, c - a);
            normal = Vector3.Negate(normal);
            normal.Normalize();

            PrimitiveFactory.AddVertex(verts, a, normal);
            // Uses the position of the newest entry in verts, which assumes AddVertex appends
            // exactly one entry. The ushort cast wraps once verts holds more than 65,536 entries.
            indices.Add((ushort)(verts.Count - 1));
            PrimitiveFactory.AddVertex(verts, b, normal);
            indices.Add((ushort)(verts.Count - 1));
            PrimitiveFactory.AddVertex(verts, c, normal);
            indices.Add((ushort)(verts.Count - 1));
        }
    }
}
