/*
 * Per-vertex data for a particle as the graphics device reads it: a corner, a start position, a
 * velocity, a random colour value and a time, packed into 36 bytes. The declaration maps each
 * field to a shader input by byte offset and usage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System;

namespace TorlaVex.Particles
{
    struct ParticleVertex
    {
        /// <summary>
        /// 4 (Short2) + 12 + 12 (two Vector3) + 4 (Color) + 4 (float) = 36, which matches the last
        /// offset of 32 plus 4.
        /// </summary>
        public const int SizeInBytes = 36;

        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;

        public Color Random;
        public float Time;

        /// <summary>
        /// Position uses usage index 1 because Corner already takes Position index 0; Velocity is
        /// sent as a Normal and Time as texture coordinate 0.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0,  VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4,  VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );
    }
}
