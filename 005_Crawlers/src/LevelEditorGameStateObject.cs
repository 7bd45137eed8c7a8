/*
 * Runs an in-game level editor as a game state. LoadState either loads a level file into levelData
 * or builds a default 50 by 50 grid. Each frame, UpdateState reads controller input and edits the
 * grid, the lair marker and the seeker spawn markers at the camera position, which acts as the
 * cursor. Seeker markers are not added or removed directly: requests queue in seekersToAdd and
 * seekersToRemove, and AddRemoveEntities applies them at the end of each update. energyCellCount
 * follows the number of Power cells so energy can be capped, and console commands edit the events
 * and actions in levelData, which GetLevelData refills from the grid for saving. LoadState must
 * run before the other members, because it creates the grid, camera, pages and lists they use, and
 * UnloadState releases them again.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TorlaVex;
using TorlaVex.Misc;
using GameTextBox = TorlaVex.Misc.GameTextBox;

using TalteNia;
using CrawlersData;


namespace Crawlers
{
    /// <summary>
    /// Acts both as the editor state and as the grid's controller: WorldGrid, MapView's grid and
    /// WorldGenerator calls are given `this`, which lets them reach the IGridController members
    /// further down.
    /// </summary>
    class LevelEditorGameStateObject : GridGameStateObject, IGridController
    {
        /// <summary>
        /// Queues the lair marker, each marker already in seekers and the grid for drawing. Markers
        /// still waiting in seekersToAdd are not drawn. DrawState calls this between
        /// ClearRenderCommands and DrawAllRenderCommands.
        /// </summary>
        public void DrawDungeonEntities(GameTime gameTime)
        {            
            queen.Draw(gameTime);

            foreach (DungeonEntity seeker in seekers)
            {
                seeker.Draw(gameTime);
            }

            WorldGrid.Draw();
        }

        /// <summary>
        /// Declaration order is used arithmetically. UpdateState steps the mode with += 1 and -= 1,
        /// then maps Regions back to Cells and anything below zero to SeekerSpawn. The cycle only
        /// skips Regions while Cells is first, SeekerSpawn third and Regions last.
        /// </summary>
        private enum LevelEditorMode
        {
            Cells,
            Lair,
            SeekerSpawn,
            Regions,
        }

        /// <summary>
        /// Set from the loaded file's name in LoadState, written into levelText once, and cleared
        /// to null in UnloadState.
        /// </summary>
        public string LevelName { get; set; }

        public string LevelFilePath { get; set; }
        
        /// <summary>
        /// Overwritten with the number of placed seeker markers each time GetLevelData runs.
        /// </summary>
        public int MaxSeekerNumber { get; set; }

        /// <summary>
        /// Running count of Power cells on the grid, compared against MAX_ENERGY. LoadState sets it
        /// by counting the grid, and a fill recounts it. Between those, IsBrushValid and the
        /// IGridController power callbacks adjust it by one at a time.
        /// </summary>
        private int energyCellCount;

        /// <summary>
        /// Current editing mode. It is the key used to fetch this frame's page from modePages, so
        /// it must only hold Cells, Lair or SeekerSpawn when that lookup runs.
        /// </summary>
        private LevelEditorMode levelEditorMode = LevelEditorMode.Cells;

        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value. Every value it takes must be
        /// a key added to brush1Pages in LoadState, or the page lookups in UpdateState and
        /// Draw2DState throw.
        /// </summary>
        private WorldCell.CellState brush1Type;
        private WorldCell.CellState brush2Type = WorldCell.CellState.Earth;
        
        private MapView mapView;

        /// <summary>
        /// Holds the loaded or newly created level. Console commands add events and actions to it
        /// directly, and GetLevelData writes the grid, lair and spawns back into this same object.
        /// </summary>
        private LevelData levelData;
        /// <summary>
        /// True only when a path was given but LevelManager returned null. UpdateState then sends
        /// the game to the main menu on its first frame.
        /// </summary>
        private bool levelLoadFailed;
        
        /// <summary>
        /// Marker for the lair. Its position is set by SetQueenPosition or from loaded data, and
        /// GetLairIndices and GetLevelData read its cell indices.
        /// </summary>
        private LevelEditorMarker queen;
        private List<LevelEditorMarker> seekers;
        /// <summary>
        /// Pending removals, applied and disposed by AddRemoveEntities after each update's editing
        /// pass.
        /// </summary>
        private List<DungeonEntity> seekersToRemove;
        /// <summary>
        /// Pending additions, filled by AddSeekerSpawnPoint and moved into seekers by
        /// AddRemoveEntities.
        /// </summary>
        private List<DungeonEntity> seekersToAdd;

        /// <summary>
        /// While Action1 is held in Regions mode, this is true and regionCellStart holds the press
        /// cell. Release stores regionCellEnd and clears it.
        /// </summary>
        private bool regionDraw = false;
        private WorldCell regionCellStart;
        private WorldCell regionCellEnd;

        private DungeonCamera camera;

        /// <summary>
        /// When true, UpdateState only updates the menu and returns early. Draw2DState also darkens
        /// the screen and draws the menu on top.
        /// </summary>
        private bool menuActive = false;
        UI.LevelEditorMenu menu;

        private STFader hintFader;
        private LabelControl hint;
        /// <summary>
        /// Built once in LoadState from LevelName, and drawn every frame in the top-left of the
        /// title-safe area.
        /// </summary>
        private StringBuilder levelText;
        
        /// <summary>
        /// Holds one page for each mode that can be reached by cycling: Cells, Lair and
        /// SeekerSpawn, but not Regions.
        /// </summary>
        private Dictionary<LevelEditorMode, GameTextBox.Page> modePages;
        /// <summary>
        /// Keyed by cell state, with one page per paintable state for each brush. The five keys are
        /// Earth, Empty, Power, Rock and Water.
        /// </summary>
        private Dictionary<WorldCell.CellState, GameTextBox.Page> brush1Pages;
        private Dictionary<WorldCell.CellState, GameTextBox.Page> brush2Pages;
        GameTextBox.Page placePage;
        GameTextBox.Page removePage;

        /// <summary>
        /// Cap on spawn markers, counting queued additions and removals as well as placed ones.
        /// </summary>
        private const int MAX_SEEKERS = 15;
        /// <summary>
        /// Cap on Power cells, checked against energyCellCount.
        /// </summary>
        private const int MAX_ENERGY = 20;
        
        private const float HINT_SHOW_TIME = 3.0f;
        private const string MAX_ENERGY_HINT = "Energy limit reached";
        private const string ENERGY_FILL_HINT = "Cannot fill with energy brush";
        private const string MAX_SEEKERS_HINT = "Seeker limit reached";
        

        public LevelEditorGameStateObject(GameWorld world)
            : base(world)
        {

        }

        /// <summary>
        /// Builds the whole editor. It sets up the camera, hint and marker lists, loads or creates
        /// the level, configures the grid, then builds every text page and registers console
        /// commands. The other overrides depend on all of these fields being set here.
        /// </summary>
        public override void LoadState(ref STContentManager content)
        {                            
            // Sound is off for the whole load, so grid and lair setup make no sound, and it is
            // switched back on as the last step.
            world.SoundSystem.Enabled = false;

            #region Loading
            /////////////////////////
            // LOADING
            /////////////////

            world.LoadingText2 = "";
            // Camera
            camera = new DungeonCamera(world, this, new Vector3(0.0f, 1500.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, -1.0f));
            // The camera position is the editing cursor: brushes, fills, lair moves and seeker
            // placement all act on the cell under camera.CameraPosition.
            world.Camera = camera;

            hintFader = new STFader();
            hintFader.FadeUpTime = 0.6f;
            hintFader.FadeDownTime = 0.6f;
            // 0.6 seconds fading up, 1.8 shown and 0.6 fading down make a hint last 3 seconds in
            // all.
            hintFader.ShowTime = 1.8f;
            hint = new LabelControl();            
            hint.Font = world.Fonts["Cookies"];

            seekersToRemove = new List<DungeonEntity>();
            seekersToAdd = new List<DungeonEntity>();
            seekers = new List<LevelEditorMarker>();
            // The lair marker is created before any level data exists, because both setup branches
            // below move it, either through SetLair or directly.
            queen = new LevelEditorMarker(world, this, LevelEditorMarker.MarkerType.Lair);
            
            
            levelLoadFailed = false;
            // A null or empty path means a new level. A given path that fails to load still
            // reaches the default-grid branch below, because levelData stays null.
            if (LevelFilePath != null && LevelFilePath != "")
            {
                levelData = world.LevelManager.LoadLevelData(LevelFilePath);
                levelLoadFailed = levelData == null;
                // The level paths use backslashes, which System.IO.Path reads as separators on Windows only.
                LevelName = System.IO.Path.GetFileNameWithoutExtension(LevelFilePath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            }
            else
            {
                levelData = null;
            }

            /////////////////////////
            // LOADING
            /////////////////
            world.LoadingText2 = "Creating World";
            
            // Taken both for a new level and for a failed load. It builds a 50 by 50 grid with an
            // Earth area set around cell 25, 25 and a fresh LevelData, so the editor always has a
            // grid even when it is about to leave.
            if (levelData == null)
            {
                WorldGrid grid = new WorldGrid(world, this, 50, 50);
                
                WorldGenerator.SetAreaState(ref grid, 25, 25, 25, WorldCell.CellState.Earth);

                WorldGrid = grid;
                WorldGrid.UpdateCellStatus();
                            
                // Centres the camera on the grid. For example, 50 cells with a cell size of 100
                // gives X = Z = 2500, and SetLair then places the lair at that centre.
                camera.X = grid.Width * grid.CellSize / 2.0f;
                camera.Z = grid.Height * grid.CellSize / 2.0f;

                WorldGenerator.SetLair(world, this, camera.CameraPosition);

                levelData = new LevelData();
            }
            else
            {
                // The grid is sized from the saved data before SetGridFromLevelData fills its
                // cells.
                WorldGrid grid = new WorldGrid(world, this, levelData.Grid.Width, levelData.Grid.Height);
                WorldGrid = grid;
                WorldGenerator.SetGridFromLevelData(world, this, levelData);
                // Puts the lair marker on the centre of the saved lair cell, so the camera can
                // start over it.
                queen.Position = WorldGrid.GetCellCentre(levelData.Lair.X, levelData.Lair.Y);
            }

            // The grid draws a window of 25 by 15 cells. The CellsToDraw console command can
            // change this later.
            WorldGrid.HorizontalCellsToDraw = 25;
            WorldGrid.VerticalCellsToDraw = 15;            
            WorldGrid.HideUndiscoveredCells = false;
            WorldGrid.WaterFloodFrequency = -1.0f;
            WorldGrid.WetNeighbourPassable = true;

            // World size is the cell count times the cell size. For example, 50 cells of size 100
            // give 5000.
            world.WorldWidth = WorldGrid.Width * WorldGrid.CellSize;
            world.WorldHeight = WorldGrid.Height * WorldGrid.CellSize;
            
            mapView = new MapView(world, WorldGrid);           

            // Height scales with cell size, at 15 cells above the grid. For example, a cell size
            // of 100 gives 100 / 10 × 150 = 1500.
            camera.Y = WorldGrid.CellSize / 10.0f * 150.0f;
            camera.StopFollowingTarget();
            // In both branches the camera starts directly over the lair marker.
            camera.X = queen.Position.X;
            camera.Z = queen.Position.Z;
            
            world.LightSystem.AmbientLightColour = Color.White.ToVector4();

            menu = new UI.LevelEditorMenu(world, this);
            menuActive = false;
            
            #endregion Level Loading

            // Text drawn once per frame by Draw2DState. It is not rebuilt if LevelName changes
            // later.
            levelText = new StringBuilder();
            levelText.Append("Level name: ");
            levelText.Append(LevelName);

            // Counted from the grid as it was loaded or generated, so the energy cap accounts for
            // Power cells that already exist in the level.
            energyCellCount = WorldGrid.GetCellsOfType(WorldCell.CellState.Power);

            #region Page generation

            modePages = new Dictionary<LevelEditorMode, GameTextBox.Page>();
            // One builder is reused for every page. Each page after the first calls Clear first,
            // because the builder keeps what was added before.
            GameTextBox.PageBuilder pageBuilder = new GameTextBox.PageBuilder();
            pageBuilder.Font = world.Fonts["Cookies"];
            pageBuilder.FontColour = new Color(0.8f, 0.8f, 0.8f, 0.8f);
            pageBuilder.CentreVertically = true;
            pageBuilder.ScrollInterval = 0.005f;
            
            // Each mode page is the mode's name framed by two icons taken from the Controls
            // texture.
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(128, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);
            pageBuilder.AddText(GetLevelEditorModeString(LevelEditorMode.Cells));
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(256, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);

            // Pages are laid out for the title-safe width, which matches where Draw2DState draws
            // them.
            GameTextBox.Page page = pageBuilder.BuildPage(world.TitleSafeSize.X);
            modePages.Add(LevelEditorMode.Cells, page);

            brush1Pages = new Dictionary<WorldCell.CellState, GameTextBox.Page>();
            brush2Pages = new Dictionary<WorldCell.CellState, GameTextBox.Page>();

            string brushString1 = " Brush1: ";
            // Builds five pages for brush 1 and five for brush 2. AddBrushPage clears the builder
            // itself and keys each page by its state.
            AddBrushPage(pageBuilder, brush1Pages, brushString1, WorldCell.CellState.Earth, 1);
            AddBrushPage(pageBuilder, brush1Pages, brushString1, WorldCell.CellState.Empty, 1);
            AddBrushPage(pageBuilder, brush1Pages, brushString1, WorldCell.CellState.Power, 1);
            AddBrushPage(pageBuilder, brush1Pages, brushString1, WorldCell.CellState.Rock, 1);
            AddBrushPage(pageBuilder, brush1Pages, brushString1, WorldCell.CellState.Water, 1);

            string brushString2 = " Brush2: ";
            AddBrushPage(pageBuilder, brush2Pages, brushString2, WorldCell.CellState.Earth, 2);
            AddBrushPage(pageBuilder, brush2Pages, brushString2, WorldCell.CellState.Empty, 2);
            AddBrushPage(pageBuilder, brush2Pages, brushString2, WorldCell.CellState.Power, 2);
            AddBrushPage(pageBuilder, brush2Pages, brushString2, WorldCell.CellState.Rock, 2);
            AddBrushPage(pageBuilder, brush2Pages, brushString2, WorldCell.CellState.Water, 2);

            pageBuilder.Clear();
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(128, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);
            pageBuilder.AddText(GetLevelEditorModeString(LevelEditorMode.SeekerSpawn));
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(256, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);

            page = pageBuilder.BuildPage(world.TitleSafeSize.X);
            modePages.Add(LevelEditorMode.SeekerSpawn, page);

            pageBuilder.Clear();
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(128, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);
            pageBuilder.AddText(GetLevelEditorModeString(LevelEditorMode.Lair));
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(256, 64, 128, 64), new Vector2(64.0f, 32.0f), Color.White);

            page = pageBuilder.BuildPage(world.TitleSafeSize.X);
            modePages.Add(LevelEditorMode.Lair, page);

            pageBuilder.Clear();
            // The Place and Remove pages are shared. Lair mode shows only Place, and SeekerSpawn
            // mode shows both.
            pageBuilder.AddText("Place ");
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(0 + 448, 0, 64, 64), new Vector2(40.0f, 40.0f), Color.White);
            placePage = pageBuilder.BuildPage(world.TitleSafeSize.X);

            pageBuilder.Clear();
            pageBuilder.AddText("Remove ");
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(0 + 64, 64, 64, 64), new Vector2(40.0f, 40.0f), Color.White);
            removePage = pageBuilder.BuildPage(world.TitleSafeSize.X);
            #endregion PageGeneration

            // These are removed again by RemoveConsoleCommands in UnloadState, using the same
            // names.
            AddConsoleCommands();

            world.SoundSystem.Enabled = true;
            game.Console.ConsolePause = true;
        }

        /// <summary>
        /// Releases what LoadState created and removes set pieces, sounds, lights, text boxes and
        /// console commands. After this, the pages, lists and grid are null until LoadState runs
        /// again.
        /// </summary>
        public override void UnloadState(ref STContentManager content)
        {
            camera = null;
            world.Camera = null;

            hintFader = null;

            levelLoadFailed = false;
            LevelName = null;

            WorldGrid.Dispose();
            WorldGrid = null;

            queen.Dispose();
            queen = null;
            menu = null;
            
            seekersToRemove = null;
            seekersToAdd = null;
            // Must run while seekers is still set, because it disposes each placed marker and
            // clears the list before the field is nulled.
            ClearSeekerSpawnPoints();
            seekers = null;

            // Each set piece named in the level is removed from the world by its key. This must
            // happen before levelData is dropped, since the keys are read from it.
            if (levelData != null)
            {
                foreach (SetPieceData setPieceData in levelData.SetPieces)
                {
                    world.RemoveSetPiece(setPieceData.Key);
                }
            }
            levelData = null;
            
            world.StopGameSetPieces();
            world.SoundSystem.StopAllCues();
            world.LightSystem.ClearPointLights();
            world.RemoveAllTextBoxes();
                        
            mapView.Dispose();
            mapView = null;

            levelText = null;

            brush1Pages = null;
            brush2Pages = null;
            modePages = null;
            placePage = null;
            removePage = null;

            RemoveConsoleCommands();           
        }

        /// <summary>
        /// Per-frame order is: leave on a failed load, toggle and run the menu, advance the hint
        /// and the grid, camera and lights, edit for the current mode, step the mode, and apply
        /// queued seeker changes last.
        /// </summary>
        public override void UpdateState(GameTime gameTime, float timeStep)
        {
            #region Load Fail
            // Returns before the menu or grid is touched, so a failed load never reaches editing.
            if (levelLoadFailed == true)
            {
                world.ShowMainMenu();
                return;
            }
            #endregion Load Fail

            #region Menu
            if (ControlsManager.IsStartPressed() == true)
            {
                // Start toggles the menu, so the same button opens and closes it.
                menuActive = !menuActive;
            }

            if (menuActive == true)
            {                
                // While the menu is open, grid, camera and editing input are all frozen.
                menu.Update(timeStep);
                return;
            }
            #endregion Menu

            #region Hint
            if (hintFader.Active == true)
            {
                hintFader.Update(timeStep);
            }
            #endregion Hint

            // Advances the current mode page, for instance its text scrolling. This throws if
            // levelEditorMode is not a key of modePages.
            modePages[levelEditorMode].Update(timeStep);

            // The grid and camera keep updating, and the system guide check below comes after
            // them, so the view is current when the menu opens.
            WorldGrid.Update(gameTime);
            camera.Update(gameTime);
            world.LightSystem.Update();

            if (STGuide.IsVisible == true)
            {
                // Opening the system guide also opens the editor menu, and editing is skipped for
                // that frame.
                ShowMenu(true);
                return;
            }

            #region Level Editing

            #region Cell editing
            // Cell Editing
            if (levelEditorMode == LevelEditorMode.Cells)
            {
                // The page for the current brush advances every frame while Cells mode is active,
                // before any brush change this frame.
                brush1Pages[brush1Type].Update(timeStep);
                bool brushChanged = false;
                if (ControlsManager.LevelEditorNextBrush1Pressed() == true)
                {
                    // Next and previous step through the enum by its numeric value. The wrap below
                    // then corrects values that leave the range.
                    brush1Type += 1;
                    brushChanged = true;
                }
                else if (ControlsManager.LevelEditorPrevBrush1Pressed() == true)
                {
                    brush1Type -= 1;
                    brushChanged = true;
                }

                // Reaching Count wraps to Earth, and going below zero wraps to Power. The value
                // left here must be one of the five states that have a page.
                if (brush1Type == WorldCell.CellState.Count)
                {
                    brush1Type = WorldCell.CellState.Earth;
                }
                else if (brush1Type < 0)
                {
                    brush1Type = WorldCell.CellState.Power;
                }

                if (brushChanged == true)
                {
                    // The page for the newly selected brush is reset so it starts from its
                    // beginning.
                    brush1Pages[brush1Type].Reset();
                }
                

                brush2Pages[brush2Type].Update(timeStep);
                brushChanged = false;
                if (ControlsManager.LevelEditorNextBrush2Pressed() == true)
                {
                    brush2Type += 1;
                    brushChanged = true;
                }
                else if (ControlsManager.LevelEditorPrevBrush2Pressed() == true)
                {
                    brush2Type -= 1;
                    brushChanged = true;
                }

                if (brush2Type == WorldCell.CellState.Count)
                {
                    brush2Type = WorldCell.CellState.Earth;
                }
                else if (brush2Type < 0)
                {
                    brush2Type = WorldCell.CellState.Power;
                }

                if (brushChanged == true)
                {
                    brush2Pages[brush2Type].Reset();
                }
                

                // Fill brush
                if (ControlsManager.LevelEditorAction1Held() == true)
                {
                    // These apply every frame the button is held. IsBrushValid also updates
                    // energyCellCount for the cell about to be painted, so it must be called
                    // exactly once per paint, right before SetCellState.
                    if (IsBrushValid(brush1Type) == true)
                    {
                        WorldGrid.SetCellState(camera.CameraPosition, brush1Type);
                    }
                    else
                    {
                        // IsBrushValid can only refuse a Power brush at the energy cap, so the
                        // energy-limit hint is the only message needed here.
                        ShowHint(MAX_ENERGY_HINT);
                    }
                }

                if (ControlsManager.LevelEditorAction2Held() == true)
                {
                    if (IsBrushValid(brush2Type) == true)
                    {
                        WorldGrid.SetCellState(camera.CameraPosition, brush2Type);
                    }
                    else
                    {
                        ShowHint(MAX_ENERGY_HINT);
                    }
                }

                // A flood fill can paint any number of cells at once, so a Power brush is refused
                // here: the one-cell energy check cannot cover it.
                if (ControlsManager.LevelEditorAction4Pressed() == true)
                {
                    if (brush1Type != WorldCell.CellState.Power)
                    {
                        // Sound is muted for the fill, so changing many cells at once makes no
                        // sound.
                        world.SoundSystem.Enabled = false;
                        WorldGrid.FillCells(camera.CameraPosition, brush1Type);                        
                        // The fill may overwrite Power cells, so the count is rebuilt from the
                        // grid instead of adjusted by one.
                        energyCellCount = WorldGrid.GetCellsOfType(WorldCell.CellState.Power);
                        world.SoundSystem.Enabled = true;
                    }
                    else
                    {
                        ShowHint(ENERGY_FILL_HINT);
                    }
                }

            }
            #endregion Cell editing
            #region Queen editing
            // Queen editing
            else if (levelEditorMode == LevelEditorMode.Lair)
            {
                // Action1 moves the lair to the cell under the camera. WorldGenerator.SetLair
                // receives `this` for the placement.
                placePage.Update(timeStep);

                if (ControlsManager.LevelEditorAction1Pressed() == true)
                {
                    WorldGenerator.SetLair(world, this, camera.CameraPosition);
                }
            }
            #endregion Queen editing
            #region Seeker editing
            // Seeker editing
            else if (levelEditorMode == LevelEditorMode.SeekerSpawn)
            {
                // Action1 adds a marker on the cursor's cell and Action2 removes any there. There
                // is at most one marker per cell.
                placePage.Update(timeStep);
                removePage.Update(timeStep);

                if (ControlsManager.LevelEditorAction1Pressed() == true)
                {
                    int x, y;
                    // Converts the camera's world position to grid cell indices for comparison
                    // with each marker's XIndex and YIndex.
                    WorldGrid.GetCellIndices(camera.CameraPosition, out x, out y);

                    bool exists = false;
                    // Only placed markers are checked. A marker still in seekersToAdd is not seen,
                    // but that list is emptied at the end of every update.
                    foreach (LevelEditorMarker seeker in seekers)
                    {
                        if (seeker.XIndex == x && seeker.YIndex == y)
                        {
                            exists = true;
                        }
                    }

                    if (exists == false)
                    {
                        // AddSeekerSpawnPoint still applies the MAX_SEEKERS cap and shows a hint
                        // when it is reached.
                        AddSeekerSpawnPoint(x, y);
                    }
                }

                if (ControlsManager.LevelEditorAction2Pressed() == true)
                {
                    int x, y;
                    WorldGrid.GetCellIndices(camera.CameraPosition, out x, out y);

                    // Markers are only queued here, because seekers is being enumerated.
                    // AddRemoveEntities takes them out and disposes them at the end of the update.
                    foreach (LevelEditorMarker seeker in seekers)
                    {
                        if (seeker.XIndex == x && seeker.YIndex == y)
                        {
                            seekersToRemove.Add(seeker);
                        }
                    }
                }
            }
            #endregion Seeker editing
            #region Region editing
            // Region editing
            else if (levelEditorMode == LevelEditorMode.Regions)
            {
                // Pressing Action1 records the start cell and releasing it records the end cell.
                // The end is only taken if a start was recorded first.
                if (ControlsManager.LevelEditorAction1Pressed() == true)
                {
                    regionCellStart = WorldGrid.GetCell(camera.CameraPosition);
                    regionDraw = true;
                }
                else if (ControlsManager.LevelEditorAction1Released() == true)
                {
                    if (regionDraw == true)
                    {
                        regionCellEnd = WorldGrid.GetCell(camera.CameraPosition);
                        regionDraw = false;
                    }
                }
                else if (ControlsManager.LevelEditorAction2Pressed() == true)
                {
                }
            }
            #endregion Region editing
            #region Mode transition
            // Mode stepping runs after editing, so a mode change takes effect from the next
            // frame's editing.
            bool modeChanged = false;
            if (ControlsManager.LevelEditorModeNextPressed() == true)
            {
                levelEditorMode += 1;
                modeChanged = true;
            }
            else if (ControlsManager.LevelEditorModePrevPressed() == true)
            {
                levelEditorMode -= 1;
                modeChanged = true;
            }

            // Do not cycle through region mode
            if (levelEditorMode == LevelEditorMode.Regions)
            {
                // Regions is skipped in both directions. For example, SeekerSpawn (2) plus one
                // gives Regions (3), which becomes Cells, and Cells (0) minus one gives −1, which
                // becomes SeekerSpawn.
                levelEditorMode = LevelEditorMode.Cells;
            }
            else if (levelEditorMode < 0)
            {
                levelEditorMode = LevelEditorMode.SeekerSpawn;
            }

            if (modeChanged == true)
            {
                // On a mode change, every page that may now be shown restarts from its beginning.
                modePages[levelEditorMode].Reset();
                placePage.Reset();
                removePage.Reset();

                brush1Pages[brush1Type].Reset();
                brush2Pages[brush2Type].Reset();
            }
            #endregion
            #endregion Level Editing
                        
            // Runs last, so markers queued during this frame's editing are added or removed before
            // the next draw.
            AddRemoveEntities();
        }

        /// <summary>
        /// Draws the 3D scene through the world's render-command queue, then renders the grid into
        /// the map view.
        /// </summary>
        public override void DrawState(GameTime time, float timeStep)
        {
            // The point-light effect is given the current light parameters before any command in
            // the queue is drawn.
            world.LightSystem.SetLightEffectParameters(world.Effects["PointLight"]);
            world.ClearRenderCommands();

            DrawDungeonEntities(time);

            world.DrawAllRenderCommands();            

            // The grid is drawn into the map view between Begin and End. Draw2DState then draws
            // the map view on screen.
            mapView.Begin();
            WorldGrid.DrawToMapView(mapView);
            mapView.End();
        }


        /// <summary>
        /// All 2D drawing shares one SpriteBatch Begin and End pair, and later items draw over
        /// earlier ones, so the menu overlay comes last.
        /// </summary>
        public override void Draw2DState(GameTime time, float timeStep)
        {
            world.SpriteBatch.Begin();

            mapView.Draw();
            WorldGrid.Draw2D();

            world.LightSystem.Draw2D();

            world.SpriteBatch.DrawString(world.Fonts["Cookies"], levelText, world.TitleSafeLocation + new Vector2(20.0f, 40.0f), Color.White);

            // pagePos is the bottom-left corner of the title-safe area. Pages stack upward from
            // there at offsets of 55, 100 and 145 pixels.
            Vector2 pagePos = world.TitleSafeLocation;
            pagePos.Y += world.TitleSafeSize.Y;

            modePages[levelEditorMode].Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -55.0f));
            
            if (levelEditorMode == LevelEditorMode.Cells)
            {
                // In Cells mode, brush 1 sits above brush 2, which sits above the mode page.
                brush2Pages[brush2Type].Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -100.0f));
                brush1Pages[brush1Type].Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -145.0f));
            }
            else if (levelEditorMode == LevelEditorMode.SeekerSpawn)
            {
                placePage.Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -145.0f));
                removePage.Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -100.0f));
            }
            else if (levelEditorMode == LevelEditorMode.Lair)
            {
                placePage.Draw(world.SpriteBatch, pagePos + new Vector2(20.0f, -100.0f));
            }

            // Hint
            if (hintFader.Active == true)
            {
                // The fader's value scales the white tint, so the hint fades in and out with it.
                hint.EnabledTint = Color.White * hintFader.FadeValue;
                hint.Draw(world.SpriteBatch);
            }
           
            // Menu
            if (menuActive == true)
            {
                // A half-transparent black rectangle over the whole screen darkens the editor
                // behind the menu.
                world.SpriteBatch.Draw(world.Textures["WhiteSquare"], world.ScreenRect, new Color(0.0f, 0.0f, 0.0f, 0.5f));
                menu.Draw();
            }
            
            world.SpriteBatch.End();
        }

        /// <summary>
        /// Each handler takes the console's argument tokens. Some commands are registered under a
        /// long name and a short alias that point to the same method.
        /// </summary>
        private void AddConsoleCommands()
        {
            world.Console.AddConsoleCommand("CellsToDraw", CellsToDraw);
            world.Console.AddConsoleCommand("ctd", CellsToDraw);

            world.Console.AddConsoleCommand("WaterFloodFreq", WaterFloodFrequency);
            world.Console.AddConsoleCommand("wff", WaterFloodFrequency);

            world.Console.AddConsoleCommand("GenMaze", GenerateMaze);

            world.Console.AddConsoleCommand("LevelInfo", ShowLevelInfo);

            world.Console.AddConsoleCommand("ListEvents", ListEvents);
            world.Console.AddConsoleCommand("AddEvent", AddEvent);
            world.Console.AddConsoleCommand("DeleteEvent", DeleteEvent);
            world.Console.AddConsoleCommand("AssignEventAction", AssignEventAction);

            world.Console.AddConsoleCommand("ListActions", ListActions);
            world.Console.AddConsoleCommand("AddAction", AddAction);
            world.Console.AddConsoleCommand("DeleteAction", DeleteAction);
            world.Console.AddConsoleCommand("PrintActionTypes", PrintActionTypes);

            world.Console.AddConsoleCommand("GridDrawAlpha", GridDrawAlpha);

            world.Console.AddConsoleCommand("AddTutorialEvents", AddTutorialEvents);
        }

        private void RemoveConsoleCommands()
        {
            world.Console.RemoveConsoleCommand("CellsToDraw");
            world.Console.RemoveConsoleCommand("ctd");

            world.Console.RemoveConsoleCommand("WaterFloodFreq");
            world.Console.RemoveConsoleCommand("wff");

            world.Console.RemoveConsoleCommand("GenMaze");
            
            world.Console.RemoveConsoleCommand("LevelInfo");

            world.Console.RemoveConsoleCommand("ListEvents");
            world.Console.RemoveConsoleCommand("AddEvent");
            world.Console.RemoveConsoleCommand("DeleteEvent");
            world.Console.RemoveConsoleCommand("AssignEventAction");

            world.Console.RemoveConsoleCommand("ListActions");
            world.Console.RemoveConsoleCommand("AddAction");
            world.Console.RemoveConsoleCommand("DeleteAction");
            world.Console.RemoveConsoleCommand("PrintActionTypes");

            world.Console.RemoveConsoleCommand("GridDrawAlpha");

            world.Console.RemoveConsoleCommand("AddTutorialEvents");
        }

        private void CellsToDraw(String[] args)
        {
            int ctdx;
            int ctdy;
            // Both values must parse for either to apply. A value of zero or less leaves that
            // direction unchanged, and the current counts are always printed.
            if (args.Length > 1 && STTypeParser.IntTryParse(args[0], out ctdx) == true && STTypeParser.IntTryParse(args[1], out ctdy) == true)
            {
                if (ctdx > 0)
                {
                    WorldGrid.HorizontalCellsToDraw = ctdx;
                }

                if (ctdy > 0)
                {
                    WorldGrid.VerticalCellsToDraw = ctdy;
                }
            }

            world.Console.Add(string.Format("Cells To Draw: h {0}, v {1} ", WorldGrid.HorizontalCellsToDraw, WorldGrid.VerticalCellsToDraw));
        }

        private void WaterFloodFrequency(String[] args)
        {
            float water;
            // Any value that parses is stored as it is. LoadState sets this to −1, and the current
            // value is printed either way.
            if (args.Length > 0 && STTypeParser.FloatTryParse(args[0], out water) == true)
            {
                WorldGrid.WaterFloodFrequency = water;
            }

            world.Console.Add(string.Format("Water Flood Freq: {0}", WorldGrid.WaterFloodFrequency));
        }

        private void GenerateMaze(String[] args)
        {
            int x;
            int y;
            int w;
            int h;
            // Fewer than four tokens, or any of the first four failing to parse, does nothing and
            // prints nothing.
            if (args.Length >= 4)
            {
                if (STTypeParser.IntTryParse(args[0], out x) == true
                    && STTypeParser.IntTryParse(args[1], out y) == true
                    && STTypeParser.IntTryParse(args[2], out w) == true
                    && STTypeParser.IntTryParse(args[3], out h) == true)
                {
                    WorldCell.CellState pathState = WorldCell.CellState.Rock;
                    WorldCell.CellState wallState = WorldCell.CellState.Earth;
                    // Both optional states need six tokens, so a fifth token on its own is
                    // ignored. An optional token that fails to parse keeps its default, and a
                    // parsed integer is cast to the enum unchecked.
                    if (args.Length >= 6)
                    {
                        int state;
                        if (STTypeParser.IntTryParse(args[4], out state) == true)
                        {
                            wallState = (WorldCell.CellState)state;
                        }
                        if (STTypeParser.IntTryParse(args[5], out state) == true)
                        {
                            pathState = (WorldCell.CellState)state;
                        }
                    }

                    // Arguments fill the helper's parameters by position, so the local wallState
                    // reaches its pathState parameter. With only four tokens, the maze's non-wall
                    // cells get Earth and its wall cells get Rock, and tokens five and six set
                    // those same two roles in that order.
                    GenerateMaze(x, y, w, h, wallState, pathState);
                    world.Console.Add("Generated maze");
                }
            }            
        }

        private void ShowLevelInfo(String[] args)
        {
            // Prints nothing when levelData is null.
            if (levelData != null)
            {
                world.Console.Add("<---------------------->");
                world.Console.Add(string.Format("Level name: {0}", LevelName));
                world.Console.Add(string.Format("grid width: {0} grid height: {1}", levelData.Grid.Width, levelData.Grid.Height));
                world.Console.Add(string.Format("Lair x: {0} y: {1}", levelData.Lair.X, levelData.Lair.Y));
                world.Console.Add(string.Format("Max Seekers: {0}", levelData.MaxSeekers));
                world.Console.Add(string.Format("Required Power: {0}", levelData.RequiredPower));
                world.Console.Add(string.Format("Player Revived Cost: {0}", levelData.PlayerReviveCost));
                world.Console.Add(string.Format("Seeker Spawn Points: count {0}", levelData.SeekerSpawnPoints.Count));
                
                world.Console.Add(string.Format("SetPieces: count {0}", levelData.SetPieces.Count));
                for (int i = 0; i < levelData.SetPieces.Count; ++i)
                {
                    world.Console.Add(string.Format("   {0}", levelData.SetPieces[i].Key));
                }

                world.Console.Add(string.Format("Events: count {0}", levelData.Events.Count));
                world.Console.Add(string.Format("Actions: count {0}", levelData.Actions.Count));

                world.Console.Add("<---------------------->");
            }
        }

        private void ListEvents(String[] args)
        {
            if (levelData != null)
            {
                world.Console.Add("<---------------------->");
                world.Console.Add("Events:");
                
                // The index printed for each event is the id that DeleteEvent and
                // AssignEventAction expect.
                for (int i = 0; i < levelData.Events.Count; ++i)
                {
                    EventData eventEntry = levelData.Events[i];                    
                    world.Console.Add(string.Format("   {0} triggers {1}, ac: {2}", i, eventEntry.Triggers, eventEntry.ActionIDs.Count));
                }

                world.Console.Add("<---------------------->");
            }
        }

        private void AddEvent(String[] args)
        {
            if (levelData == null)
            {
                return;
            }

            int trigger;
            if (args.Length > 0 && STTypeParser.IntTryParse(args[0], out trigger) == true)
            {
                EventData evt = new EventData();
                // The parsed int is reinterpreted as uint. For example, −1 becomes 4294967295.
                evt.Triggers = (uint)trigger;

                levelData.Events.Add(evt);

                // A new event goes at the end of the list, so its id is the last index.
                world.Console.Add(string.Format("event added: id {0} trigger {1}", levelData.Events.Count - 1, evt.Triggers));
            }
        }

        private void DeleteEvent(String[] args)
        {
            if (levelData == null)
            {
                return;
            }

            int index;
            // Removing an event shifts the index of every later event down by one. Actions do not
            // refer to events, so nothing else needs remapping.
            if (args.Length > 0 && STTypeParser.IntTryParse(args[0], out index) == true && index < levelData.Events.Count)            
            {
                levelData.Events.RemoveAt(index);

                world.Console.Add(string.Format("event removed: index {0}", index));
            }
        }

        private void AssignEventAction(String[] args)
        {
            if (levelData == null)
            {
                return;
            }

            int eventId;
            int actionId;
            // Both ids must parse, and the event id must be below the event count.
            if (args.Length > 1 && STTypeParser.IntTryParse(args[0], out eventId) == true && STTypeParser.IntTryParse(args[1], out actionId) == true && eventId < levelData.Events.Count)
            {
                EventData eventEntry = levelData.Events[eventId];

                world.Console.Add(string.Format("event {0} actions:", eventId));

                // An action id at or beyond the action count is ignored, but the event's list is
                // still printed. The same id can be added more than once.
                if (actionId < levelData.Actions.Count)
                {
                    // Ids are stored as bytes, which is why DeleteAction renumbers them as bytes
                    // too.
                    eventEntry.ActionIDs.Add((byte)actionId);
                }

                for (int i = 0; i < eventEntry.ActionIDs.Count; ++i)
                {
                    world.Console.Add(string.Format("   action id: {0}", eventEntry.ActionIDs[i]));
                }
            }
        }

        private void ListActions(String[] args)
        {
            if (levelData != null)
            {
                world.Console.Add("<---------------------->");
                world.Console.Add("Actions:");
                
                for (int i = 0; i < levelData.Actions.Count; ++i)
                {
                    ActionData action = levelData.Actions[i];
                                                                               
                    // Each action is cast to its subtype according to its Type. A type not listed
                    // here prints no line.
                    switch (action.Type)
                    {
                        case ActionData.ActionType.ConsoleOutput:
                            ConsoleOutputActionData consoleOutput = action as ConsoleOutputActionData;                    
                            world.Console.Add(string.Format("   {0}: {1}, output: {2}", i, action.Type, consoleOutput.Output));
                            break;
                        case ActionData.ActionType.Timer:
                            TimerActionData timer = action as TimerActionData;
                            world.Console.Add(string.Format("   {0}: {1}, time: {2:F3}", i, action.Type, timer.Time));
                            break;
                        case ActionData.ActionType.TextBox:
                            TextBoxActionData textBox = action as TextBoxActionData;
                            world.Console.Add(string.Format("   {0}: {1}, page count: {2}", i, action.Type, textBox.Count));
                            break;
                        case ActionData.ActionType.SetPiece:
                            SetPieceActionData setPiece = action as SetPieceActionData;
                            world.Console.Add(string.Format("   {0}: {1}, key: {2}", i, action.Type, setPiece.SetPieceKey));
                            break;
                        case ActionData.ActionType.ChangeGrid:
                            ChangeGridActionData changeGrid = action as ChangeGridActionData;
                            world.Console.Add(string.Format("   {0}: {1}", i, action.Type));                            
                            world.Console.Add(string.Format("        state: {0} start: {1} {2} end: {3} {4}", changeGrid.State.ToString(), changeGrid.StartIndex.X, changeGrid.StartIndex.Y, changeGrid.EndIndex.X, changeGrid.EndIndex.Y));
                            break;
                    }

                }

                world.Console.Add("<---------------------->");
            }
        }

        private void AddAction(String[] args)
        {
            if (levelData == null)
            {
                return;
            }

            // The first token is the action type as its enum value, as shown by PrintActionTypes.
            // Any further tokens depend on the type.
            if (args.Length > 0)
            {
                int type;
                if (STTypeParser.IntTryParse(args[0], out type) == false)
                {
                    return;
                }

                ActionData actionData = null;
                // Every branch leaves actionData null when its arguments are missing or invalid,
                // and then nothing is added.
                switch ((ActionData.ActionType)type)
                {
                    case ActionData.ActionType.ConsoleOutput:
                        if (args.Length > 1)
                        {
                            ConsoleOutputActionData action = new ConsoleOutputActionData();
                            // As for a text box, the type token and its separator are dropped.
                            action.Output = STStringUtil.ConcatenateTokens(args, " ").Substring(2);
                            actionData = action;
                        }
                        break;
                    case ActionData.ActionType.Timer:
                        if (args.Length > 1)
                        {
                            TimerActionData action = new TimerActionData();
                            float time;
                            // If the time does not parse, the timer is still added, keeping
                            // TimerActionData's own default time.
                            if (STTypeParser.FloatTryParse(args[1], out time) == true)
                            {
                                action.Time = time;
                            }
                            actionData = action;
                        }
                        break;
                    case ActionData.ActionType.SetPiece:
                        if (args.Length > 1)
                        {
                            SetPieceActionData action = new SetPieceActionData();
                            // The key is taken as it is, without checking that such a set piece
                            // exists.
                            action.SetPieceKey = args[1];
                            actionData = action;
                        }
                        break;
                    case ActionData.ActionType.TextBox:
                        if (args.Length > 1)
                        {
                            TextBoxActionData action = new TextBoxActionData();
                            // The text is every token after the type. For example, tokens "2 Dig
                            // here" join to "2 Dig here", and Substring(2) gives "Dig here". This
                            // only strips the type correctly when it is a single digit.
                            string actionText = STStringUtil.ConcatenateTokens(args, " ");
                            actionText = actionText.Substring(2);
                            action.AddPage(new TextBoxActionData.Page(actionText));
                            actionData = action;
                        }
                        break;
                    case ActionData.ActionType.ChangeGrid:
                        // Needs a state plus four indices. Any token that fails to parse breaks
                        // out with actionData still null.
                        if (args.Length > 5)
                        {
                            ChangeGridActionData action = new ChangeGridActionData();
                            
                            // args[1]: grid cell state
                            int stateInt;
                            if (STTypeParser.IntTryParse(args[1], out stateInt) == false)
                            {
                                break;
                            }                            
                            action.State = (GridData.CellData.CellState)stateInt;

                            // args[2]: region start x index
                            int regionStartX;
                            if (STTypeParser.IntTryParse(args[2], out regionStartX) == false)
                            {
                                break;
                            }

                            // args[3]: region start y index
                            int regionStartY;
                            if (STTypeParser.IntTryParse(args[3], out regionStartY) == false)
                            {
                                break;
                            }

                            // args[4]: region end x index
                            int regionEndX;
                            if (STTypeParser.IntTryParse(args[4], out regionEndX) == false)
                            {
                                break;
                            }

                            // args[5]: region end y index
                            int regionEndY;
                            if (STTypeParser.IntTryParse(args[5], out regionEndY) == false)
                            {
                                break;
                            }
                            
                            // Indices are narrowed to bytes. For example, 300 would become 44, so
                            // indices from 0 to 255 are stored as given.
                            action.StartIndex = new CellIndexData((byte)regionStartX, (byte)regionStartY);
                            action.EndIndex = new CellIndexData((byte)regionEndX, (byte)regionEndY);

                            actionData = action;
                        }
                        break;
                }

                if (actionData != null)
                {
                    levelData.Actions.Add(actionData);

                    // The printed id is the new action's index, which AssignEventAction takes as
                    // its second argument.
                    world.Console.Add(string.Format("action added: id {0} type {1}", levelData.Actions.Count - 1, actionData.Type));
                }
            }
        }

        private void DeleteAction(String[] args)
        {
            if (levelData == null)
            {
                return;
            }

            int index;
            if (args.Length > 0 && STTypeParser.IntTryParse(args[0], out index) == true && index < levelData.Actions.Count)
            {
                // Action ids held by events are positions in this list, so the removal must be
                // followed by the remapping below.
                levelData.Actions.RemoveAt(index);

                world.Console.Add(string.Format("action removed: index {0}", index));

                foreach (EventData eventData in levelData.Events)
                {
                    int i;
                    // Removing an action shifts every later action index down by one, so event
                    // references above the removed index are decremented. For example, deleting
                    // action 2 turns references 2, 3, 4 into (removed), 2, 3. After a RemoveAt, i
                    // steps back so the entry that moves into slot i is checked too.
                    for (i = 0; i < eventData.ActionIDs.Count; ++i)
                    {
                        if (eventData.ActionIDs[i] == index)
                        {
                            eventData.ActionIDs.RemoveAt(i--);
                        }
                        else if (eventData.ActionIDs[i] > index)
                        {
                            eventData.ActionIDs[i] = (byte)(eventData.ActionIDs[i] - 1);
                        }
                    }
                }
            }
        }

        private void PrintActionTypes(String[] args)
        {
            // count is incremented before each line, so the printed numbers run 1 to 5.
            int count = 0;
            world.Console.Add("<---------------------->");
            world.Console.Add("Action Types:");

            // The numbers printed run from 1, which are the enum values that AddAction expects
            // (BaseAction, 0, is not an action to add).
            world.Console.Add(string.Format("{0}: {1}", ++count, ActionData.ActionType.ConsoleOutput));
            world.Console.Add(string.Format("{0}: {1}", ++count, ActionData.ActionType.TextBox));
            world.Console.Add(string.Format("{0}: {1}", ++count, ActionData.ActionType.ChangeGrid));
            world.Console.Add(string.Format("{0}: {1}", ++count, ActionData.ActionType.Timer));
            world.Console.Add(string.Format("{0}: {1}", ++count, ActionData.ActionType.SetPiece));

            world.Console.Add("<---------------------->");
        }
        
        private void GridDrawAlpha(String[] args)
        {
            // Toggles the flag on each call and ignores any arguments.
            WorldGrid.DrawAlpha = !WorldGrid.DrawAlpha;

            world.Console.Add(string.Format("World grid draw alpha: {0}", WorldGrid.DrawAlpha));
        }

        /// <summary>
        /// Registered as a command but does nothing when run.
        /// </summary>
        private void AddTutorialEvents(String[] args)
        {
        }
                
        /// <summary>
        /// Builds one brush page, laid out as icon, brush label, state name, icon, and adds it
        /// under the state. Adding the same state twice to one dictionary throws, because
        /// Dictionary.Add refuses duplicate keys.
        /// </summary>
        private void AddBrushPage(GameTextBox.PageBuilder pageBuilder, Dictionary<WorldCell.CellState, GameTextBox.Page> brushPages, string brushString, WorldCell.CellState state, int brush)
        {
            int brushTextureX;
            int brushTextureY;
            int lastBrushTextureX;
            int lastBrushTextureY;
            int iconSize = 40;
            
            // Brush 1 uses one pair of icon cells from the Controls texture. Any other brush
            // number uses the second pair.
            if (brush == 1)
            {
                brushTextureX = 448;
                brushTextureY = 64;
                lastBrushTextureX = 448;
                lastBrushTextureY = 0;
            }
            else
            {
                brushTextureX = 384;
                brushTextureY = 64;
                lastBrushTextureX = 64;
                lastBrushTextureY = 64;
            }

            // Clears what the previous page left in the shared builder.
            pageBuilder.Clear();

            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(brushTextureX, brushTextureY, 64, 64), new Vector2(iconSize, iconSize), Color.White);            
            pageBuilder.AddText(brushString);
            pageBuilder.AddText(GetCellStateString(state));
            pageBuilder.AddTexture(world.Textures["Controls"], new Rectangle(lastBrushTextureX, lastBrushTextureY, 64, 64), new Vector2(iconSize, iconSize), Color.White);                        
            
            GameTextBox.Page page = pageBuilder.BuildPage(world.TitleSafeSize.X);
            brushPages.Add(state, page);
        }
                
        /// <summary>
        /// Generates a maze and copies it into the grid with its corner at cell (x, y): maze cell
        /// (i, j) is written to grid cell (x + i, y + j). For example, x = 10 and a width of 3 fill
        /// columns 10 to 12.
        /// </summary>
        private void GenerateMaze(int x, int y, int w, int h, WorldCell.CellState pathState, WorldCell.CellState wallState)
        {
            MazeGen.Maze maze = new MazeGen.Maze(w, h);
            maze.GenerateMaze(false);

            for (int i = 0; i < maze.Width; ++i)
            {
                for (int j = 0; j < maze.Height; ++j)
                {
                    WorldCell.CellState state = pathState;
                    // Cells the maze marks as Wall take the wallState parameter, and all others
                    // take pathState.
                    if (maze[i, j] == MazeGen.Maze.CellState.Wall)
                    {
                        state = wallState;
                    }
                    WorldGrid.SetCellState(x + i, y + j, state);
                }
            }
        }

        /// <summary>
        /// Checks and counts at once. It returns false only for a Power brush when the cursor cell
        /// is not already Power and the count is at MAX_ENERGY. On the true paths it assumes the
        /// cell is about to be painted and updates energyCellCount to match.
        /// </summary>
        private bool IsBrushValid(WorldCell.CellState brushType)
        {
            if (brushType == WorldCell.CellState.Power)
            {
                // Repainting a cell that is already Power changes nothing, so holding the brush
                // over one cell does not raise the count. For example, with a count of 20,
                // painting Earth into Power is refused, while painting a Power cell again is
                // allowed.
                if (WorldGrid.GetCellState(camera.CameraPosition) != WorldCell.CellState.Power)
                {
                    if (energyCellCount >= MAX_ENERGY)
                    {
                        return false;
                    }
                    else
                    {
                        energyCellCount++;
                    }
                }
            }
            else if (WorldGrid.GetCellState(camera.CameraPosition) == WorldCell.CellState.Power)
            {
                // Painting any other state over a Power cell removes one energy cell.
                energyCellCount--;
            }

            return true;
        }

        /// <summary>
        /// Applies queued removals first, disposing each removed marker, and then queued additions,
        /// and empties both queues. Running this outside any enumeration of seekers keeps that list
        /// from changing while it is walked.
        /// </summary>
        private void AddRemoveEntities()
        {
            foreach (LevelEditorMarker seeker in seekersToRemove)
            {
                seekers.Remove(seeker);
                seeker.Dispose();
            }
            seekersToRemove.Clear();

            foreach (LevelEditorMarker seeker in seekersToAdd)
            {
                seekers.Add(seeker);
            }
            seekersToAdd.Clear();
        }

        #region IGridController
        /// <summary>
        /// Accepted and ignored, since the editor has no player.
        /// </summary>
        public void SetPlayerPosition(Vector3 playerPosition)
        {

        }

        /// <summary>
        /// Forwards to the two-argument overload, which moves the lair marker.
        /// </summary>
        public void SetQueenPosition(Vector3 queenPosition)
        {
            SetQueenPosition(queenPosition, true);
        }

        /// <summary>
        /// Only the marker's position changes; the second argument is not used.
        /// </summary>
        public void SetQueenPosition(Vector3 queenPosition, bool setAsLiar)
        {
            queen.Position = queenPosition;
        }

        /// <summary>
        /// Accepted and ignored, since the editor spawns no seekers.
        /// </summary>
        public void SpawnSeeker()
        {

        }

        public bool CanAddSeekerSpawnPoint(int x, int y)
        {
            // The effective count is placed markers plus queued additions minus queued removals.
            // For example, 14 placed, 1 queued addition and 0 removals give 15, which reaches
            // MAX_SEEKERS and is refused with a hint.
            if (seekers.Count + seekersToAdd.Count - seekersToRemove.Count >= MAX_SEEKERS)
            {
                ShowHint(MAX_SEEKERS_HINT);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same effective-count cap as CanAddSeekerSpawnPoint, so it is safe to call
        /// without checking first.
        /// </summary>
        public void AddSeekerSpawnPoint(int x, int y)
        {
            if (seekers.Count + seekersToAdd.Count - seekersToRemove.Count >= MAX_SEEKERS)
            {
                ShowHint(MAX_SEEKERS_HINT);
                return;
            }

            LevelEditorMarker seeker = new LevelEditorMarker(world, this, LevelEditorMarker.MarkerType.Seeker);
            // The marker sits at the centre of its cell, and its XIndex and YIndex are what the
            // duplicate check and GetLevelData read.
            seeker.Position = WorldGrid.GetCellCentre(x, y);
            
            // The spawn cell is cleared to Empty.
            WorldGrid.SetCellState(x, y, WorldCell.CellState.Empty);

            // The marker is only queued, and it joins seekers in AddRemoveEntities.
            seekersToAdd.Add(seeker);
        }

        /// <summary>
        /// Disposes and clears only the placed markers. Queued lists are left as they are.
        /// </summary>
        public void ClearSeekerSpawnPoints()
        {
            foreach (LevelEditorMarker seeker in seekers)
            {
                seeker.Dispose();
            }
            seekers.Clear();
        }

        public void SetLevelTargets(int targetPower, int playerReviveCost)
        {
            // Both values are narrowed to bytes, so anything above 255 wraps.
            levelData.RequiredPower = (byte)targetPower;
            levelData.PlayerReviveCost = (byte)playerReviveCost;
        }

        /// <summary>
        /// Only checks the cap, showing a hint when it is reached. RegisterPowerCell is what raises
        /// the count.
        /// </summary>
        public bool CanAddPower(int x, int y)
        {
            if (energyCellCount < MAX_ENERGY)
            {
                return true;
            }

            ShowHint(MAX_ENERGY_HINT);
            
            return false;
        }

        /// <summary>
        /// Adds one to the energy count and marks the cell as changed on the grid.
        /// </summary>
        public void RegisterPowerCell(int x, int y)
        {
            energyCellCount++;
            WorldGrid.SetCellChanged(x, y);
        }

        /// <summary>
        /// Resets the energy count to zero without changing any cells.
        /// </summary>
        public void ClearPowerCells()
        {
            energyCellCount = 0;
        }

        public void GetLairIndices(out int lairX, out int lairY)
        {
            lairX = queen.XIndex;
            lairY = queen.YIndex;
        }

        public void ReviveAll()
        {

        }

        #endregion IGridController

        /// <summary>
        /// Refills the editor's own levelData from the current grid and markers and returns that
        /// same object. Events, actions and set pieces already in it are carried over unchanged.
        /// </summary>
        public LevelData GetLevelData()
        {
            if (levelData == null)
            {
                levelData = new LevelData();
            }

            // Counts only placed markers, so the maximum number of seekers saved equals the number
            // of spawn points.
            MaxSeekerNumber = seekers.Count;

            // Cell indices and grid sizes are narrowed to bytes, so the saved form holds grids of
            // up to 255 cells in each direction.
            levelData.Lair = new CellIndexData((byte)queen.XIndex, (byte)queen.YIndex);
            levelData.MaxSeekers = (byte)MaxSeekerNumber;

            // The spawn list is replaced each time, so markers removed in the editor do not linger
            // in it.
            levelData.SeekerSpawnPoints = new List<CellIndexData>();
            foreach (LevelEditorMarker seeker in seekers)
            {
                levelData.SeekerSpawnPoints.Add(new CellIndexData((byte)seeker.XIndex, (byte)seeker.YIndex));
            }
                        
            // The grid starts all Empty and is then overwritten cell by cell. A state without a
            // case below stays Empty.
            levelData.Grid = new GridData();
            levelData.Grid.SetupNewGrid((byte)WorldGrid.Width, (byte)WorldGrid.Height, GridData.CellData.CellState.Empty);

            for (int i = 0; i < levelData.Grid.Width; ++i)
            {
                for (int j = 0; j < levelData.Grid.Height; ++j)
                {
                    switch (WorldGrid[i, j].State)
                    {
                        case WorldCell.CellState.Empty:
                            levelData.Grid[i, j].State = GridData.CellData.CellState.Empty;
                            break;
                        case WorldCell.CellState.Earth:
                            levelData.Grid[i, j].State = GridData.CellData.CellState.Earth;
                            break;
                        case WorldCell.CellState.Rock:
                            levelData.Grid[i, j].State = GridData.CellData.CellState.Rock;
                            break;
                        case WorldCell.CellState.Water:
                            levelData.Grid[i, j].State = GridData.CellData.CellState.Water;
                            break;
                        case WorldCell.CellState.Power:
                            levelData.Grid[i, j].State = GridData.CellData.CellState.Power;
                            break;
                    }
                }
            }

            // The next level's path is always cleared to an empty string.
            levelData.NextLevelInfo.FilePath = "";
            
            return (levelData);
        }

        public void MoveCameraToQueen()
        {
            // The highlight on the cell under the old camera position is cleared before the jump.
            WorldGrid.SetCellHighlighted(camera.CameraPosition, false);

            camera.X = queen.Position.X;
            camera.Z = queen.Position.Z;
        }
        
        /// <summary>
        /// Used by the menu and by UpdateState when the system guide is visible. While it is true,
        /// UpdateState runs only the menu.
        /// </summary>
        public void ShowMenu(bool show)
        {
            menuActive = show;
        }

        /// <summary>
        /// The spaces around each name keep it apart from the icons on either side of it on the
        /// page.
        /// </summary>
        private string GetLevelEditorModeString(LevelEditorMode mode)
        {
            switch (mode)
            {
                case LevelEditorMode.Cells:
                    return " World Cells ";
                case LevelEditorMode.Lair:
                    return " Queen's Lair ";
                case LevelEditorMode.Regions:
                    return " Regions ";
                case LevelEditorMode.SeekerSpawn:
                    return " Seeker Spawn Points ";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gives the name shown on brush pages. Power is shown as Energy, and an unknown state
        /// gives an empty string.
        /// </summary>
        public string GetCellStateString(WorldCell.CellState cellState)
        {
            switch (cellState)
            {
                case WorldCell.CellState.Earth:
                    return " Earth ";
                case WorldCell.CellState.Empty:
                    return " Empty ";
                case WorldCell.CellState.Power:
                    return " Energy ";
                case WorldCell.CellState.Rock:
                    return " Rock ";
                case WorldCell.CellState.Water:
                    return " Water ";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Replaces the hint text, resizes the label to fit it, and places it near the bottom
        /// centre of the title-safe area.
        /// </summary>
        private void ShowHint(string message)
        {
            hint.Text.Clear();
            hint.Text.Append(message);
            hint.CalculateFontSize();

            Rectangle titleSafeRect = new Rectangle((int)world.TitleSafeLocation.X, (int)world.TitleSafeLocation.Y, (int)world.TitleSafeSize.X, (int)world.TitleSafeSize.Y);
            // The x position is the title-safe left edge plus half its width minus a quarter of
            // the hint's width, and the y position keeps the hint's bottom at the safe area's
            // bottom. For example, with a left edge of 64, a width of 1152 and a 400-pixel hint, x
            // = 64 + 576 − 100 = 540.
            hint.Position = new Vector2(titleSafeRect.X + ((titleSafeRect.Width / 2) - hint.Width / 4.0f), titleSafeRect.Y + (titleSafeRect.Height - hint.Height));

            // A new hint during an active fade only swaps the text; the current fade carries on
            // without restarting.
            if (hintFader.Active == false)
            {
                hintFader.StartFadeUp(true);
            }
        }
    }// Class
}// Namespace
