/*
 * Checks engine rules that play depends on, mostly inside host.Do on the running game. State
 * changes are checked as a fixed series of phases. Text pages are checked for wrapping and line
 * reveal, and string splitting for word breaks. The remaining tests cover shared primitive
 * buffers, grouped asset reference counts, camera aim and picking, reachability of energy cells in
 * generated levels, and playing every sound cue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TorlaVex.Misc.GameTextBox;
using Xunit;

namespace Crawlers.Tests
{
    /// <summary>The rules that play rests on, read in the running game.</summary>
    [Collection("Game")]
    public class RuleTests
    {
        /// <summary>
        /// The constructor takes the shared "Game" host, like the play tests.
        /// </summary>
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
                // A pair is recorded only when it differs from the last one, so each phase and
                // state combination appears once however many frames it lasts.
                var now = (manager.Phase, host.State);
                if (seen.Count == 0 || !seen[seen.Count - 1].Equals(now))
                    seen.Add(now);
                return !manager.Active;
            });
            // The state stays MainMenu through loading and switches to Game only at
            // Transition2Out, then the manager goes InActive.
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
                // The sentence is too wide for 300, so it must wrap onto several lines, and each
                // line must fit within 300.
                PageBuilder builder = new PageBuilder { Font = host.World.Fonts["TextBox"] };
                builder.AddText("Hold A and a direction to dig through the earth around the queen. ");
                Page page = builder.BuildPage(300);
                Assert.True(page.Lines.Count > 1);
                Assert.All(page.Lines, line => Assert.True(line.Width <= 300));
                Assert.False(page.AllLinesShown());
                float width = page.Lines[0].Width;
                // Recalculating the size must leave a line's width unchanged.
                page.CalculateSize();
                Assert.Equal(width, page.Lines[0].Width);
                page.Update(0.3f);
                // Once all lines are shown, the first segment's shown text equals its full text.
                page.ShowAllLines();
                Assert.True(page.AllLinesShown());
                var segments = GameHost.Field<System.Collections.Generic.List<Page.Line.LineSegment>>(page.Lines[0], "segments");
                var text = (Page.Line.TextLineSegment)segments[0];
                Assert.Equal(text.Text.ToString(), GameHost.Field<System.Text.StringBuilder>(text, "shownText").ToString());

                // A 500-wide texture cannot fit in 300, yet it still takes just one line instead
                // of being dropped. The single line also shows that BuildPage kept none of the
                // earlier text.
                builder.AddTexture(host.World.Textures["WhiteSquare"], Rectangle.Empty, new Vector2(500, 20), Color.White);
                Assert.Single(builder.BuildPage(300).Lines);

                // A page whose only line is empty counts as fully shown after an update.
                Page empty = new Page();
                empty.AddLine(new Page.Line());
                empty.Update(1);
                Assert.True(empty.AllLinesShown());
            });
        }

        [Fact]
        public void TextSplitsIntoLinesOfWordsAndSpaces()
        {
            host.Do(() =>
            {
                var font = host.World.Fonts["TextBox"];
                Assert.Equal(new[] { "one two three" }, TorlaVex.STStringUtil.SplitIntoLines("one two three", font, 1000));
                float twoWords = font.MeasureString("one two").X;
                // With the width of "one two" as the limit, "three" moves to a second line.
                Assert.Equal(new[] { "one two", "three" }, TorlaVex.STStringUtil.SplitIntoLines("one two three", font, twoWords));
                // A word wider than the 10 limit stays whole on its own line.
                Assert.Equal(new[] { "extraordinarily", "long" }, TorlaVex.STStringUtil.SplitIntoLines("extraordinarily long", font, 10));

                var fitting = new System.Text.StringBuilder();
                // Fits the longest run of words within the width of "one two ", keeping the
                // trailing space, and returns that run's measured width.
                TorlaVex.STStringUtil.GetClosestStringOfWidth(new System.Text.StringBuilder("one two three "), ref fitting, font, font.MeasureString("one two ").X, out float width);
                Assert.Equal("one two ", fitting.ToString());
                Assert.Equal(font.MeasureString("one two ").X, width);
            });
        }

        [Fact]
        public void PrimitiveCopiesLeaveTheSharedBuffersToTheirSource()
        {
            host.Do(() =>
            {
                // Disposing a new cube command must leave the world's cube vertex buffer
                // undisposed.
                host.World.GetNewCubeRenderCommand().Dispose();
                Assert.False(GameHost.Field<TorlaVex.Graphics.Primitive>(host.World, "cube").VertexBuffer.IsDisposed);
            });
        }

        [Fact]
        public void AnAssetInTwoGroupsOutlivesTheFirstGroupUnloadedTwice()
        {
            host.Do(() =>
            {
                var content = new TorlaVex.STContentManager(host.World.Services, "Content");
                // The texture is loaded in groups 1 and 2. Unloading group 1 twice drops the count
                // from 2 to 1 only once, so the texture survives. Unload then frees it.
                var texture = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/TextBoxBackground", 1);
                content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/TextBoxBackground", 2);
                content.UnloadGroup(1);
                content.UnloadGroup(1);
                Assert.False(texture.IsDisposed);
                Assert.Equal(1u, content.GetAssetRefCount("Textures/TextBoxBackground"));
                content.Unload();
            });
        }

        [Fact]
        public void TheCameraAimsAndPicksInWorldSpace()
        {
            host.Do(() =>
            {
                var camera = new TorlaVex.Camera(host.World, new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
                Vector3 target = new Vector3(10, 0, 0);
                // Places the camera 5 units from the target, facing it, to a tolerance of 3
                // decimal places.
                camera.SetCameraTargetDistance(target, 5);
                Assert.Equal(5, Vector3.Distance(camera.CameraPosition, target), 3);
                Assert.True(Vector3.Distance(Vector3.Normalize(target - camera.CameraPosition), camera.CameraDirection) < 1e-3f);

                camera.SetCameraDirection(new Vector3(0, -1, -1));
                camera.AdjustCameraPitch(0.2f);
                // After a pitch adjustment the direction stays a unit vector.
                Assert.Equal(1, camera.CameraDirection.Length(), 3);

                camera.AdjustCameraYaw(0.5f);
                camera.AdjustCameraRoll(0.5f);
                camera.Update(new GameTime());
                var viewport = host.World.GraphicsDevice.Viewport;
                // The ray through the viewport centre must point along the camera direction,
                // within 0.01.
                Vector3 ray = camera.GetScreenRay(viewport.Width / 2, viewport.Height / 2);
                Assert.True(Vector3.Distance(ray, camera.CameraDirection) < 1e-2f, ray + " " + camera.CameraDirection);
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
            // The stats from a fresh generation must show at least one energy cell, with every one
            // reachable.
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
                    // Each cue is played at a world position and must report that it is playing.
                    // The cue name is the assert message, so a failure names the cue.
                    host.World.SoundSystem.PlayCue(ref cue, new Vector3(40, 0, 40));
                    Assert.True(cue.IsPlaying, name);
                }
                Cue growl = host.World.SoundSystem.GetCue("Growl");
                // Each of the two variables must read back the value just set.
                growl.SetVariable("Pitch", 20);
                Assert.Equal(20, growl.GetVariable("Pitch"));
                Cue drone = host.World.SoundSystem.GetCue("SeekingLight_Drone");
                drone.SetVariable("CueVolume", 50);
                Assert.Equal(50, drone.GetVariable("CueVolume"));
            });
        }
    }
}
