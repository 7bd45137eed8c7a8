/*
 * Set piece that opens a level. Begin records the level start, launches the FadeUp set piece,
 * hides the player, turns off player controls, centres the camera on the player and fades the
 * volume up. Update waits until FadeUp is no longer active, then shows the player, has the camera
 * chase it, restores controls, stops and fires the level-start event.
 */
using Microsoft.Xna.Framework;

namespace Crawlers.SetPieces
{
    /// <summary>
    /// Setpiece for starting a level games
    /// </summary>
    class LevelStartSetPiece : SetPiece
    {
        #region Fields

        public const string SetPieceKey = "LevelStart";

        public const float LIGHT_FADE_SPEED = 0.1f;

        GameGameStateObject gameState;

        #endregion

        #region Constructors

        public LevelStartSetPiece(GameWorld world, GameGameStateObject gameState) : base(world)
        {
            this.gameState = gameState;
        }

        #endregion

        protected override void Begin()
        {
            world.StatsTracker.LevelStarted();

            PlayerCrawler crawler = gameState.Player;
            DungeonCamera camera = world.Camera;

            world.StartSetPiece("FadeUp");
            ControlsManager.PlayerControlsActive = false;
            crawler.Visible = false;

            crawler.StartLightUp();

            camera.X = crawler.X;
            camera.Z = crawler.Z;

            world.SoundSystem.FadeVolumeUp(1);
        }

        protected override void End()
        {
            base.End();
            // Applied after base.End so the volume is 1 however far the fade got.
            world.SoundSystem.SetVolume(1);
        }

        protected override void Update()
        {
            PlayerCrawler crawler = gameState.Player;
            // Requires some set-piece time to have passed as well as FadeUp being inactive before
            // the player is revealed.
            if (SetPieceTime>0 && !world.IsSetPieceActive("FadeUp"))
            {
                crawler.Visible = true;
                world.SetFastChaseTarget(crawler);
                ControlsManager.PlayerControlsActive = true;
                Stop();

                gameState.EventManager.TriggerLevelStart();
            }
        }
    }
}
