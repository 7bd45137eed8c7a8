/*
 * Plays the level-complete cutscene as a run of phases. Begin raises the level-completed event,
 * fades the music and resets the phase. Later updates disable the controls, kill every enemy and
 * point the camera at the queen. When the camera is close enough, bloom starts, the completion cue
 * plays, and both bloom and the queen's light grow until the level summary appears. End restores
 * the light range and bloom intensity, turns bloom off and records the player's progress.
 */
using System;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using TorlaVex;
using Crawlers.Graphics;
using Crawlers.Events;

namespace Crawlers.SetPieces {
    internal class LevelCompleteSetPiece : SetPiece {
        public const string SetPieceKey = "LevelComplete";
        private GameGameStateObject gameState;
        private Phase phase;
        private float phaseBloomTime;
        private float phaseBloomLength = 10f;
        private float originalBloom;
        private float originalLightRange;
        private Microsoft.Xna.Framework.Audio.Cue levelCompleteCue;

        public LevelCompleteSetPiece(GameWorld world, GameGameStateObject gameState) : base(world) {
            this.gameState = gameState;
            levelCompleteCue = world.SoundSystem.GetCue(SetPieceKey);
        }

        protected override void Begin() {
            gameState.EventManager.TriggerLevelCompleted();
            gameState.MusicManager.FadeDownAll();
            phase = Phase.Begin;
        }

        protected override void End() {
            QueenCrawler queen = gameState.Queen;
            if (queen != null) {
                queen.Light.MaxRange = originalLightRange;
            }
            world.BloomSettings.BloomIntensity = originalBloom;
            world.Bloom = false;
            try {
                // A failure to save progress is caught and written to the console, so the rest of
                // End still runs.
                world.LevelManager.UpdatePlayerProgess(gameState.LevelFilePath, gameState.NextLevelFilePath);
            } catch {
                world.Console.Add("Failed to save player progress", Color.Red);
            }
        }

        protected override void Update() {
            // Phases move on only on updates where the level-completed event, which Begin
            // triggered, is not reported as triggered.
            if (gameState.EventManager.IsEventTriggered(GameEvent.EventTrigger.LevelCompleted)) {
                return;
            }

            PlayerCrawler player = gameState.Player;
            QueenCrawler queen = gameState.Queen;
            DungeonCamera camera = world.Camera;

            if (phase == Phase.Begin) {
                ControlsManager.PlayerControlsActive = false;
                gameState.KillAllEnemies();
                world.SetChaseTarget(gameState.Queen);
                phase = Phase.CamToQueen;
            } else if (phase == Phase.CamToQueen) {
                float distanceToQueen = STMaths.DistanceSquared(camera.X, camera.Z, queen.X, queen.Z);
                // The distance is squared, so comparing with 10*10 means the camera is within 10
                // units of the queen on the X-Z plane.
                if (distanceToQueen < 10*10) {
                    phase = Phase.Bloom;
                    world.BloomSettings = BloomSettings.PresetSettings[0];
                    originalLightRange = queen.Light.MaxRange;
                    // Read after preset 0 is applied, so End restores the preset's intensity
                    // rather than the value that was active before the cutscene.
                    originalBloom = world.BloomSettings.BloomIntensity;
                    phaseBloomTime = 0;
                    world.Bloom = true;
                    world.SoundSystem.PlayCue(ref levelCompleteCue);
                }
            } else if (phase >= Phase.Bloom) {
                phaseBloomTime += timeStep;
                // Intensity ramps linearly from 0 to 30 across the 10-second phase length, for
                // example 15 at 5 seconds. It keeps rising through Ending because that phase also
                // passes the check above.
                world.BloomSettings.BloomIntensity = 30f * (phaseBloomTime / phaseBloomLength);
                // Each step adds half the current range times the step, so the light grows by
                // compounding. For example, 300 with a step of 0.1 becomes 315.
                queen.Light.MaxRange = queen.Light.MaxRange + (queen.Light.MaxRange / 2) * timeStep;

                // Fires once, at 9 seconds. Ending still runs the ramp above while the summary is
                // shown.
                if (phase == Phase.Bloom && phaseBloomTime >= phaseBloomLength-1) {
                    world.SoundSystem.FadeVolumeDown(1f);
                    phase = Phase.Ending;
                    gameState.ShowLevelSummary(true);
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
