using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// Builds textures in code, for shapes that need no art.
    /// </summary>
    public static class TextureGenerator
    {
        /// <summary>
        /// A filled rectangle with a border borderThickness pixels wide, corners rounded by
        /// borderRadius (clear outside the curve), and a band borderShadow pixels wide inside the
        /// border that shades the fill towards black.
        /// </summary>
        public static Texture2D CreateRectangleTexture(GraphicsDevice device, int width, int height,
            int borderThickness, int borderRadius, int borderShadow, Color fillColour, Color borderColour)
        {
            Color[] data = new Color[width * height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Distance in from the nearest edge, measured round the corner curves.
                    float cx = Math.Max(borderRadius - Math.Min(x, width - 1 - x), 0);
                    float cy = Math.Max(borderRadius - Math.Min(y, height - 1 - y), 0);
                    float inset = Math.Min(Math.Min(x, width - 1 - x), Math.Min(y, height - 1 - y));
                    if (cx > 0 && cy > 0)
                        inset = borderRadius - (float)Math.Sqrt(cx * cx + cy * cy);

                    Color colour;
                    if (inset < 0)
                        colour = Color.Transparent;
                    else if (inset < borderThickness)
                        colour = borderColour;
                    else if (inset < borderThickness + borderShadow)
                        colour = Color.Lerp(Color.Black, fillColour, (inset - borderThickness + 1) / (borderShadow + 1));
                    else
                        colour = fillColour;
                    data[y * width + x] = colour;
                }
            }

            Texture2D texture = new Texture2D(device, width, height);
            texture.SetData(data);
            return texture;
        }
    }
}
