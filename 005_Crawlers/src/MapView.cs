/*
 * Renders a minimap into a fixed 200 by 200 offscreen target and then copies it, inside a black
 * frame, near the top-right corner of the title-safe area. Callers bracket DrawCell calls between
 * Begin and End, which point the shared graphics device and SpriteBatch at the target and back to
 * the back buffer. Draw is called separately, while a SpriteBatch is already begun on the back
 * buffer. SetGrid derives each cell's pixel size from the target size and the grid dimensions, and
 * DrawCell tints a white square at that cell's position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Crawlers
{
    class MapView : IDisposable
    {
        private GameWorld world;
        private RenderTarget2D mapRenderTarget;
        private Rectangle drawRegion;
        private Rectangle borderRegion;
        private WorldGrid grid;
        private Texture2D cellTexture;
        private Rectangle cellDrawRegion;
        public MapView(GameWorld world, WorldGrid grid)
        {
            this.world = world;

            int mapWidth = 200;
            int mapHeight = 200;

            Rectangle titleSafe = new Rectangle((int)world.TitleSafeLocation.X, (int)world.TitleSafeLocation.Y,
                                               (int)world.TitleSafeSize.X, (int)world.TitleSafeSize.Y);

            // PreserveContents keeps cells drawn in earlier passes on the target after switching
            // back to the back buffer.
            this.mapRenderTarget = new RenderTarget2D(world.GraphicsDevice, mapWidth, mapHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            // The map's right edge sits 5 pixels inside the title-safe right edge, and its top
            // sits 5 pixels below the title-safe top.
            this.drawRegion = new Rectangle(titleSafe.Right - (mapWidth + 5), titleSafe.Top + 5, mapWidth, mapHeight);
            // The border is 2 pixels larger than the map on every side, so drawing the map over it
            // leaves a 2-pixel frame.
            this.borderRegion = new Rectangle(drawRegion.X - 2, drawRegion.Y - 2, drawRegion.Width + 4, drawRegion.Height + 4);
            this.cellTexture = world.Textures["WhiteSquare"];
            SetGrid(grid);
        } 
        public void Dispose()
        {
            mapRenderTarget.Dispose();
            mapRenderTarget = null;
        }
        public void SetGrid(WorldGrid grid)
        {
            this.grid = grid;
            // Integer division: a 64-wide grid gives 200 / 64 = 3-pixel cells, so the map fills
            // 192 pixels and leaves the rest blank. A grid wider than 200 gives 0, which is
            // clamped to 1 below, so later columns fall off the target.
            this.CellWidth = this.mapRenderTarget.Width / grid.Width;
            this.CellHeight = this.mapRenderTarget.Height / grid.Height;
            this.CellWidth = Math.Max(1, CellWidth);
            this.CellHeight = Math.Max(1, CellHeight);
            // One rectangle is reused for every cell; DrawCell only moves its X and Y.
            this.cellDrawRegion = new Rectangle(0, 0, CellWidth, CellHeight);
        }
        /// <summary>
        /// Sets the GameWorld rendering context to draw to the rendertarget
        /// and begins SpriteBatch.
        /// Calls spritebatch begin.
        /// </summary>
        public void Begin()
        {
            world.GraphicsDevice.SetRenderTarget(mapRenderTarget);
            world.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        }
        /// <summary>
        /// Resets rendering context to the backbuffer, and calls spritebatch end.
        /// </summary>
        public void End()
        {
            world.SpriteBatch.End();
            world.GraphicsDevice.SetRenderTarget(null);
        }
        public void DrawCell(int x, int y, Color color)
        {
            // With 3-pixel cells, cell (3, 2) has its top-left corner at (9, 6).
            cellDrawRegion.X = x * this.CellWidth;
            cellDrawRegion.Y = y * this.CellHeight;
            world.SpriteBatch.Draw(cellTexture, cellDrawRegion, color);
        }
        public void Draw()
        {
            // The border is drawn first so the map covers everything but its 2-pixel margin.
            world.SpriteBatch.Draw(cellTexture, borderRegion, Color.Black);
            world.SpriteBatch.Draw(mapRenderTarget, drawRegion, Color.White);
        }
        public RenderTarget2D MapRenderTarget
        {
            get { return mapRenderTarget; }
        }
        public int CellWidth
        {
            get;
            private set;
        }
        public int CellHeight
        {
            get;
            private set;
        }
    }
}
