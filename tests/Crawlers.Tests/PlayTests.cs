/*
 * Drives the running game through a host shared by the "Game" collection: it presses keys, chooses
 * menu labels and waits on conditions to check play from the main menu to the level end screen.
 * Most tests start from the main menu in trial or full mode, write a small level with
 * SaveUserLevel and load it with Play. They then force a case by setting game fields inside
 * host.Do. Private fields are read by name through GameHost.Field, and the static quick play
 * counter through reflection, so that counter carries over from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using CrawlersData;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Crawlers.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        /// <summary>
        /// xUnit gives each class marked with the "Game" collection the same GameHost fixture and
        /// does not run those tests in parallel, so whatever state one test leaves behind is where
        /// the next one starts.
        /// </summary>
        public PlayTests(GameHost host) { this.host = host; }

        readonly GameHost host;

        [Fact]
        public void StartShowsTheMenuWorldLitByTheWanderingLight()
        {
            host.MainMenu(paid: false);
            // The menu world is laid out for a 1280 by 720 screen rectangle.
            Assert.Equal(1280, host.World.ScreenRect.Width);
            Assert.Equal(720, host.World.ScreenRect.Height);
            MainMenuGameStateObject menu = host.StateObject<MainMenuGameStateObject>(GameWorld.GameState.MainMenu);
            Assert.NotNull(menu.WorldGrid);
            // A non-empty list of visible point lights shows that some light reaches the menu
            // world.
            Assert.NotEmpty(GameHost.Field<System.Collections.IList>(host.World.LightSystem, "visiblePointLights"));
        }

        [Fact]
        public void StartClaimsThePlayerAndAStorageDevice()
        {
            host.MainMenu(paid: false);
            Assert.Equal(1, host.World.PlayerIndex);
            Assert.True(host.World.StorageManager.StorageDeviceReady);
            Assert.True(Directory.Exists(Path.Combine(host.StorageFolder, "UserLevels")));
            // Reading CurrentMenu inside host.Do keeps the read on the game's side of the host.
            Assert.Equal("MainMenu", host.Do(() => host.MainMenu().CurrentMenu));
        }

        [Fact]
        public void TrialMainMenuMovesShowsCreditsAndLocksTheFullGame()
        {
            host.MainMenu(paid: false);
            // The label is built from the live counter, so with no plays used it reads "Quick Play
            // (2 plays remaining)" and with one used it reads "(1 plays remaining)".
            string quickPlay = string.Format("Quick Play ({0} plays remaining)", 2 - QuickPlays());
            var labels = host.Labels(host.MainMenu);
            Assert.Equal("Purchase Game", labels[0].Text.ToString());
            Assert.Equal(quickPlay, labels[1].Text.ToString());
            // In trial mode the Play Level and Level Editor entries are still listed but disabled.
            Assert.False(labels.Single(l => l.Text.ToString().StartsWith("Play Level")).Enabled);
            Assert.False(labels.Single(l => l.Text.ToString().StartsWith("Level Editor")).Enabled);

            // Selection starts on the quick play entry, one S press moves it down to Tutorial and
            // one W press moves it back.
            Assert.Equal(quickPlay, host.Selected(host.MainMenu));
            host.Press(Keys.S);
            Assert.Equal("Tutorial", host.Selected(host.MainMenu));
            host.Press(Keys.W);
            Assert.Equal(quickPlay, host.Selected(host.MainMenu));

            host.Choose(host.MainMenu, "Credits");
            Assert.Equal("Credits", host.Do(() => host.MainMenu().CurrentMenu));
            // Back leaves the credits page and returns to the top menu.
            host.Press(Keys.Back);
            Assert.Equal("MainMenu", host.Do(() => host.MainMenu().CurrentMenu));

            // Console output is captured because the trial purchase path reports the missing
            // sign-in only as text written there.
            var output = new StringWriter();
            Console.SetOut(output);
            host.Choose(host.MainMenu, "Purchase Game");
            // A few frames pass so the purchase request can run and write its message before the
            // check.
            host.Frames(3);
            Assert.Contains("Please sign in with a Live Enabled account to purchase.", output.ToString());
        }

        [Fact]
        public void TrialQuickPlayGeneratesALevelCountsThePlaysAndEndsOnThePurchasePage()
        {
            host.MainMenu(paid: false);
            // The counter is read before playing so the test can check that it rose by exactly
            // one.
            int before = QuickPlays();
            host.Choose(host.MainMenu, string.Format("Quick Play ({0} plays remaining)", 2 - before));
            host.WaitForState(GameWorld.GameState.Game);

            GameGameStateObject game = host.StateObject<GameGameStateObject>(GameWorld.GameState.Game);
            int power = host.Do(() => game.WorldGrid.GetCellsOfType(WorldCell.CellState.Power));
            Assert.True(power > 0);
            // The generated level's target equals the number of energy cells in the grid.
            Assert.Equal(power, game.TargetPower);
            Assert.Equal(before + 1, QuickPlays());

            var output = new StringWriter();
            Console.SetOut(output);
            // Setting the queen's consumed power to the target and then calling QueenConsumedPower
            // ends the level without playing it.
            host.Do(() => { game.Queen.PowerConsumed = game.TargetPower; game.QueenConsumedPower(); });
            LevelEndScreenShown(game);
            // Two Space presses go past the end screen to the purchase page named in the test,
            // where the sign-in message is written.
            host.Press(Keys.Space);
            host.Press(Keys.Space);
            Assert.Contains("Please sign in with a Live Enabled account to purchase.", output.ToString());
            host.Press(Keys.Back);
            host.WaitForState(GameWorld.GameState.MainMenu);

            // Forcing the counter to 2 makes the label read "Quick Play (0 plays remaining)" so
            // the disabled entry can be checked. The counter is then set back to before + 1, the
            // value this test's own play produced.
            QuickPlays(2);
            host.MainMenu(paid: false);
            Assert.False(host.Labels(host.MainMenu).Single(l => l.Text.ToString() == "Quick Play (0 plays remaining)").Enabled);
            QuickPlays(before + 1);
        }

        /// <summary>
        /// Reads the private static play counter inside host.Do.
        /// </summary>
        int QuickPlays() { return host.Do(() => GameHost.Static<int>(typeof(Crawlers.UI.MainMenu), "quickPlays")); }

        /// <summary>
        /// Writes the private static play counter by reflection. The counter lives on the type, so
        /// its value stays for later tests.
        /// </summary>
        void QuickPlays(int plays) { typeof(Crawlers.UI.MainMenu).GetField("quickPlays", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, plays); }

        [Fact]
        public void EnergyCarriedToTheLairCompletesTheLevelWithBloom()
        {
            host.MainMenu(paid: true);
            // The level has its lair at (10,10) and one energy cell at (10,12), two rows below.
            SaveUserLevel("One", "");
            GameGameStateObject game = Play("One");

            // One S press moves the player toward the energy cell. Space is held only until one
            // unit is collected, so the press does not run on into more frames.
            host.Press(Keys.S);
            host.Until(() => game.Player.State == DungeonCrawler.CrawlerState.Idle);
            host.Hold(Keys.Space);
            host.Until(() => game.Player.PowerCollected == 1);
            host.Release(Keys.Space);
            // W takes the player back up. The wait needs both Idle and the lair so Q is not held
            // while the player is still moving.
            host.Press(Keys.W);
            host.Until(() => game.Player.State == DungeonCrawler.CrawlerState.Idle && game.IsPlayerInLair());
            host.Hold(Keys.Q);
            host.Until(() => game.Queen.PowerConsumed == 1);
            host.Release(Keys.Q);

            // Bloom turning on is the sign of a completed level, and the end screen follows.
            host.Until(() => host.World.Bloom);
            LevelEndScreenShown(game);
            host.Press(Keys.Space);
            host.WaitForState(GameWorld.GameState.MainMenu);
        }

        [Fact]
        public void ASeekerKillsThePlayerTheQueenRevivesForARisingCostThenFails()
        {
            host.MainMenu(paid: true);
            SaveUserLevel("Seeker", "", level =>
            {
                // Clears a 9 by 3 pocket from (6,12) to (14,14). The cleared area includes the
                // level's default energy cell at (10,12). The single seeker spawn at (14,14) is
                // inside it, so the seeker can reach the player.
                for (int x = 6; x <= 14; x++)
                    for (int y = 12; y <= 14; y++)
                        level.Grid[x, y].State = GridData.CellData.CellState.Empty;
                level.SeekerSpawnPoints.Add(new CellIndexData(14, 14));
                level.MaxSeekers = 1;
            });
            GameGameStateObject game = Play("Seeker");
            // With 2 power and a revive cost of 1, the queen can pay for one revival. Three S
            // presses take the player down into the pocket.
            host.Do(() => game.Queen.PowerConsumed = 2);
            host.Press(Keys.S, 3);

            // The first wait allows up to 120 for the seeker to make its kill. The second waits
            // for the revival.
            host.Until(() => game.Player.State == DungeonCrawler.CrawlerState.Dead, 120);
            host.Until(() => game.Player.State != DungeonCrawler.CrawlerState.Dead);
            // The revival spends 1 of the 2 power, leaving 1, and raises the cost from 1 to 2.
            Assert.Equal(1, game.Queen.PowerConsumed);
            Assert.Equal(2, host.Do(() => GameHost.Field<int>(game, "playerReviveCost")));

            // On the second death the queen holds 1 power against a cost of 2, so there is no
            // revival and the level ends uncompleted.
            host.Do(() => game.KillPlayer());
            LevelEndScreenShown(game);
            Assert.False(GameHost.Field<Crawlers.UI.LevelEndScreen>(game, "levelEndScreen").Completed);
        }

        [Fact]
        public void WaterFloodsEachSecondAndTakingTheEnergyFailsTheLevel()
        {
            host.MainMenu(paid: true);
            SaveUserLevel("Flood", "", level =>
            {
                // Turning (10,12) back to Earth removes the default energy, which leaves (8,3) as
                // the only energy cell. Water at (3,3) then has an empty run from (4,3) to (7,3)
                // to cross before it reaches that cell.
                level.Grid[10, 12].State = GridData.CellData.CellState.Earth;
                level.Grid[3, 3].State = GridData.CellData.CellState.Water;
                for (int x = 4; x <= 7; x++)
                    level.Grid[x, 3].State = GridData.CellData.CellState.Empty;
                level.Grid[8, 3].State = GridData.CellData.CellState.Power;
            });
            GameGameStateObject game = Play("Flood");

            // Within 5 the water has reached (4,3) but not (6,3), so it spreads a cell at a time
            // and does not fill the run at once.
            host.Until(() => game.WorldGrid[4, 3].State == WorldCell.CellState.Water, 5);
            Assert.Equal(WorldCell.CellState.Empty, host.Do(() => game.WorldGrid[6, 3].State));
            // The water has five cells to go from (3,3) to (8,3). Flooding the energy cell leaves
            // nothing to collect, and the level ends failed.
            host.Until(() => game.WorldGrid[8, 3].State == WorldCell.CellState.Water, 15);
            LevelEndScreenShown(game);
            Assert.False(GameHost.Field<Crawlers.UI.LevelEndScreen>(game, "levelEndScreen").Completed);
        }

        [Fact]
        public void WaterDrownsThePlayer()
        {
            host.MainMenu(paid: true);
            SaveUserLevel("Drown", "");
            GameGameStateObject game = Play("Drown");
            // The queen is given 1 power, matching the revive cost of 1.
            host.Do(() => game.Queen.PowerConsumed = 1);
            host.Do(() => game.WorldGrid.SetCellState(game.Player.XIndex, game.Player.YIndex, WorldCell.CellState.Water));
            host.Until(() => game.Player.State == DungeonCrawler.CrawlerState.Dead, 5);

            // Drained from an index past the grid's edge, the water stays gone through the next floods.
            host.Do(() => game.WorldGrid.RemoveWater(game.Player.XIndex - game.WorldGrid.Width, game.Player.YIndex));
            // The 2500 ms pause lets more flood steps run before the grid is checked for water.
            System.Threading.Thread.Sleep(2500);
            Assert.Equal(0, host.Do(() => game.WorldGrid.GetCellsOfType(WorldCell.CellState.Water)));
        }

        [Fact]
        public void InGameMenuResumesRestartsAndExits()
        {
            host.MainMenu(paid: true);
            // The "Intro" set piece is added to the level so the restart path runs with a set
            // piece present.
            SaveUserLevel("Restart", "", level => level.SetPieces.Add(new SetPieceData { Key = "Intro" }));
            GameGameStateObject game = Play("Restart");

            // Enter opens the in-game menu, which the private menuActive flag reflects. Resume
            // clears that flag again within two frames.
            host.Press(Keys.Enter);
            Assert.True(host.Do(() => GameHost.Field<bool>(game, "menuActive")));
            host.Choose(host.InGameMenu, "Resume");
            host.Frames(2);
            Assert.False(host.Do(() => GameHost.Field<bool>(game, "menuActive")));

            host.Press(Keys.Enter);
            host.Choose(host.InGameMenu, "Restart");
            host.Choose(host.InGameMenu, "Yes");
            // Waiting for the change to begin first keeps the next wait from being met by the Game
            // state that is already showing.
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.Game);
            // The same state object is reused after the restart, and it reloads the same level.
            Assert.Equal("Restart", game.LevelName);
            host.Frames(3);
            // After the restart, SetNewLiar at (10,10), the level's lair cell, returns true.
            Assert.True(host.Do(() => game.Queen.SetNewLiar(10, 10)));

            host.Press(Keys.Enter);
            host.Choose(host.InGameMenu, "Exit");
            host.Choose(host.InGameMenu, "Yes");
            host.WaitForState(GameWorld.GameState.MainMenu);
        }

        [Fact]
        public void TutorialPlaysItsStoryLevelWithItsTextBox()
        {
            host.MainMenu(paid: false);
            host.Choose(host.MainMenu, "Tutorial");
            host.WaitForState(GameWorld.GameState.Game);
            GameGameStateObject game = host.StateObject<GameGameStateObject>(GameWorld.GameState.Game);
            Assert.Equal("A Light Start", game.LevelName);
            // An activeTextBox value of -1 means no text box is up, and any value of 0 or more
            // means one is.
            host.Until(() => GameHost.Field<int>(host.World, "activeTextBox") >= 0);
            // Each pass presses Space twice. The loop stops after 10 passes even if boxes remain,
            // so a stuck box fails the assert instead of hanging the test.
            for (int page = 0; page < 10 && host.Do(() => GameHost.Field<int>(host.World, "activeTextBox") >= 0); page++)
                host.Press(Keys.Space, 2);
            Assert.Equal(-1, host.Do(() => GameHost.Field<int>(host.World, "activeTextBox")));

            // Setting box 0 active and then removing it in the same call must leave no box active.
            host.Do(() => { host.World.SetActiveTextBox(0); host.World.RemoveTextBox(0); });
            host.Frames(3);
            Assert.Equal(-1, host.Do(() => GameHost.Field<int>(host.World, "activeTextBox")));
        }

        [Fact]
        public void PlayLevelListsTheOwnAndStockLevels()
        {
            host.MainMenu(paid: true);
            SaveUserLevel("Mine", "");
            host.Choose(host.MainMenu, "Play Level");
            var names = host.Labels(host.MainMenu).Select(l => l.Text.ToString()).ToList();
            Assert.Contains("Mine", names);
            // The ten stock levels are listed alongside the user's own level.
            foreach (string stock in new[] { "A Sea of Hope", "Bottleneck", "Corridor", "Dark Temple", "De moat ion", "Four Corners", "River Crossing", "Rocky Pebbles", "Spiral", "Water Race" })
                Assert.Contains(stock, names);

            host.Choose(host.MainMenu, "Spiral");
            host.WaitForState(GameWorld.GameState.Game);
            GameGameStateObject game = host.StateObject<GameGameStateObject>(GameWorld.GameState.Game);
            Assert.Equal("Spiral", game.LevelName);
            // The stock level Spiral sets a target of 7 energy.
            Assert.Equal(7, game.TargetPower);
        }

        [Fact]
        public void LevelEditorCreatesPaintsPlacesSavesPlaysAndDeletes()
        {
            host.MainMenu(paid: true);
            host.Choose(host.MainMenu, "Level Editor");
            host.Choose(host.MainMenu, "Create New");
            // "Taken" is saved first so the duplicate name check has a file to clash with.
            SaveUserLevel("Taken", "");
            NameLevel("my cave");
            // The rejected name leaves the default "NewLevel" in place.
            Assert.Equal("Invalid characters in level name", NewMenuLabel("labelError").Text.ToString());
            Assert.Equal("Name: NewLevel", NewMenuLabel("labelName").Text.ToString());
            NameLevel("Taken");
            Assert.Equal("Level with name already exists", NewMenuLabel("labelError").Text.ToString());
            // Confirm stays disabled while the name is in error.
            Assert.False(NewMenuLabel("labelConfirm").Enabled);
            string name = "Cave2";
            NameLevel(name);
            Assert.Equal("Name: Cave2", NewMenuLabel("labelName").Text.ToString());
            host.Choose(host.MainMenu, "Confirm");
            host.WaitForState(GameWorld.GameState.LevelEditor);

            LevelEditorGameStateObject editor = host.StateObject<LevelEditorGameStateObject>(GameWorld.GameState.LevelEditor);
            Assert.Equal(name, editor.LevelName);
            // The cursor is the cell under the editor camera's position.
            Func<WorldCell> cursor = () => editor.WorldGrid.GetCell(GameHost.Field<DungeonCamera>(editor, "camera").CameraPosition);
            host.Press(Keys.Space);
            Assert.Equal(WorldCell.CellState.Empty, host.Do(() => cursor().State));
            // The cell's grid colour must match the pixel the minimap drew at that cell's top-left
            // corner, so the minimap is redrawn after a paint.
            Assert.Equal(host.Do(() => CellColour(editor.WorldGrid, cursor())), host.Do(() => MinimapPixel(GameHost.Field<MapView>(editor, "mapView"), cursor())));
            host.Press(Keys.Back);
            Assert.Equal(WorldCell.CellState.Earth, host.Do(() => cursor().State));
            // The E press is checked only as a drop in the Earth cell count.
            int earth = host.Do(() => editor.WorldGrid.GetCellsOfType(WorldCell.CellState.Earth));
            host.Press(Keys.E);
            Assert.True(host.Do(() => editor.WorldGrid.GetCellsOfType(WorldCell.CellState.Earth)) < earth);

            // Twenty L presses, then C and Space, place the lair. Its cell is kept for the check
            // after saving.
            host.Press(Keys.L, 20);
            host.Press(Keys.C);
            host.Press(Keys.Space);
            WorldCell lair = host.Do(cursor);
            host.Press(Keys.I, 20);
            host.Press(Keys.C);
            host.Press(Keys.Space);
            host.Until(() => GameHost.Field<System.Collections.IList>(editor, "seekers").Count == 1);
            host.Press(Keys.Back);
            host.Until(() => GameHost.Field<System.Collections.IList>(editor, "seekers").Count == 0);
            host.Press(Keys.Space);
            host.Until(() => GameHost.Field<System.Collections.IList>(editor, "seekers").Count == 1);
            Assert.NotNull(GameHost.Field<object>(editor, "mapView"));

            // Random generation asks for a Yes before it rebuilds the grid.
            Tool("Generate Random");
            host.Choose(host.EditorMenu, "Yes");
            host.Until(() => editor.WorldGrid.GetCellsOfType(WorldCell.CellState.Rock) > 0);
            Tool("Remove Seeker Spawn Points");
            host.Until(() => GameHost.Field<System.Collections.IList>(editor, "seekers").Count == 0);
            Tool("Add Random Seeker Spawn Points");
            host.Until(() => GameHost.Field<System.Collections.IList>(editor, "seekers").Count > 0);
            int energy = host.Do(() => editor.WorldGrid.GetCellsOfType(WorldCell.CellState.Power));
            Tool("Add Random Energy");
            host.Until(() => editor.WorldGrid.GetCellsOfType(WorldCell.CellState.Power) > energy);
            // The lair is put back on the recorded cell after generation, so the saved lair can be
            // checked against it.
            host.Do(() => WorldGenerator.SetLair(host.World, editor, lair.XIndex, lair.YIndex));

            host.Press(Keys.Enter);
            host.Choose(host.EditorMenu, "Back");
            host.Choose(host.EditorMenu, "Save and Play");
            host.Choose(host.EditorMenu, "Yes");
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.Game);
            // A level started from the editor is flagged, and Exit then returns to the editor
            // instead of the main menu.
            Assert.True(host.StateObject<GameGameStateObject>(GameWorld.GameState.Game).LevelEditorLevel);
            host.Press(Keys.Enter);
            host.Choose(host.InGameMenu, "Exit");
            host.Choose(host.InGameMenu, "Yes");
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.LevelEditor);
            Assert.Equal(name, editor.LevelName);

            host.Press(Keys.Enter);
            host.Choose(host.EditorMenu, "Save and Exit");
            host.Choose(host.EditorMenu, "Yes");
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.MainMenu);
            // The saved file is read back directly, so the lair and seeker spawns are checked as
            // written to disk.
            string file = Path.Combine(host.StorageFolder, "UserLevels", name + ".lvl");
            LevelData saved;
            using (Stream stream = File.OpenRead(file))
                saved = LevelData.Load(stream);
            Assert.Equal((lair.XIndex, lair.YIndex), (saved.Lair.X, saved.Lair.Y));
            Assert.NotEmpty(saved.SeekerSpawnPoints);

            host.ClaimPlayer();
            host.Choose(host.MainMenu, "Level Editor");
            host.Choose(host.MainMenu, "Delete");
            host.Choose(host.MainMenu, name);
            host.Choose(host.MainMenu, "Yes");
            // Deletion is awaited until the file is gone.
            host.Until(() => !File.Exists(file));
        }

        /// <summary>Set Name, then types the name as a player does and Enter.</summary>
        void NameLevel(string name)
        {
            // NameLevel gets up to three attempts, each clearing the line with Back first.
            host.Choose(host.MainMenu, "Set Name");
            host.Until(() => host.World.TextInput.Active);
            // A frame slower than the key repeat time types a held key twice: type it again then.
            for (int tries = 0; tries < 3 && host.Do(() => host.World.TextInput.Line) != name; tries++)
            {
                while (host.Do(() => host.World.TextInput.Line.Length) > 0)
                    host.Press(Keys.Back);
                foreach (char c in name)
                {
                    if (char.IsUpper(c))
                        host.Hold(Keys.LeftShift);
                    // XNA's Keys values for letters and digits are their upper-case character
                    // codes: 'a' becomes 'A', which is 65 or Keys.A, and '2' is 50 or Keys.D2.
                    // Shift is held only for upper-case letters.
                    host.Press((Keys)char.ToUpperInvariant(c));
                    host.Release(Keys.LeftShift);
                }
            }
            host.Press(Keys.Enter);
            // Enter commits the name, and the wait lasts until the new-level page is back.
            host.Until(() => host.MainMenu().CurrentMenu == "LevelEditorNew");
        }

        /// <summary>
        /// Reaches the menu object held in the main menu state's private mainMenu field. From there
        /// it reads a label field by name, so "labelError" reads levelEditorNewMenu_labelError.
        /// </summary>
        TalteNia.LabelControl NewMenuLabel(string label)
        {
            return host.Do(() => GameHost.Field<TalteNia.LabelControl>(GameHost.Field<object>(host.StateObject<MainMenuGameStateObject>(GameWorld.GameState.MainMenu), "mainMenu"), "levelEditorNewMenu_" + label));
        }

        static Microsoft.Xna.Framework.Color CellColour(WorldGrid grid, WorldCell cell)
        {
            // Calls the grid's private GetCellColour by reflection to get the colour the grid uses
            // for that cell.
            return (Microsoft.Xna.Framework.Color)typeof(WorldGrid).GetMethod("GetCellColour", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { cell });
        }

        /// <summary>
        /// Reads one pixel from the minimap render target at (XIndex * CellWidth, YIndex *
        /// CellHeight). With 4-pixel cells, cell (3,2) is read at (12,8).
        /// </summary>
        static Microsoft.Xna.Framework.Color MinimapPixel(MapView map, WorldCell cell)
        {
            var pixel = new Microsoft.Xna.Framework.Color[1];
            map.MapRenderTarget.GetData(0, new Microsoft.Xna.Framework.Rectangle(cell.XIndex * map.CellWidth, cell.YIndex * map.CellHeight, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        void Tool(string tool)
        {
            // If the tool is not on the page that opens, the Tools submenu is entered before
            // choosing it.
            host.Press(Keys.Enter);
            if (!host.Labels(host.EditorMenu).Any(l => l.Text.ToString() == tool))
                host.Choose(host.EditorMenu, "Tools");
            host.Choose(host.EditorMenu, tool);
        }

        [Fact]
        public void ACompletedLevelGoesOnToTheLevelItNames()
        {
            host.MainMenu(paid: true);
            // "First" names "Second" as its next level. Both levels have one energy cell, so 1
            // consumed power completes "First".
            SaveUserLevel("First", "Second");
            SaveUserLevel("Second", "");
            GameGameStateObject game = Play("First");

            host.Do(() => { game.Queen.PowerConsumed = 1; game.QueenConsumedPower(); });
            LevelEndScreenShown(game);
            host.Press(Keys.Space);
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.Game);
            // The same game state object now holds the next level.
            Assert.Equal("Second", game.LevelName);
        }

        GameGameStateObject Play(string level)
        {
            // Loads the user level from the storage folder. The wait for a state change comes
            // before the wait for Game, so a Game state already showing does not end the wait
            // early.
            host.Do(() => host.World.ShowGame(host.World.LevelManager.GetUserLevelLocation(level), false));
            host.Until(() => host.World.IsChangingState());
            host.WaitForState(GameWorld.GameState.Game);
            // The player's controls come on when the level's start set piece ends.
            host.Until(() => !host.World.IsSetPieceActive("LevelStart"));
            return host.StateObject<GameGameStateObject>(GameWorld.GameState.Game);
        }

        void LevelEndScreenShown(GameGameStateObject game)
        {
            host.Until(() => GameHost.Field<Crawlers.UI.LevelEndScreen>(game, "levelEndScreen").Shown);
        }

        /// <summary>A small level with one energy cell just below the lair.</summary>
        void SaveUserLevel(string name, string next, Action<LevelData> shape = null)
        {
            // Builds a 20 by 20 grid of Earth with the lair at (10,10), a revive cost of 1 and the
            // next level's path. The shape callback runs last, so it can overwrite any of these.
            // File.Create replaces a level of the same name.
            LevelData level = new LevelData();
            level.Grid = new GridData();
            level.Grid.SetupNewGrid(20, 20, GridData.CellData.CellState.Earth);
            level.Lair = new CellIndexData(10, 10);
            level.PlayerReviveCost = 1;
            level.NextLevelInfo.FilePath = next;
            level.Grid[10, 12].State = GridData.CellData.CellState.Power;
            if (shape != null)
                shape(level);
            using (Stream stream = File.Create(Path.Combine(host.StorageFolder, "UserLevels", name + ".lvl")))
                LevelData.Save(stream, level);
        }
    }
}
