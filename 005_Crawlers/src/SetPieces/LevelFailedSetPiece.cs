/*
 * Plays the level-failed cutscene as a run of phases. Begin kills the queen, raises the
 * level-failed event, fades the music and starts dimming the player's light. Later updates disable
 * the controls, kill the player unless a player-death set piece is already active, and point the
 * camera at the queen. When the camera is close, a bloom preset is applied, the player's light is
 * switched off, bloom rises and the queen's light shrinks until the failure summary appears. End
 * restores the light range and bloom intensity and turns bloom off.
 */
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using TorlaVex;
using Crawlers.Graphics;
using Crawlers.Events;

namespace Crawlers.SetPieces {
    internal class LevelFailedSetPiece : SetPiece {
        public const string SetPieceKey = "LevelFailed";
        private GameGameStateObject gameState;
        private Phase phase;
        private float phaseBloomTime;
        private float phaseBloomLength = 5f;
        private float originalBloom;
        private float originalLightRange;
        private Microsoft.Xna.Framework.Audio.Cue levelFailedCue;

        public LevelFailedSetPiece(GameWorld world, GameGameStateObject gameState) : base(world) {
            this.gameState = gameState;
            levelFailedCue = world.SoundSystem.GetCue(SetPieceKey);
        }

        protected override void Begin() {
            PlayerCrawler player = gameState.Player;
            QueenCrawler queen = gameState.Queen;
            queen.KillCrawler();
            gameState.EventManager.TriggerLevelFailed();
            gameState.MusicManager.FadeDownAll();
            phase = Phase.Begin;
            player.StartLightDown();
        }

        protected override void End() {
            QueenCrawler queen = gameState.Queen;
            if (queen != null) {
                queen.Light.MaxRange = originalLightRange;
            }
            world.BloomSettings.BloomIntensity = originalBloom;
            world.Bloom = false;
        }

        protected override void Update() {
            // Phases move on only on updates where the level-failed event, which Begin triggered,
            // is not reported as triggered.
            if (gameState.EventManager.IsEventTriggered(GameEvent.EventTrigger.LevelFailed)) {
                return;
            }

            PlayerCrawler player = gameState.Player;
            QueenCrawler queen = gameState.Queen;
            DungeonCamera camera = world.Camera;

            if (phase == Phase.Begin) {
                ControlsManager.PlayerControlsActive = false;
                // Avoids killing the player a second time while a player-death set piece is
                // already handling it.
                if (!world.IsSetPieceActive("PlayerDeath")) {
                    gameState.KillPlayer();
                }
                world.SetChaseTarget(gameState.Queen);
                phase = Phase.CamToQueen;
            } else if (phase == Phase.CamToQueen) {
                float distanceToQueen = STMaths.DistanceSquared(camera.X, camera.Z, queen.X, queen.Z);
                // Squared distance against 10*10, so the bloom starts once the camera is within 10
                // units of the queen on the X-Z plane.
                if (distanceToQueen < 10*10) {
                    phase = Phase.Bloom;
                    world.BloomSettings = BloomSettings.PresetSettings[4];
                    originalLightRange = queen.Light.MaxRange;
                    // Read after preset 4 is applied, so End restores the preset's intensity.
                    originalBloom = world.BloomSettings.BloomIntensity;
                    phaseBloomTime = 0;
                    player.Light.On = false;
                    world.Bloom = true;
                }
            } else if (phase >= Phase.Bloom) {
                phaseBloomTime += timeStep;
                // Ramps from 0 to 10 over 5 seconds. At the 3-second summary point it is 6.
                world.BloomSettings.BloomIntensity = 10f * (phaseBloomTime / phaseBloomLength);
                // The range falls linearly by originalLightRange/3 per second. For example, from
                // 300 it loses 100 per second and reaches 0 at 3 seconds, just as the summary
                // appears.
                queen.Light.MaxRange = queen.Light.MaxRange - originalLightRange/(phaseBloomLength-2) * timeStep;
                // Without this clamp the range would go negative, because the shrink keeps running
                // during Ending.
                if (queen.Light.MaxRange < 0) {
                    queen.Light.MaxRange = 0;
                }

                // Fires once, at phaseBloomLength minus 2, which is 3 seconds. It passes false to
                // ShowLevelSummary, where the complete set piece passes true.
                if (phase == Phase.Bloom && phaseBloomTime >= phaseBloomLength-2) {
                    world.SoundSystem.FadeVolumeDown(1f);
                    phase = Phase.Ending;
                    gameState.ShowLevelSummary(false);
                }
            }
        }

        enum Phase {
            Begin,
            CamToQueen,
            Bloom,
            Ending,
        }
    }
}
