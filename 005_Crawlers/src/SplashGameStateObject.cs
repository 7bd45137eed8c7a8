/*
 * A splash game state that loads the shared content and centres one line of text on a black
 * screen, then hands over to the main menu. With SPLASH_LENGTH at 0, the first update after
 * LoadState already shows the main menu once the world is not changing state. Any press handled by
 * ControlsManager has the same effect.
 */
using TorlaVex;
using TorlaVex.Graphics;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Crawlers
{
    class SplashGameStateObject : CrawlersGameStateObject
    {
        private const float SPLASH_LENGTH = 0f;
        /// <summary>
        /// Set by LoadState and cleared when the menu is shown, so UpdateState hands over only
        /// once.
        /// </summary>
        private bool active = false;

        private float splashTime;

        private Vector2 splashTextPosition;
        private Vector2 splashTextSize;
        private string splashText;

        public SplashGameStateObject(GameWorld world)
            : base(world)
        {

        }

        public override void LoadState(ref STContentManager content)
        {
            world.LoadSharedContent();
            
            world.ClearColour = Color.Black;

            splashText = "Lantern Forge presents";

            splashTextSize = world.Fonts["Splash"].MeasureString(splashText);
            // Top-left corner that puts the centre of the text on the screen centre.
            splashTextPosition = world.ScreenCentre - splashTextSize / 2;

            active = true;
        }

        public override void UnloadState(ref STContentManager content)
        {
        }

        public override void InitialiseState()
        {
            
        }

        public override void UpdateState(GameTime time, float timeStep)
        {
            if (!active)
            {
                return;
            }

            // There is no hand-over while the world is mid-transition, but splashTime keeps adding
            // up.
            if (!world.IsChangingState())
            {
                if (splashTime >= SPLASH_LENGTH || ControlsManager.AnyPressed())
                {
                    world.LoadingText1 = "";
                    active = false;
                    splashTime = 0;
                    world.ShowMainMenu();
                    return;
                }
            }

            splashTime += timeStep;
        }

        public override void DrawState(GameTime time, float timeStep)
        {
            world.GraphicsDevice.Clear(Color.Black);            
        }

        public override void Draw2DState(GameTime time, float timeStep)
        {
            SpriteBatch s = world.SpriteBatch;
            s.Begin();

            s.DrawString(world.Fonts["Splash"], splashText, splashTextPosition, Color.White);

            s.End();
        }
    }
}
