using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TorlaVex.Misc.GameTextBox;
using Xunit;

namespace Crawlers.Tests
{
    /// <summary>The rules that the jobs rest on, read in the running game.</summary>
    [Collection("Game")]
    public class RuleTests
    {
        public RuleTests(GameHost host) { this.host = host; }

        readonly GameHost host;

        [Fact]
        public void AStateChangeFadesOutLoadsAndFadesInWithTheStateFollowing()
        {
            host.MainMenu(paid: false);
            var manager = host.Do(() => GameHost.Field<TorlaVex.GameState.GameStateManager>(host.World, "gameStateManager"));
            host.Do(() => host.World.ShowGame());
            var seen = new System.Collections.Generic.List<(TorlaVex.GameState.GameStateManager.ChangePhase, GameWorld.GameState)>();
            host.Until(() =>
            {
                var now = (manager.Phase, host.State);
                if (seen.Count == 0 || !seen[seen.Count - 1].Equals(now))
                    seen.Add(now);
                return !manager.Active;
            });
            Assert.Equal(new[]
            {
                (TorlaVex.GameState.GameStateManager.ChangePhase.Transition1In, GameWorld.GameState.MainMenu),
                (TorlaVex.GameState.GameStateManager.ChangePhase.Transition1Out, GameWorld.GameState.MainMenu),
                (TorlaVex.GameState.GameStateManager.ChangePhase.Loading, GameWorld.GameState.MainMenu),
                (TorlaVex.GameState.GameStateManager.ChangePhase.Transition2In, GameWorld.GameState.MainMenu),
                (TorlaVex.GameState.GameStateManager.ChangePhase.Transition2Out, GameWorld.GameState.Game),
                (TorlaVex.GameState.GameStateManager.ChangePhase.InActive, GameWorld.GameState.Game),
            }, seen);
        }

        [Fact]
        public void TextBoxPagesWrapToTheirWidthAndRevealLineByLine()
        {
            host.Do(() =>
            {
                PageBuilder builder = new PageBuilder { Font = host.World.Fonts["TextBox"] };
                builder.AddText("Hold A and a direction to dig through the earth around the queen. ");
                Page page = builder.BuildPage(300);
                Assert.True(page.Lines.Count > 1);
                Assert.All(page.Lines, line => Assert.True(line.Width <= 300));
                Assert.False(page.AllLinesShown());
                page.ShowAllLines();
                Assert.True(page.AllLinesShown());
            });
        }

        [Fact]
        public void GeneratedLevelsPutEveryEnergyCellWithinReach()
        {
            host.MainMenu(paid: true);
            host.Do(() => host.World.ShowGame());
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.Game);
            GameGameStateObject game = host.StateObject<GameGameStateObject>(GameWorld.GameState.Game);
            WorldGenerator.DungeonStats stats = host.Do(() => WorldGenerator.GenerateDungeon(host.World, game));
            Assert.True(stats.PowerCells > 0);
            Assert.Equal(stats.PowerCells, stats.ReachablePowerCells);
        }

        [Fact]
        public void EveryCuePlaysIn3DAndTakesItsVariables()
        {
            host.Do(() =>
            {
                foreach (string name in new[] { "MenuSelect", "MenuMove", "Digging", "Collecting", "CollectionComplete", "Building",
                    "PlayerDeath", "QueenAmbient", "QueenDeath", "SeekerAmbient", "SeekerDeath", "Growl", "LevelComplete",
                    "LevelFailed", "SeekingLight_BassLine", "SeekingLight_Strings", "SeekingLight_Drone" })
                {
                    Cue cue = host.World.SoundSystem.GetCue(name);
                    host.World.SoundSystem.PlayCue(ref cue, new Vector3(40, 0, 40));
                    Assert.True(cue.IsPlaying, name);
                }
                Cue growl = host.World.SoundSystem.GetCue("Growl");
                growl.SetVariable("Pitch", 20);
                Assert.Equal(20, growl.GetVariable("Pitch"));
                Cue drone = host.World.SoundSystem.GetCue("SeekingLight_Drone");
                drone.SetVariable("CueVolume", 50);
                Assert.Equal(50, drone.GetVariable("CueVolume"));
            });
        }
    }
}
