/*
 * Describes a 32-byte vertex holding a position, a normal and one texture coordinate for the XNA
 * graphics device. The static constructor builds a single VertexDeclaration whose element offsets
 * follow the field order, and the explicit IVertexType property returns it. Any vertex buffer or
 * draw call that uses this type reads its memory through that shared declaration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// The fields are laid out in declaration order, and the byte offsets in the static constructor
    /// depend on that order.
    /// </summary>
    public struct STVertexPositionNormalTexture : IVertexType
    {
        /// <summary>
        /// Position fills bytes 0–11, Normal fills 12–23 and TextureCoord0 fills 24–31. If you
        /// reorder or add fields, you must change the offsets below as well.
        /// </summary>
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoord0;
        /// <summary>
        /// Set once in the static constructor and shared by every vertex of this type.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration;

        public STVertexPositionNormalTexture( Vector3 position, Vector3 normal,
                                              Vector2 textureCoord0 )
        {
            this.Position = position;
            this.Normal = normal;
            this.TextureCoord0 = textureCoord0;
        }

        /// <summary>
        /// Implemented explicitly, so the declaration is reached through the interface. It returns
        /// the shared static object rather than a new one each time.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get
            {
                return VertexDeclaration;
            }
        }

        /// <summary>
        /// Runs before the type is first used, so the declaration exists before any vertex reports
        /// it.
        /// </summary>
        static STVertexPositionNormalTexture( )
        {
            // Each offset is the sum of the sizes of the elements before it. A Vector3 is three
            // 4-byte floats, which gives 0, then 12, then 24. The last element ends at 24 + 8 = 32
            // bytes.
            VertexElement[] elements = new VertexElement[]{
                                                              new VertexElement( 0,
                                                                                           VertexElementFormat
                                                                                               .
                                                                                               Vector3,

                                                                                           VertexElementUsage
                                                                                               .
                                                                                               Position,
                                                                                           0 ),
                                                              new VertexElement( 12,
                                                                                           VertexElementFormat
                                                                                               .
                                                                                               Vector3,
                                                                                           VertexElementUsage
                                                                                               .
                                                                                               Normal,
                                                                                           0 ),
                                                              new VertexElement( 24,
                                                                                           VertexElementFormat
                                                                                               .
                                                                                               Vector2,
                                                                                           VertexElementUsage
                                                                                               .
                                                                                               TextureCoordinate,
                                                                                           0 ),
                                                          };
            VertexDeclaration = new VertexDeclaration( elements );
        }
    }
}
