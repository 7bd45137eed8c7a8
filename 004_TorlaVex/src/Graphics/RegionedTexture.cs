/*
 * Draws a texture as a nine-slice panel stretched over any destination rectangle. Border sizes are
 * fractions of the texture's width and height, which Draw turns into pixel sizes. The four corners
 * are drawn at native size, the top and bottom edges stretch horizontally, the left and right
 * edges stretch vertically, and the centre stretches both ways. All nine pieces go through the one
 * SpriteBatch in a single call, so the batch must already be begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// RegionedTexture is a wrapper object to simplify drawing UI objects that require
    /// expansion but maintain the original size for certain portions of the image. AKA they
    /// are 9-grided. 
    /// 
    /// The RegionedTexture class, when given a bounds, will automatically perform the
    /// stretch required to keep each element at the right size.
    /// </summary>
    public class RegionedTexture
    {
        #region Class Variables
        /// <summary>
        /// The single source image that every piece is cut from.
        /// </summary>
        private Texture2D baseTexture;

        /// <summary>
        /// Scratch rectangles reused for every piece of every Draw call, so each piece sets all
        /// four of their members before drawing.
        /// </summary>
        private Rectangle sourceRegion;
        private Rectangle destinRegion;
        #endregion

        #region Properties

        /// <summary>
        /// Fraction of the texture width used as the left border; 0.25 of a 64-pixel texture gives
        /// 16 pixels. All four region properties default to 0, which gives zero-size borders and
        /// draws the whole texture as the stretched centre.
        /// </summary>
        public float LeftRegion
        {
            get;
            set;
        }

        public float RightRegion
        {
            get;
            set;
        }

        public float TopRegion
        {
            get;
            set;
        }

        public float BottomRegion
        {
            get;
            set;
        }

        #endregion
        
        #region Constructor

        public RegionedTexture(Texture2D baseTexture)
        {
            this.baseTexture = baseTexture;
        }

        #endregion

        #region Public Functions

        public void Draw(SpriteBatch spriteBatch, Rectangle bounds, Color colour)
        {
            // Calculate various regions
            int topRegion =     (int)(baseTexture.Height * TopRegion);
            // The cast truncates, so 0.3 of a 50-pixel texture gives 15 and 0.33 gives 16.
            int bottomRegion =  (int)(baseTexture.Height * BottomRegion);
            int leftRegion =    (int)(baseTexture.Width * LeftRegion);
            int rightRegion =   (int)(baseTexture.Width * RightRegion);

            // Size of the texture's middle band, the part that gets stretched; a 64 by 64 texture
            // with 16-pixel borders gives 32 both ways.
            int middleX =   baseTexture.Width - (leftRegion + rightRegion);
            int middleY =   baseTexture.Height - (topRegion + bottomRegion);
            
            // Draw top left corner
            sourceRegion.X = 0;
            sourceRegion.Y = 0;
            sourceRegion.Width = leftRegion;
            sourceRegion.Height = topRegion;

            // Corners keep their source size on screen, so they never scale with bounds.
            destinRegion.X = bounds.X;
            destinRegion.Y = bounds.Y;
            destinRegion.Width = sourceRegion.Width;
            destinRegion.Height = sourceRegion.Height;
            
            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw top right corner
            sourceRegion.Width = rightRegion;
            sourceRegion.Height = topRegion;
            sourceRegion.X = baseTexture.Width - rightRegion;
            sourceRegion.Y = 0;

            destinRegion.Width = sourceRegion.Width;
            destinRegion.Height = sourceRegion.Height;
            // Right-hand pieces are placed at bounds.Right minus their width, so they end exactly
            // at the rectangle's right edge.
            destinRegion.X = bounds.Right - destinRegion.Width;
            destinRegion.Y = bounds.Y;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw bottom left corner
            sourceRegion.Width = leftRegion;
            sourceRegion.Height = bottomRegion;
            sourceRegion.X = 0;
            sourceRegion.Y = baseTexture.Height - bottomRegion;

            destinRegion.Width = sourceRegion.Width;
            destinRegion.Height = sourceRegion.Height;
            destinRegion.X = bounds.X;
            destinRegion.Y = bounds.Bottom - destinRegion.Height;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw bottom right corner
            sourceRegion.Width = rightRegion;
            sourceRegion.Height = bottomRegion;
            sourceRegion.X = baseTexture.Width - rightRegion;
            sourceRegion.Y = baseTexture.Height - bottomRegion;

            destinRegion.Width = sourceRegion.Width;
            destinRegion.Height = sourceRegion.Height;
            destinRegion.X = bounds.Right - destinRegion.Width;
            destinRegion.Y = bounds.Bottom - destinRegion.Height;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw top line
            sourceRegion.Width = middleX;
            sourceRegion.Height = topRegion;
            sourceRegion.X = leftRegion;
            sourceRegion.Y = 0;

            // Top and bottom edges fill the gap between the corners; a 200-pixel-wide bounds with
            // 16-pixel side borders gives 168. For the stretched pieces to have positive size,
            // bounds must be at least leftRegion + rightRegion wide and topRegion + bottomRegion
            // tall.
            destinRegion.Width = bounds.Width - (rightRegion + leftRegion);
            destinRegion.Height = sourceRegion.Height;
            destinRegion.X = bounds.X + leftRegion;
            destinRegion.Y = bounds.Y;
            
            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw bottom line
            sourceRegion.Width = middleX;
            sourceRegion.Height = bottomRegion;
            sourceRegion.X = leftRegion;
            sourceRegion.Y = baseTexture.Height - bottomRegion;

            destinRegion.Width = bounds.Width - (rightRegion + leftRegion);
            destinRegion.Height = sourceRegion.Height;
            destinRegion.X = bounds.X + leftRegion;
            // This equals bounds.Bottom minus the piece's height, since the destination height
            // here is bottomRegion.
            destinRegion.Y = bounds.Bottom - bottomRegion;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw left line
            sourceRegion.Width = leftRegion;
            sourceRegion.Height = middleY;
            sourceRegion.X = 0;
            sourceRegion.Y = topRegion;

            destinRegion.Width = sourceRegion.Width;
            // Side edges keep their border width and stretch to the height left between the top
            // and bottom borders.
            destinRegion.Height = bounds.Height - (topRegion + bottomRegion);
            destinRegion.X = bounds.X;
            destinRegion.Y = bounds.Y + topRegion;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);
            
            // Draw right line
            sourceRegion.Width = rightRegion;
            sourceRegion.Height = middleY;
            sourceRegion.X = baseTexture.Width - rightRegion;
            sourceRegion.Y = topRegion;

            destinRegion.Width = sourceRegion.Width;
            destinRegion.Height = bounds.Height - (topRegion + bottomRegion);
            destinRegion.X = bounds.Right - destinRegion.Width;
            destinRegion.Y = bounds.Y + topRegion;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);

            // Draw center
            sourceRegion.Width = middleX;
            sourceRegion.Height = middleY;
            sourceRegion.X = leftRegion;
            sourceRegion.Y = topRegion;

            // The centre takes whatever remains of bounds in both directions; a 200 by 100 bounds
            // with 16-pixel borders gives 168 by 68.
            destinRegion.Width = bounds.Width - (leftRegion + rightRegion);
            destinRegion.Height = bounds.Height - (topRegion + bottomRegion);
            destinRegion.X = bounds.X + leftRegion;
            destinRegion.Y = bounds.Y + topRegion;

            spriteBatch.Draw(baseTexture, destinRegion, sourceRegion, colour);
        }

        #endregion
    }
}
