/*
 * Plays out the player's death. Begin disables the controls, hides and kills the player, drains
 * its power and starts the light fading. After 2 seconds of set-piece time, Update has the camera
 * chase the queen. After 4 seconds it stops if the queen is dead. Otherwise it waits until the
 * camera is close to the queen while IsInLiar holds, then has the queen revive the player and
 * sends the camera quickly back to the player.
 */
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers.SetPieces
{
    class PlayerDeathSetPiece : SetPiece
    {
        public const string SetPieceKey = "PlayerDeath";
        private GameGameStateObject gameState;
        public PlayerDeathSetPiece(GameWorld world, GameGameStateObject gameState)
            : base(world)
        {
            this.gameState = gameState;
        }
        protected override void Begin()
        {
            PlayerCrawler player = gameState.Player;
            ControlsManager.PlayerControlsActive = false;
            player.Visible = false;
            player.KillCrawler();
            player.DrainAllPower();
            player.StartLightDown();
        }
        protected override void Update()
        {
            PlayerCrawler player = gameState.Player;
            QueenCrawler queen = gameState.Queen;
            DungeonCamera camera = world.Camera;

            if (this.SetPieceTime > 4)
            {
                if (queen.State == DungeonCrawler.CrawlerState.Dead)
                {
                    this.Stop();
                    return;
                }

                // Comparing the squared distance with 100 means within 10 units, without taking a
                // square root.
                float dist = STMaths.DistanceSquared(camera.X, camera.Z, queen.X, queen.Z);
                if (dist < 100 && queen.IsInLiar())
                {
                    // While a "LevelFailed" set piece runs, the player is not revived, but this
                    // set piece still stops.
                    if (!world.IsSetPieceActive("LevelFailed"))
                    {
                        gameState.QueenRevivePlayer();
                        world.SetFastChaseTarget(player);
                    }

                    this.Stop();
                    return;
                }
            }
            else if (this.SetPieceTime > 2)
            {
                this.world.SetChaseTarget(queen);
            }
        }
    }
}
