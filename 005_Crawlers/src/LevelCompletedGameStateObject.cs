/*
 * Game state shown once a level is completed. Loading blocks for one second and clears the second
 * loading-text line; update and draw do nothing, and the 2D pass opens and closes the sprite batch
 * with nothing drawn.
 */
using Microsoft.Xna.Framework;
using TorlaVex;
using Microsoft.Xna.Framework.Graphics;
using Crawlers.UI;
using System.Threading;

namespace Crawlers
{
    /// <summary>
    /// Game state that pops up once a level is completed.
    /// </summary>
    class LevelCompletedGameStateObject : CrawlersGameStateObject
    {
        #region Constructors

        public LevelCompletedGameStateObject(GameWorld world)
            : base(world)
        {
        }

        #endregion

        #region Public Members

        public override void LoadState(ref STContentManager content)
        {
            // Blocks the calling thread for 1000 ms before the loading text is cleared.
            Thread.Sleep(1000);
            world.LoadingText2 = "";

        }

        public override void UnloadState(ref STContentManager content)
        {
        }

        public override void UpdateState(GameTime time, float timeStep)
        {
        }

        public override void DrawState(GameTime time, float timeStep)
        {
        }

        public override void Draw2DState(GameTime time, float timeStep)
        {
            world.SpriteBatch.Begin();

            world.SpriteBatch.End();
        }

        #endregion
    }
}
