/*
 * Draws frames cut from one texture split into a grid of equal frames, numbered row by row from
 * the top-left. The grid size is worked out once at construction from the texture and frame sizes.
 * Every draw reuses one source rectangle, moving its X and Y to the chosen frame, then calls the
 * game's SpriteBatch, so Begin must already have been called on it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex;

namespace TorlaVex.Graphics
{
    public class SpriteSheet
    {
        private STGame game;
        private Texture2D texture;
        /// <summary>
        /// Width and height stay fixed at the frame size; only X and Y change per draw.
        /// </summary>
        private Rectangle sourceRectangle;
        /// <summary>
        /// Reused by the position-based overload to avoid building a rectangle per call.
        /// </summary>
        private Rectangle destinRectangle;
        private int xFrames;
        private int yFrames;

        public SpriteSheet(STGame game, Texture2D texture, Vector2 frameSize)
        {
            this.game = game;
            this.texture = texture;
            this.sourceRectangle = new Rectangle(0, 0, (int)frameSize.X, (int)frameSize.Y);
            this.destinRectangle = new Rectangle();
            // Float division then truncation drops partial frames: a 250-pixel-wide texture with
            // 64-pixel frames gives 3 columns.
            this.xFrames = (int)(texture.Width / frameSize.X);
            this.yFrames = (int)(texture.Height / frameSize.Y);
        }

        public void DrawFrame(int frameIndex, Rectangle dest, Color colour, float rotation, Vector2 origin, SpriteEffects effects, float depth)
        {
            // Indices at or past the frame total draw nothing; a 256x128 texture with 64x64 frames
            // has 8 frames, so index 8 is skipped.
            if (frameIndex < xFrames * yFrames)
            {
                // Row-major lookup: with 4 columns, index 5 gives x 1 and y 1, a source at (64,
                // 64) for 64x64 frames.
                int x = frameIndex % xFrames;
                int y = frameIndex / xFrames;

                sourceRectangle.X = sourceRectangle.Width * x;
                sourceRectangle.Y = sourceRectangle.Height * y;

                game.SpriteBatch.Draw(texture, dest, sourceRectangle, colour, rotation, origin, effects, depth);
            }
        }

        /// <summary>
        /// Same lookup as the overload above, but the destination is built from a position
        /// truncated to whole pixels plus the given size.
        /// </summary>
        public void DrawFrame(int frameIndex, Vector2 position, int width, int height, Color colour, float rotation, Vector2 origin, SpriteEffects effects, float depth)
        {
            if (frameIndex < xFrames * yFrames)
            {
                int x = frameIndex % xFrames;
                int y = frameIndex / xFrames;

                sourceRectangle.X = sourceRectangle.Width * x;
                sourceRectangle.Y = sourceRectangle.Height * y;

                destinRectangle.X = (int)position.X;
                destinRectangle.Y = (int)position.Y;
                destinRectangle.Width = width;
                destinRectangle.Height = height;

                game.SpriteBatch.Draw(texture, destinRectangle, sourceRectangle, colour, rotation, origin, effects, depth);
            }
        }

        /// <summary>
        /// Draws count consecutive frames starting at frameIndex, each shifted by frameOffset from
        /// the last.
        /// </summary>
        public void DrawFrames(int frameIndex, int count, Vector2 position, Vector2 frameOffset, int width, int height,
                                      Color colour, float rotation, Vector2 origin, SpriteEffects effects, float depth)
        {
            Vector2 pos = position;
            for (int i = frameIndex; i < frameIndex + count; ++i)
            {
                DrawFrame(i, pos, width, height, colour, rotation, origin, effects, depth);
                // The position advances even when a frame index is past the end and nothing was
                // drawn.
                pos += frameOffset;
            }
        }

        public int FrameWidth { get { return sourceRectangle.Width; } }
        public int FrameHeight { get { return sourceRectangle.Height; } }
        public int XFrames { get { return xFrames; } }
        public int YFrames { get { return this.yFrames; } }
        public Texture2D Texture { get { return texture; } }
    }
}
