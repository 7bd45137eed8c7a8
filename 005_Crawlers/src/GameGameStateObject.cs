/*
 * Runs one level of the crawler game and acts as the grid controller that the grid, crawlers and
 * level scripts call back into. LoadState builds the world from loaded level data or from a
 * generated dungeon. It creates the camera, player, queen, AI manager, HUD, menu and end screen,
 * turns level actions into set pieces and events, and registers console commands; UnloadState
 * releases all of these again. Each UpdateState frame either hands control to the end screen or
 * menu, or updates set pieces, events, AI, crawlers, grid and objects in a fixed order. Entities
 * added or removed during a frame wait in two queues that AddRemoveEntities applies at the end of
 * the frame. Deaths, revives and power changes are routed to named set pieces such as LevelStart,
 * PlayerDeath, LevelFailed and LevelComplete, and a list of registered power cells drives the
 * level target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TorlaVex;
using TorlaVex.Misc;
using TorlaVex.Input;

using CrawlersData;

using Crawlers.Actions;
using Crawlers.Events;
using Crawlers.SetPieces;
using Crawlers.UI;
using Crawlers.Audio;


namespace Crawlers
{
    /// <summary>
    /// game state object st start the game
    /// </summary>
    class GameGameStateObject : GridGameStateObject, IGridController
    {
        private PlayerCrawler player;
        public PlayerCrawler Player
        {
            get { return player; }
        }

        private QueenCrawler queen;
        public QueenCrawler Queen
        {
            get { return queen; }
        }

        /// <summary>
        /// Live enemy crawlers. Changes are applied only by AddRemoveEntities at the end of
        /// UpdateState, so the foreach loops over this list during a frame never see it change
        /// underneath them.
        /// </summary>
        private List<DungeonCrawler> enemyCrawlers;
        private List<DungeonObject> dungeonObjects;
        /// <summary>
        /// Pending changes for the current frame. Adding to or removing from a List while a foreach
        /// walks it throws InvalidOperationException, so every add and remove request is queued
        /// here first.
        /// </summary>
        private List<DungeonEntity> entitiesToRemove, entitiesToAdd;

        /// <summary>
        /// Cells where seekers can be revived. RandomiseSeekerSpawns shuffles their order, and
        /// usedSpawns then indexes into this shuffled list.
        /// </summary>
        private List<WorldCell> seekerSpawnPoints;
        /// <summary>
        /// Indices into seekerSpawnPoints in the order they will be handed out. ReviveSeeker puts
        /// each dequeued index back at the tail, so the indices cycle round-robin.
        /// </summary>
        private Queue<int> usedSpawns = new Queue<int>();
        /// <summary>
        /// Counts crawlers passed to AddEnemyCrawler since the level loaded. It is never
        /// decremented here, only reset in UnloadState, so SpawnSeeker caps the total number of
        /// seekers created rather than the number alive.
        /// </summary>
        private int seekerNumber;

        private int maxSeekerNumber;
        public int MaxSeekerNumber
        {
            get { return maxSeekerNumber; }
            set { maxSeekerNumber = value; }
        }

        public int SeekerSpawnPointCount
        {
            get { return seekerSpawnPoints.Count; }
        }

        /// <summary>
        /// Cells registered through RegisterPowerCell, with no duplicates. RestorePowerCell refills
        /// them in list order, and PowerConsumedByWater removes them and fails the level once the
        /// list is empty.
        /// </summary>
        private List<WorldCell> powerCells;

        #region Objects, Components etc

        private AIManager aiManager;
        private GameHUD gameHUD;

        private EventManager eventManager;
        public EventManager EventManager
        {
            get { return eventManager; }
        }

        private LevelEndScreen levelEndScreen;

        private DungeonCamera camera;

        /// <summary>
        /// The queen's PowerConsumed must reach this value for QueenConsumedPower to start
        /// LevelComplete. PowerConsumedByWater lowers it by one for each registered cell lost to
        /// water.
        /// </summary>
        private int targetPower;
        public int TargetPower
        {
            get { return targetPower; }
        }

        #endregion

        #region Level Information

        private LevelData levelData;
        public LevelData LevelData
        {
            get { return levelData; }
        }

        public string LevelFilePath { get; set; }
        /// <summary>
        /// Returns an empty string when no level data exists. A generated level gets an empty path
        /// from GetLevelData.
        /// </summary>
        public string NextLevelFilePath
        {
            get 
            {
                if (levelData != null)
                    return levelData.NextLevelInfo.FilePath;

                return "";
            }
        }
        public string LevelName { get; private set; }

        public bool StoryMode { get; set; }
        public bool LevelEditorLevel { get; set; }

        /// <summary>
        /// Static, so IDs keep counting across every load and every instance. It is never reset
        /// here, which keeps seeker death set-piece keys built from IDs distinct between levels.
        /// </summary>
        private static int ENTIY_IDS = 0;

        #endregion

        #region Flags

        /// <summary>
        /// Set when a level file path was given but loading returned null. LoadState still builds a
        /// generated dungeon, and the first UpdateState then leaves for the main menu.
        /// </summary>
        private bool levelLoadFailed;

        /// <summary>
        /// Power the queen pays to revive the player. It starts at 1, is reset through
        /// SetLevelTargets, and rises by one after each revive.
        /// </summary>
        private int playerReviveCost = 1;

        private bool menuActive;
        private InGameMenu menu;
        
        #endregion

        private MusicManager musicManager;
        public MusicManager MusicManager
        {
            get { return musicManager; }
        }

        /// <summary>
        /// all seekers that have been created and are in the game
        /// </summary>
        public List<DungeonCrawler> Seekers
        {
            get { return enemyCrawlers; }
        }

        /// <summary>
        /// Applied as the "alpha" parameter of the Draw2D effect each time Draw2DState runs. It can
        /// be changed from the console with SetAlpha2D.
        /// </summary>
        public float Alpha2D { get; set; }

        /// <summary>
        /// Create the game state object for the given world
        /// </summary>
        public GameGameStateObject(GameWorld world) : base(world)
        {
            Alpha2D = 1f;
        }

        public override void LoadState(ref STContentManager content)
        {
            // Everything below creates fresh objects on each load, pairing with UnloadState, which
            // drops them again.
            world.LoadingText2 = "";

            camera = new DungeonCamera(world, this,
                new Vector3(0, 1500, 0),
                new Vector3(0, 0, 0),
                new Vector3(0, 0, -1));

            world.Camera = camera;

            musicManager = new MusicManager(world);
            musicManager.Initialise();

            entitiesToRemove = new List<DungeonEntity>();
            entitiesToAdd = new List<DungeonEntity>();
            
            seekerSpawnPoints = new List<WorldCell>();
            usedSpawns = new Queue<int>();
            
            eventManager = new EventManager(world, this);

            dungeonObjects = new List<DungeonObject>();
            
            powerCells = new List<WorldCell>();

            levelLoadFailed = false;
            // An empty or null path skips loading, so levelData keeps whatever value it already
            // holds. After UnloadState, or on first use, that value is null and a dungeon is
            // generated.
            if (!string.IsNullOrEmpty(LevelFilePath))
            {
                world.LoadingText2 = "Loading World Data";
                if (StoryMode)
                    levelData = world.LevelManager.LoadStoryLevelData(LevelFilePath);
                else
                    levelData = world.LevelManager.LoadLevelData(LevelFilePath);

                // Only a failed load with a path given sets this flag. The level name is still
                // taken from the path.
                levelLoadFailed = (levelData == null);
                // The level paths use backslashes, which System.IO.Path reads as separators on Windows only.
                LevelName = Path.GetFileNameWithoutExtension(LevelFilePath.Replace('\\', Path.DirectorySeparatorChar));
            }
            else
            {
                LevelName = null;
            }

            world.LoadingText2 = "Creating World";

            // With no data the grid is a fixed 50×50; otherwise it uses the saved grid width and
            // height.
            if (levelData == null)
            {
                // empty level given for testing
                WorldGrid = new WorldGrid(world, this, 50, 50);
                
            }
            else
            {
                // level given, use the level data
                WorldGrid = new WorldGrid(world, this, levelData.Grid.Width, levelData.Grid.Height);
            }

            WorldGrid.HorizontalCellsToDraw = 25;
            WorldGrid.VerticalCellsToDraw = 15;
            WorldGrid.HideUndiscoveredCells = false;
            WorldGrid.TintColour = new Color(0, 150, 0);

            // World size in world units, e.g. a 50-cell-wide grid with a CellSize of 100 gives a
            // WorldWidth of 5000.
            world.WorldWidth = WorldGrid.Width * WorldGrid.CellSize;
            world.WorldHeight = WorldGrid.Height * WorldGrid.CellSize;

            world.LightSystem.AmbientLightColour = new Vector4(0.0f, 0.0f, 0.0f, 1f);

            enemyCrawlers = new List<DungeonCrawler>();

            // ai manager controls all the enemy crawlers
            aiManager = new AIManager();

            // On the very first load the player gets ID 1 and the queen ID 2. Later loads carry on
            // from the static counter.
            player = new PlayerCrawler(world, this);
            player.ID = ++ENTIY_IDS;
            aiManager.AddAgent(player, 0.02f);

            queen = new QueenCrawler(world, this);
            queen.ID = ++ENTIY_IDS;

            // Sound stays off while cells and entities are created or generated and is switched
            // back on only after the AI manager has started.
            world.SoundSystem.Enabled = false;
            
            // The generated branch calls GetLevelData only for its side effect: it fills the
            // levelData field, so later code such as UnloadState's set-piece removal has data to
            // read. The return value is dropped.
            if (levelData == null)
            {
                // no level given, generate using first-pass generation
                world.LoadingText2 = "Generating Level";
                WorldGenerator.GenerateDungeon(world, this);
                GetLevelData();
            }
            else
            {
                world.LoadingText2 = "Loading Level";
                CreateFromLevelData();
            }

            // set the camera to allow for grid movements
            camera.Y = ((float)WorldGrid.CellSize / 10f) * 150f;
            // The height set just above scales with cell size: a CellSize of 100 gives 100 / 10 ×
            // 150 = 1500, the same height the camera was built with. The camera follows the queen,
            // not the player.
            camera.FollowTarget(Queen);
            gameHUD = new GameHUD(world, this);

            menu = new InGameMenu(world, this);
            menuActive = false;
            levelEndScreen = new LevelEndScreen(world, this);

            // The AI manager starts only after the level is built, so every agent added during
            // creation or generation is already registered.
            aiManager.UpdatePerStep = 1;
            aiManager.Start(true);

            world.SoundSystem.Enabled = true;

            // Console commands must be registered before the LevelStart set piece begins.
            // RemoveConsoleCommands in UnloadState removes the same eleven names.
            AddConsoleCommands();

            // start the level start set piece
            world.StartSetPiece("LevelStart");
        }

        public override void UnloadState(ref STContentManager content)
        {
            // The AI is stopped before the crawlers it drives are disposed and nulled below.
            aiManager.Stop();

            // release the game objects, if they do not get released
            // new objects are created on every load and cause 
            // an exception
            camera = null;
            world.Camera = null;

            musicManager = null;

            entitiesToRemove = null;
            entitiesToAdd = null;
            
            eventManager = null;

            powerCells = null;

            levelLoadFailed = false;
            LevelName = null;
            // Grid, player and queen are disposed and then nulled, so nothing in this object keeps
            // them alive after unload.
            WorldGrid.Dispose();
            WorldGrid = null;
            player.Dispose();
            player = null;
            queen.Dispose();
            queen = null;
            gameHUD = null;
            menu = null;
            levelEndScreen = null;

            // Resetting the seeker count lets the next load spawn up to its own MaxSeekerNumber
            // again.
            seekerNumber = 0;
            seekerSpawnPoints.Clear();
            seekerSpawnPoints = null;
            usedSpawns = null;

            // Enemy crawlers and dungeon objects are disposed before their lists are dropped.
            // Entities still waiting in the pending queues were dropped above without being
            // disposed here.
            foreach (DungeonCrawler crawler in enemyCrawlers)
                crawler.Dispose();

            foreach (DungeonObject dObj in dungeonObjects)
                dObj.Dispose();

            enemyCrawlers = null;

            dungeonObjects.Clear();
            dungeonObjects = null;

            // remove the set pieces from the level
            if (levelData != null)
            {
                // Set pieces are removed by the keys saved in the level data, so this must run
                // before levelData is set to null a few lines below.
                foreach (SetPieceData spd in levelData.SetPieces)
                    world.RemoveSetPiece(spd.Key);
            }
            world.StopGameSetPieces();
            levelData = null;

            aiManager = null;

            world.SoundSystem.StopAllCues();
            world.LightSystem.ClearPointLights();
            world.RemoveAllTextBoxes();

            // The names removed here must match those added in AddConsoleCommands so the next
            // LoadState can register them again.
            RemoveConsoleCommands();
        }

        /// <summary>
        /// Update this game state object
        /// </summary>
        /// <param name="timeStep">Amount of time to simulate</param>
        public override void UpdateState(GameTime gameTime, float timeStep)
        {
            // The restart key is checked before anything else, so it works even when the level
            // failed to load.
            if (InputManager.WasKeyPressed(Keys.R))
            {
                // restart to test reload speed
                world.ShowGameRestart();
            }

            // A failed load skips the whole frame, including the music update below.
            if (levelLoadFailed)
            {
                world.ShowMainMenu();
                return;
            }

            // music manager always updates
            musicManager.Update(timeStep);

            // While the end screen is up it receives the whole update and nothing else in the
            // level moves.
            if (levelEndScreen.Shown)
            {
                levelEndScreen.Update(timeStep);
                return;
            }

            // start button always activates the menu
            if (ControlsManager.IsStartPressed())
                ShowMenu(!menuActive);

            // Start is read just above this check, so a press while the menu is open closes it and
            // the same frame continues with the normal update. An open menu also stops pad
            // vibration and freezes the level.
            if (menuActive)
            {
                // menu active, don't update rest of level
                InputManager.SetGamePadVibration(ControlsManager.playerIndex, 0f, 0f);
                menu.Update(timeStep);
                return;
            }

            // The guide opening forces the menu on, but this frame still runs the rest of the
            // update because there is no return here.
            if (STGuide.IsVisible)
            {
                // guide is on, we might even be using control pad!
                InputManager.SetGamePadVibration(ControlsManager.playerIndex, 0f, 0f);
                ShowMenu(true);
            }

            // Set pieces, text boxes and events update before the AI and the crawlers, so anything
            // they start or change affects movement in this same frame.
            world.UpdateSetPieces(timeStep);
            world.UpdateTextBoxes(gameTime);
            EventManager.Update(gameTime);

            // AI decisions are made before the crawlers update, so the crawlers act on this
            // frame's choices.
            aiManager.Update(timeStep);

            player.Update(gameTime);
            queen.Update(gameTime);

            // update enemy crawlers
            foreach (DungeonCrawler crawler in enemyCrawlers)
                crawler.Update(gameTime);

            WorldGrid.Update(gameTime);

            // Water deaths are checked after the grid update, so cells that flooded this frame
            // kill crawlers standing in them right away.
            CheckForEnvironmentDeaths();

            // update dungeon objects
            foreach (DungeonObject dObj in dungeonObjects)
                dObj.Update(gameTime);


            // The loop below casts each enemy crawler to SeekerCrawler. Distances use
            // GetWorldRelativePosition with the player's position, so an enemy across the world's
            // wrapping edge is measured by its near-side position.
            if (ControlsManager.useController)
            {
                // vibrate the pad based on how close the enemy is
                float playerDist2 = float.MaxValue;
                if (player.State != DungeonCrawler.CrawlerState.Dead)
                {
                    foreach (SeekerCrawler enemy in enemyCrawlers)
                    {
                        if (enemy.IsChasingPlayer)
                        {
                            float ex = enemy.X;
                            float ez = enemy.Z;

                            world.GetWorldRelativePosition(ref ex, ref ez, player.X, player.Z);

                            ex -= player.X;
                            ez -= player.Z;
                            float dist2 = ex * ex + ez * ez;

                            if (dist2 < playerDist2)
                                playerDist2 = dist2;
                        }
                    }
                }

                // Squared distance is compared with 40000 (200²). An enemy 100 units away gives
                // 10000 / 40000 = 0.25 and a vibration of 0.75. At 200 or more, or when no enemy
                // is chasing and the distance stays at float.MaxValue, the vibration is 0.
                float amount = 1f - Math.Min(playerDist2 / 40000f, 1f);
                InputManager.SetGamePadVibration(ControlsManager.playerIndex, amount, amount);
            }

            // The camera updates after the crawlers move, so it follows the queen's new position
            // this frame.
            camera.Update(gameTime);
            world.LightSystem.Update();
            gameHUD.Update(timeStep);

            // Queued adds and removes are applied last, after every loop over the entity lists has
            // finished.
            AddRemoveEntities();
        }

        /// <summary>
        /// Draw 3D stuff with this game state object
        /// </summary>
        /// <param name="timeStep">Amount of time elapsed</param>
        public override void DrawState(GameTime gameTime, float timeStep)
        {

            // Light parameters are pushed into the PointLight effect before this frame's render
            // commands are rebuilt and drawn.
            world.LightSystem.SetLightEffectParameters(world.Effects["PointLight"]);

            world.ClearRenderCommands();

            DrawDungeonEntities(gameTime);

            world.DrawAllRenderCommands();
        }

        /// <summary>
        /// Draw 2D stuff with this game state object
        /// </summary>
        /// <param name="timeStep">Amount of time elapsed</param>
        public override void Draw2DState(GameTime time, float timeStep)
        {
            // The alpha has to be set before Begin, because the effect is bound to the batch by
            // Begin.
            world.Effects["Draw2D"].Parameters["alpha"].SetValue(Alpha2D);
            world.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, world.Effects["Draw2D"]);

            // Each early return calls End first, so every Begin is matched by exactly one End.
            if (levelEndScreen.Shown)
            {
                levelEndScreen.Draw();
                world.SpriteBatch.End();
                return;
            }

            if (menuActive)
            {
                // draw the menu
                world.SpriteBatch.Draw(world.Textures["WhiteSquare"], world.ScreenRect, new Color(0f, 0f, 0f, 0.5f));
                menu.Draw();

                // no need to draw the grid, the player can't move!
                world.SpriteBatch.End();
                return;
            }

            // The order here sets the 2D layer order within the deferred batch: crawlers, objects,
            // grid, lights, text box, then the HUD on top.
            player.Draw2D();
            queen.Draw2D();

            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                crawler.Draw2D();
            }

            foreach (DungeonObject dObj in dungeonObjects)
            {
                dObj.Draw2D();
            }

            WorldGrid.Draw2D();

            world.LightSystem.Draw2D();

            world.DrawTextBox();

            gameHUD.Draw();

            world.SpriteBatch.End();
        }

        /// <summary>
        /// Each command is registered under a long name and, for the first three, a short alias.
        /// Both call the same handler.
        /// </summary>
        private void AddConsoleCommands()
        {
            world.Console.AddConsoleCommand("CellsToDraw", CellsToDraw);
            world.Console.AddConsoleCommand("ctd", CellsToDraw);
            world.Console.AddConsoleCommand("WaterFloodFreq", WaterFloodFrequency);
            world.Console.AddConsoleCommand("wff", WaterFloodFrequency);
            world.Console.AddConsoleCommand("SeekersActive", ToggleSeekerActives);
            world.Console.AddConsoleCommand("sa", ToggleSeekerActives);
            world.Console.AddConsoleCommand("AddPlayerPower", AddPlayerPower);
            world.Console.AddConsoleCommand("PowerCellNo", PowerCellNo);
            world.Console.AddConsoleCommand("SetAlpha2D", SetAlpha2D);
            world.Console.AddConsoleCommand("CellTintColour", CellTintColour);
            world.Console.AddConsoleCommand("MusicEnabled", MusicEnabled);
        }

        /// <summary>
        /// Each name and alias added in AddConsoleCommands has to be removed here, or it would
        /// still be registered when the next load adds it again.
        /// </summary>
        private void RemoveConsoleCommands()
        {
            world.Console.RemoveConsoleCommand("CellsToDraw");
            world.Console.RemoveConsoleCommand("ctd");
            world.Console.RemoveConsoleCommand("WaterFloodFreq");
            world.Console.RemoveConsoleCommand("wff");
            world.Console.RemoveConsoleCommand("SeekersActive");
            world.Console.RemoveConsoleCommand("sa");
            world.Console.RemoveConsoleCommand("AddPlayerPower");
            world.Console.RemoveConsoleCommand("PowerCellNo");
            world.Console.RemoveConsoleCommand("SetAlpha2D");
            world.Console.RemoveConsoleCommand("CellTintColour");
            world.Console.RemoveConsoleCommand("MusicEnabled");
        }

        /// <summary>
        /// Both values must parse for either to change. A value of zero or below leaves that axis
        /// as it was, e.g. "30 0" sets horizontal to 30 and keeps vertical. The current values are
        /// always printed.
        /// </summary>
        private void CellsToDraw(string[] args)
        {
            int h, v;
            if (args.Length > 1 && STTypeParser.IntTryParse(args[0], out h) && STTypeParser.IntTryParse(args[1], out v))
            {
                if (h > 0)
                    WorldGrid.HorizontalCellsToDraw = h;
                if (v > 0)
                    WorldGrid.VerticalCellsToDraw = v;
            }

            world.Console.Add(string.Format("Cells To Draw: h {0}, v {1} ",
                WorldGrid.HorizontalCellsToDraw,
                WorldGrid.VerticalCellsToDraw));
        }

        /// <summary>
        /// A missing or unparsable value leaves the frequency unchanged, and the command then just
        /// reports the current value.
        /// </summary>
        private void WaterFloodFrequency(string[] args)
        {
            float f;
            if (args.Length > 0 && STTypeParser.FloatTryParse(args[0], out f))
            {
                WorldGrid.WaterFloodFrequency = f;
            }

            world.Console.Add(string.Format("Water Flood Freq: {0}",
                WorldGrid.WaterFloodFrequency));
        }

        /// <summary>
        /// Every enemy crawler is cast to SeekerCrawler and its active flag is flipped. Arguments
        /// are ignored.
        /// </summary>
        private void ToggleSeekerActives(string[] args)
        {
            foreach (SeekerCrawler crawler in enemyCrawlers)
            {
                crawler.ToggleActive();
            }
        }

        /// <summary>
        /// With no arguments one unit of power is added. Nothing happens and nothing is printed
        /// when there is no player.
        /// </summary>
        private void AddPlayerPower(string[] args)
        {
            int power = 1;

            if (args.Length > 0)
                STTypeParser.IntTryParse(args[0], out power);

            if (player != null)
            {
                player.AddPower(power);
                world.Console.Add(string.Format("Added {0} power ", power));
            }
        }

        /// <summary>
        /// Counts Power cells on the grid itself, which can differ from the registered powerCells
        /// list. It reports 0 when there is no grid.
        /// </summary>
        private void PowerCellNo(string[] args)
        {
            int no = 0;

            if (WorldGrid != null)
                no = WorldGrid.GetCellsOfType(WorldCell.CellState.Power);

            world.Console.Add(string.Format("Power cell no: {0}", no));
        }

        /// <summary>
        /// With no argument the 2D alpha is reset to 1. The new value is also what the next
        /// Draw2DState uses.
        /// </summary>
        private void SetAlpha2D(string[] args)
        {
            float alpha = 1f;
            if (args.Length > 0)
            {
                STTypeParser.FloatTryParse(args[0], out alpha);
            }

            Alpha2D = alpha;

            world.Console.Add(string.Format("Alpha 2D: {0:F2}", alpha));
        }

        /// <summary>
        /// Components are read in order R, G, B, A, and each is read only if all the earlier ones
        /// parsed. For example, "255 0" sets R and G and keeps B and A. The byte cast keeps the low
        /// eight bits, so 300 becomes 44.
        /// </summary>
        private void CellTintColour(string[] args)
        {
            Color col = WorldGrid.TintColour;

            int val;
            if (args.Length > 0 && STTypeParser.IntTryParse(args[0], out val))
            {
                col.R = (byte)val;
                if (args.Length > 1 && STTypeParser.IntTryParse(args[1], out val))
                {
                    col.G = (byte)val;
                    if (args.Length > 2 && STTypeParser.IntTryParse(args[2], out val))
                    {
                        col.B = (byte)val;
                        if (args.Length > 3 && STTypeParser.IntTryParse(args[3], out val))
                        {
                            col.A = (byte)val;
                        }
                    }
                }
            }
            WorldGrid.TintColour = col;

            world.Console.Add(string.Format("Tint Colour: r {0}, g {1}, b {2}, a {3}",
                col.R, col.G, col.B, col.A));
        }

        /// <summary>
        /// With no argument this toggles music. With an argument, the parsed boolean is used.
        /// </summary>
        private void MusicEnabled(string[] args)
        {
            bool enabled = !musicManager.Enabled;
            if (args.Length > 0)
            {
                STTypeParser.BoolTryParse(args[0], out enabled);
            }

            musicManager.Enabled = enabled;

            world.Console.Add(string.Format("Music Enabled :{0}", enabled));
        }

        /// <summary>
        /// Add and remove entities that have been added/removed
        /// during the frame
        /// </summary>
        private void AddRemoveEntities()
        {
            // Removals run before additions, so an entity queued both ways in one frame ends up in
            // its list. Entities that are neither crawlers nor dungeon objects are ignored.
            foreach (DungeonEntity removeEntity in entitiesToRemove)
            {
                if (removeEntity is DungeonCrawler)
                {
                    enemyCrawlers.Remove((DungeonCrawler)removeEntity);
                }
                else if (removeEntity is DungeonObject)
                {
                    dungeonObjects.Remove((DungeonObject)removeEntity);
                    // The grid cell is cleared only if it still holds this same object, so a
                    // different object placed on that cell since then is left in place.
                    if (WorldGrid.PeekDungeonObject(removeEntity.XIndex, removeEntity.YIndex) == removeEntity)
                        WorldGrid.GetDungeonObject(removeEntity.XIndex, removeEntity.YIndex);
                }
            }

            entitiesToRemove.Clear();

            // Additions join the live lists here, so entities created during a frame are first
            // updated and drawn on the next frame.
            foreach (DungeonEntity addEntity in entitiesToAdd)
            {
                if (addEntity is DungeonCrawler)
                {
                    enemyCrawlers.Add((DungeonCrawler)addEntity);
                }
                else if (addEntity is DungeonObject)
                {
                    dungeonObjects.Add((DungeonObject)addEntity);
                }
            }

            entitiesToAdd.Clear();
        }

        /// <summary>
        /// Draw the dungeon entities
        /// </summary>
        public void DrawDungeonEntities(GameTime gameTime)
        {
            // The player is null-checked here but the queen is not, so the queen must exist
            // whenever this runs.
            if (player != null && player.Visible)
                player.Draw(gameTime);
            if (queen.Visible)
                queen.Draw(gameTime);

            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                if (crawler.Visible)
                    crawler.Draw(gameTime);
            }

            foreach (DungeonObject dObj in dungeonObjects)
            {
                if (dObj.Visible)
                    dObj.Draw(gameTime);
            }

            WorldGrid.Draw();
        }

        /// <summary>
        /// Create the level using the given level data
        /// </summary>
        private void CreateFromLevelData()
        {
            // set the grid cells from the level data
            WorldGenerator.SetGridFromLevelData(world, this, levelData);

            // queen is always given
            WorldGenerator.SetLair(world, this, levelData.Lair.X, levelData.Lair.Y);

            // Spawn points in the data are loaded only when the level allows at least one seeker.
            MaxSeekerNumber = levelData.MaxSeekers;
            // add spawn points from the leveldata
            if (MaxSeekerNumber > 0)
            {
                foreach (CellIndexData id in levelData.SeekerSpawnPoints)
                {
                    AddSeekerSpawnPoint(id.X, id.Y);
                }
            }

            // add any power cells using the level data
            int powerCells = this.WorldGrid.GetCellsOfType(WorldCell.CellState.Power);
            // A level saved with no power cells gets 10 random ones. The count read back from the
            // grid, not the registered powerCells list, sets the target, and the revive cost is
            // reset to 1.
            if (powerCells == 0)
            {
                WorldGenerator.AddRandomPower(world, this, 10);
                powerCells = this.WorldGrid.GetCellsOfType(WorldCell.CellState.Power);
            }

            // the target power is the number of power cells in the level,
            // and the power needed to revive the player is 1
            SetLevelTargets(powerCells, 1);

            #region Load Actions

            // load the actions from the level data
            List<GameAction> actions = new List<GameAction>();
            // Actions are appended in the same order as levelData.Actions, one per handled type.
            // The IDs stored in set pieces and events are indices into this list, and the same
            // action object can be shared by several of them.
            foreach (ActionData ad in levelData.Actions)
            {
                switch (ad.Type)
                {
                    case ActionData.ActionType.ConsoleOutput:
                        ConsoleOutputActionData cAction = (ConsoleOutputActionData)ad;
                        actions.Add(
                            new ConsoleOutputAction(world, cAction.Output));
                        break;

                    case ActionData.ActionType.TextBox:
                        // The box is a third of the screen in each direction, centred, with a 5%
                        // margin. On a 1280×720 screen that gives about 426.7×240 with margins of
                        // about 21.3×12.
                        Vector2 size = new Vector2(world.ScreenRect.Width / 3f,
                            world.ScreenRect.Height / 3f);
                        Vector2 margin = new Vector2(size.X * 0.05f, size.Y * 0.05f);

                        CrawlersTextBox textBox = new CrawlersTextBox(world,
                            world.ScreenCentre - (size / 2),
                            size);

                        textBox.Margin = margin;
                        int boxID = world.AddTextBox(textBox);

                        TextBoxActionData tbAction = (TextBoxActionData)ad;

                        TextBoxAction tbAct = new TextBoxAction(world, boxID);

                        TorlaVex.Misc.GameTextBox.PageBuilder builder = 
                            new TorlaVex.Misc.GameTextBox.PageBuilder();

                        builder.Font = world.Fonts["TextBox"];
                        builder.FontColour =
                            new Color(0.8f, 0.8f, 0.8f, 0.8f);

                        // add all the pages
                        for (int np = 0; np < tbAction.Count; np++)
                        {
                            // Each page is built to the box width minus both side margins and a
                            // tenth of the box height: about 384×24 for the 1280×720 example. The
                            // builder is cleared after each page so text does not carry over.
                            world.CreateTextBoxPages(tbAction[np].PageText, ref builder);

                            // keep each page to a tenth of the box height
                            // so we don't have to scroll 
                            textBox.AddPage(builder.BuildPage(
                                (size.X - (margin.X * 2)),
                                (size.Y * 0.10f)));

                            builder.Clear();
                        }

                        actions.Add(tbAct);
                        break;

                    case ActionData.ActionType.ChangeGrid:
                        // The saved cell state is converted with GetCellStateFromData, so a state
                        // it does not map becomes Earth.
                        ChangeGridActionData cgAction = (ChangeGridActionData)ad;
                        ChangeGridAction gridAct = new ChangeGridAction(world,
                            WorldGrid, 
                            cgAction.StartIndex.X, cgAction.StartIndex.Y, 
                            cgAction.EndIndex.X, cgAction.EndIndex.Y,
                            GetCellStateFromData(cgAction.State));
                        actions.Add(gridAct);
                        break;

                    case ActionData.ActionType.Timer:
                        TimerActionData tAction = (TimerActionData)ad;
                        TimerAction timerAct = new TimerAction(world, tAction.Time);
                        actions.Add(timerAct);
                        break;

                    case ActionData.ActionType.SetPiece:
                        SetPieceActionData spAction = (SetPieceActionData)ad;
                        SetPieceAction setterAct = new SetPieceAction(world, spAction.SetPieceKey);
                        actions.Add(setterAct);
                        break;
                }
            }

            #endregion

            #region SetPieces

            // convert set piece data into acttion sequences
            foreach (SetPieceData spd in levelData.SetPieces)
            {
                // similar to events, load the action objects references
                List<GameAction> spActions = new List<GameAction>();
                // Set-piece action IDs index the actions list built above. Each set piece is
                // registered in the world under its key, which UnloadState later uses to remove
                // it.
                foreach (ushort id in spd.Actions)
                {   
                    spActions.Add(actions[id]);
                }
                ActionSequenceSetPiece setpiece = new ActionSequenceSetPiece(world, spActions);
                world.AddSetPiece(spd.Key, setpiece);
            }

            #endregion

            #region Events

            // Events are numbered by the event manager's count at creation, cast to byte. They are
            // added in order, so each gets the next number.
            foreach (EventData ed in levelData.Events)
            {
                GameEvent gEvent = null;
                // The distance-check bit marks a distance-check event. It builds the special event
                // type only when the data object is also a DistanceCheckEventData; otherwise a
                // plain event is built and the bit adds no trigger.
                if ((ed.Triggers & EventData.TRIGGER_DISTANCE_CHECK) > 0 && ed is DistanceCheckEventData)
                {
                    // probably the most important special event
                    DistanceCheckEventData dEvent = ed as DistanceCheckEventData;

                    DistanceCheckEvent dEvt = 
                        new DistanceCheckEvent(world, EventManager, (byte)EventManager.EventCount);
                    dEvt.AddTrigger(GameEvent.EventTrigger.DistanceCheck);
                    // The squared distance is stored so later checks can compare squared lengths,
                    // e.g. a distance of 5 is stored as 25.
                    dEvt.Distance = dEvent.Distance * dEvent.Distance; // store the squared distance
                    dEvt.Crawler1 = dEvent.Crawler1;
                    dEvt.Crawler2 = dEvent.Crawler2;
                    dEvt.XIndex1 = dEvent.XIndex1;
                    dEvt.YIndex1 = dEvent.YIndex1;
                    dEvt.XIndex2 = dEvent.XIndex2;
                    dEvt.YIndex2 = dEvent.YIndex2;

                    gEvent = dEvt;
                }
                else
                {
                    // standard GameEvent with no extra stuff
                    gEvent = new GameEvent(world, EventManager, (byte)EventManager.EventCount);
                }

                // add the event's trigger
                if ((ed.Triggers & EventData.TRIGGER_LEVEL_START) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.LevelStart);
                else if ((ed.Triggers & EventData.TRIGGER_LEVEL_FAILED) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.LevelFailed);
                else if ((ed.Triggers & EventData.TRIGGER_LEVEL_COMPLETE) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.LevelCompleted);
                else if ((ed.Triggers & EventData.TRIGGER_POWER_CONSUMED) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.PowerConsumed);
                else if ((ed.Triggers & EventData.TRIGGER_PLAYER_DUG) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.PlayerDug);
                else if ((ed.Triggers & EventData.TRIGGER_PLAYER_DEATH) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.PlayerDeath);
                else if ((ed.Triggers & EventData.TRIGGER_PLAYER_COLLECTED_POWER) > 0)
                    gEvent.AddTrigger(GameEvent.EventTrigger.PlayerCollectedPower);
                
                // add all the actions
                foreach (byte ID in ed.ActionIDs)
                {
                    // Action IDs index the same actions list as the set pieces. The trigger chain
                    // just above adds at most one of its seven triggers, the first set bit in its
                    // order, so an event flagged for both level start and player death gets only
                    // LevelStart. A distance-check event keeps its DistanceCheck trigger as well.
                    gEvent.AddAction(actions[ID]);
                }

                // add it to the event manager
                EventManager.AddEvent(gEvent);
            }
            #endregion
        }

        /// <summary>
        /// Build the level data from the current state of the world
        /// </summary>
        private LevelData GetLevelData()
        {
            // Builds data from the live world, reusing an existing LevelData if there is one. The
            // result is also stored in the levelData field.
            if (levelData == null)
                levelData = new LevelData();

            // store items from the world recorded during the game
            levelData.Lair = new CellIndexData((byte)queen.XIndex, (byte)queen.YIndex);

            // Counts and indices are stored as bytes, so values above 255 keep only their low
            // eight bits.
            levelData.MaxSeekers = (byte)MaxSeekerNumber;
            levelData.SeekerSpawnPoints = new List<CellIndexData>();

            // store any alive seekers in the spawn list - much like the Queen's Lair
            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                // Spawn points are taken from the positions of crawlers currently in
                // enemyCrawlers, not from seekerSpawnPoints.
                levelData.SeekerSpawnPoints.Add(
                    new CellIndexData((byte)crawler.XIndex, (byte)crawler.YIndex));
            }
            // player is never given any data

            levelData.Grid = new GridData();
            // The new grid starts all Empty, so any cell state not matched by the switch below
            // stays Empty.
            levelData.Grid.SetupNewGrid((byte)WorldGrid.Width,
                (byte)WorldGrid.Height, GridData.CellData.CellState.Empty);

            for (int x = 0; x < levelData.Grid.Width; x++)
            {
                for (int y = 0; y < levelData.Grid.Height; y++)
                {
                    switch (WorldGrid[x, y].State)
                    {
                        // must convert WorldCell.CellState to GridData.CellData.CellState
                        case WorldCell.CellState.Empty:
                            levelData.Grid[x, y].State = GridData.CellData.CellState.Empty;
                            break;
                        case WorldCell.CellState.Earth:
                            levelData.Grid[x, y].State = GridData.CellData.CellState.Earth;
                            break;
                        case WorldCell.CellState.Rock:
                            levelData.Grid[x, y].State = GridData.CellData.CellState.Rock;
                            break;
                        case WorldCell.CellState.Water:
                            levelData.Grid[x, y].State = GridData.CellData.CellState.Water;
                            break;
                        case WorldCell.CellState.Power:
                            levelData.Grid[x, y].State = GridData.CellData.CellState.Power;
                            break;
                    }
                }
            }

            // Generated data never links to another level, which makes NextLevelFilePath return an
            // empty string.
            levelData.NextLevelInfo.FilePath = "";
            return levelData;
        }

        public WorldCell.CellState GetCellStateFromData(GridData.CellData.CellState cellState)
        {
            // Maps saved cell states to live ones case by case, the reverse of the switch in
            // GetLevelData.
            switch (cellState)
            {
                case GridData.CellData.CellState.Earth:
                    return WorldCell.CellState.Earth;
                case GridData.CellData.CellState.Empty:
                    return WorldCell.CellState.Empty;
                case GridData.CellData.CellState.Power:
                    return WorldCell.CellState.Power;
                case GridData.CellData.CellState.Rock:
                    return WorldCell.CellState.Rock;
                case GridData.CellData.CellState.Water:
                    return WorldCell.CellState.Water;
            }

            // Any state not listed above falls back to Earth.
            return WorldCell.CellState.Earth;
        }

        public void SetPlayerPosition(Vector3 playerPosition)
        {
            if (player != null)
                player.Position = playerPosition;
        }

        public void SetQueenPosition(Vector3 queenPosition)
        {
            SetQueenPosition(queenPosition, false);
        }

        public void SetQueenPosition(Vector3 queenPosition, bool setAsLiar)
        {
            if (queen != null)
            {
                // The queen's lair is moved along with her position whatever setAsLiar says.
                queen.Position = queenPosition;
                queen.SetNewLiar(queenPosition);
            }
        }

        #region IGridController members

        #region Crawlers

        /// <summary>
        /// revive the player and the queen
        /// </summary>
        public void ReviveAll()
        {
            // Both crawlers are revived where they stand, and each revive is logged to the
            // console.
            player.ReviveCrawler();
            world.Console.Add("Player Revived");
            queen.ReviveCrawler();
            world.Console.Add("Queen Revived");
        }

        public bool AddDungeonObject(DungeonObject dungeonObject)
        {
            // Uses the object's own cell indices as the placement cell.
            return AddDungeonObject(dungeonObject, dungeonObject.XIndex, dungeonObject.YIndex);
        }
        public bool AddDungeonObject(DungeonObject dungeonObject, int x, int y)
        {
            // The object is queued and given an ID only if the grid accepts it on that cell. On
            // failure it gets no ID and is not added to the object list.
            if (WorldGrid.AddDungeonObject(x, y, dungeonObject))
            {
                entitiesToAdd.Add(dungeonObject);
                dungeonObject.ID = ++ENTIY_IDS;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Snaps the object to the centre of the cell containing the position and places it there,
        /// with Y forced to 0. With a CellSize of 100, X 250 gives Floor(2.5) × 100 + 50 = 250 and
        /// index 2, and X 180 gives 150 and index 1.
        /// </summary>
        public bool AddDungeonObject(DungeonObject dungeonObject, Vector3 position)
        {

            // update the position of the dungeon object to the cell centre
            dungeonObject.X = (float)(Math.Floor(position.X / WorldGrid.CellSize) * WorldGrid.CellSize) + WorldGrid.CellSize / 2f;
            dungeonObject.Z = (float)(Math.Floor(position.Z / WorldGrid.CellSize) * WorldGrid.CellSize) + WorldGrid.CellSize / 2f;
            dungeonObject.Y = 0;
            return AddDungeonObject(dungeonObject, (int)(position.X / WorldGrid.CellSize), (int)(position.Z / WorldGrid.CellSize));
        }

        public DungeonObject GetDungeonObject(Vector3 position)
        {
            // Takes the object from the grid at that position and queues it for removal from the
            // list. A null result is passed on, and RemoveDungeonObject ignores it.
            DungeonObject dObj = WorldGrid.GetDungeonObject(position);
            RemoveDungeonObject(dObj);
            return dObj;
        }

        public bool AddDungeonObjectToGrid(DungeonObject dungeonObject)
        {
            // Places the object on the grid only. The object list is not touched, so it is neither
            // updated nor drawn here unless it is already listed.
            return WorldGrid.AddDungeonObject(dungeonObject.XIndex, dungeonObject.YIndex, dungeonObject);
        }

        public void RemoveDungeonObjectFromGrid(DungeonObject dungeonObject)
        {
            // Clears the grid slot at the object's indices. The object stays in the object list.
            WorldGrid.GetDungeonObject(dungeonObject.XIndex, dungeonObject.YIndex);
        }

        public void RemoveAllDungeonObjects()
        {
            // Only objects already in the live list are queued. Objects still waiting in
            // entitiesToAdd this frame are added at frame end.
            foreach (DungeonObject dungeonObject in dungeonObjects)
            {
                entitiesToRemove.Add(dungeonObject);
            }
        }

        public void RemoveDungeonObject(DungeonObject dungeonObject)
        {
            // Null is ignored, so callers can pass the result of a grid lookup directly.
            if (dungeonObject != null)
                entitiesToRemove.Add(dungeonObject);
        }

        public void AddDungeonEntity(DungeonEntity dungeonEntity)
        {
            // The ID is assigned when queued, before the entity reaches any live list.
            entitiesToAdd.Add(dungeonEntity);
            dungeonEntity.ID = ++ENTIY_IDS;
        }

        public void RemoveDungeonEntity(DungeonEntity dungeonEntity)
        {
            entitiesToRemove.Add(dungeonEntity);
        }

        public void AddEnemyCrawler(DungeonCrawler crawler)
        {
            // Queues the crawler, gives it an ID, counts it towards the seeker cap, and registers
            // it with the AI manager at once, a frame before it joins enemyCrawlers.
            entitiesToAdd.Add(crawler);
            crawler.ID = ++ENTIY_IDS;

            seekerNumber++;

           // add to the ai manager
           aiManager.AddAgent(crawler, 0.1f);
        }

        public void RemoveAllEnemyCrawlers()
        {
            // Iterating the live list here is allowed because RemoveEnemyCrawler only appends to
            // the removal queue.
            foreach (DungeonCrawler crawler in enemyCrawlers)
                RemoveEnemyCrawler(crawler);
        }

        public void RemoveEnemyCrawler(DungeonCrawler crawler)
        {
            entitiesToRemove.Add(crawler);
        }

        public bool CanAddSeekerSpawnPoint(int x, int y)
        {
            // Every cell is accepted as a spawn point.
            return true;
        }

        public void AddSeekerSpawnPoint(int x, int y)
        {
            // Stores the cell object itself, so a later change to that cell's state is seen by
            // ReviveSeeker.
            seekerSpawnPoints.Add(WorldGrid.GetCell(x, y));
        }

        public void ClearSeekerSpawnPoints()
        {
            seekerSpawnPoints.Clear();
        }

        private void CheckForEnvironmentDeaths()
        {
            // The player and queen are skipped once dead, so a body in water does not trigger a
            // death again each frame.
            if ((player.State != DungeonCrawler.CrawlerState.Dead) &&
                WorldGrid.GetCellState(player.Position) == WorldCell.CellState.Water)
                KillPlayer();

            if ((queen.State != DungeonCrawler.CrawlerState.Dead) &&
                WorldGrid.GetCellState(queen.Position) == WorldCell.CellState.Water)
                KillQueen();

            // Enemies are checked every frame whatever their state. KillEnemy's set-piece key
            // check keeps a crawler that stays in water from getting a second death set piece.
            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                if (WorldGrid.GetCellState(crawler.Position) == WorldCell.CellState.Water)
                {
                    KillEnemy(crawler);
                }
            }
        }

        public bool IsPlayerInArea(int x, int y, int border)
        {
            // Scans a square of side 2 × border + 1 centred on the cell, so a border of 1 checks 9
            // cells. IsPlayerInCell wraps each index, so the square continues across the grid
            // edges.
            for (int ix = x - border; ix <= x + border; ix++)
            {
                for (int iy = y - border; iy <= y + border; iy++)
                {
                    if (IsPlayerInCell(ix, iy))
                        return true;
                }
            }

            return false;
        }

        public bool IsQueenInArea(int x, int y, int border)
        {
            for (int ix = x - border; ix <= x + border; ix++)
            {
                for (int iy = y - border; iy <= y + border; iy++)
                {
                    if (IsQueenInCell(ix, iy))
                        return true;
                }
            }

            return false;
        }

        public bool IsPlayerInCell(int x, int y)
        {
            // Indices are wrapped before comparing, so a cell given as -1 matches the crawler in
            // the last column or row.
            WorldGrid.WrapIndices(ref x, ref y);

            return (player.XIndex == x && player.YIndex == y);
        }

        public bool IsPlayerInLair()
        {
            // Tests the 3×3 block around the queen's lair cell, not her current position.
            return this.IsPlayerInArea(queen.LairXIndex, queen.LairYIndex, 1);
        }

        public bool IsQueenInCell(int x, int y)
        {
            WorldGrid.WrapIndices(ref x, ref y);

            return (queen.XIndex == x && queen.YIndex == y);
        }

        public bool IsEnemyInCell(int x, int y)
        {
            DungeonCrawler dc;
            return this.IsEnemyInCell(x, y, out dc);
        }

        public bool IsEnemyInCell(Vector3 position, out DungeonCrawler enemy)
        {
            int x, y;
            // Converts the world position to cell indices, then does the same wrapped lookup as
            // the index overload.
            WorldGrid.GetIndexAtPosition(position, out x, out y);
            return IsEnemyInCell(x, y, out enemy);
        }

        public bool IsEnemyInCell(int x, int y, out DungeonCrawler enemy)
        {
            WorldGrid.WrapIndices(ref x, ref y);

            // Returns the first crawler in list order on that cell. Dead crawlers still count.
            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                if (crawler.XIndex == x && crawler.YIndex == y)
                {
                    enemy = crawler;
                    return true;
                }
            }

            enemy = null;
            return false;
        }

        public bool IsEnemyInArea(int x, int y, int border)
        {
            for (int ix = x - border; ix <= x + border; ix++)
            {
                for (int iy = y - border; iy <= y + border; iy++)
                {
                    if (IsEnemyInCell(ix, iy))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Kill the player and queen if they are in the area, and all enemy crawlers
        /// </summary>
        public void KillAllInArea(int x, int y, int border)
        {
            // The player and queen are killed only if inside the square area. The enemy loop below
            // passes every enemy crawler to KillEnemy without an area test.
            if (IsPlayerInArea(x, y, border))
                KillPlayer();

            if (IsQueenInArea(x, y, border))
                KillQueen();

            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                KillEnemy(crawler);
            }
        }

        public void GetCrawlersInPassableLineofSight(int x, int y, int maxRange, ref List<DungeonCrawler> crawlers)
        {
            // Appends to the caller's list without clearing it and skips dead crawlers.
            foreach (DungeonCrawler crawler in enemyCrawlers)
            {
                if (crawler.State != DungeonCrawler.CrawlerState.Dead &&
                    HasPassableLineofSightToCrawler(crawler, x, y, maxRange))
                {
                    crawlers.Add(crawler);
                }
            }
        }

        /// <summary>
        /// Return true if there is a clear line of sight from a crawler to the given cell
        /// </summary>
        public bool HasPassableLineofSightToCrawler(DungeonCrawler crawler, int x, int y, int maxRange)
        {
            // A cheap box test on raw index differences runs before the grid's line-of-sight walk.
            // For example, a range of 5 rejects a crawler 6 columns away without tracing.
            if (Math.Abs(crawler.XIndex - x) > maxRange)
                return false;
            if (Math.Abs(crawler.YIndex - y) > maxRange)
                return false;

            return WorldGrid.HasPassableLineOfSight(crawler.XIndex, crawler.YIndex, x, y);
        }

        public void KillPlayer()
        {
            // No dead-state check is made here; CheckForEnvironmentDeaths and KillAllInArea decide
            // when to call it.
            if (ControlsManager.useController)
                InputManager.SetGamePadVibration(ControlsManager.playerIndex, 0, 0);
            EventManager.TriggerPlayerDeath();
            world.StartSetPiece("PlayerDeath");
        }

        public void KillQueen()
        {
            // A dead queen does not start LevelFailed again.
            if (queen.State != DungeonCrawler.CrawlerState.Dead)
            {
                world.StartSetPiece("LevelFailed");
            }
        }

        public void KillAllEnemies()
        {
            foreach (DungeonCrawler crawler in enemyCrawlers)
                KillEnemy(crawler);
        }

        public void KillEnemy(DungeonCrawler crawler)
        {
            // The key is unique per crawler ID. If a death set piece already exists, its pending
            // removal is cancelled and no new one is made.
            string key = string.Format("Seeker{0}Death", crawler.ID);
            SetPiece setpiece = null;
            if (world.DoesSetPieceExist(key))
            {
                world.CancelSetPieceRemoval(key);
                return;
            }

            setpiece = new SeekerDeathSetPiece(world, this, (SeekerCrawler)crawler);
            world.AddSetPiece(key, setpiece);
            setpiece.Start();
        }

        public void SpawnSeeker()
        {
            // SpawnSeeker counts against the cap before ReviveSeeker runs, so a failed revive
            // still uses up one of the allowed seekers.
            if (seekerNumber < maxSeekerNumber)
            {
                SeekerCrawler crawler = new SeekerCrawler(world, this);
                AddEnemyCrawler(crawler);
                ReviveSeeker(crawler);
            }
        }

        /// <summary>
        /// Randomise the order of the seeker spawn list
        /// </summary>
        private void RandomiseSeekerSpawns()
        {
            // Moves the points into a new list in random pick order and enqueues 0, 1, 2 … for
            // each. With [A, B, C] picked as B, A, C, the list becomes [B, A, C] and the queue
            // holds 0, 1, 2.
            List<WorldCell> newCells = new List<WorldCell>();
            for (int i = 0, l = seekerSpawnPoints.Count; i < l; i++)
            {
                int r = STMaths.RandomInt(0, seekerSpawnPoints.Count);
                newCells.Add(seekerSpawnPoints[r]);
                usedSpawns.Enqueue(newCells.Count - 1); 
                seekerSpawnPoints.RemoveAt(r);
            }
            seekerSpawnPoints.AddRange(newCells);
        }

        public bool ReviveSeeker(SeekerCrawler seeker)
        {
            // No seeker is revived once the LevelComplete set piece is running.
            if (world.IsSetPieceActive("LevelComplete"))
                return false;

            if (seekerSpawnPoints.Count > 0)
            {
                // The queue is empty only before the first shuffle after a load, because every
                // index taken below is put straight back.
                if (usedSpawns.Count == 0)
                {
                    // all the spawn points have been used, re-randomise and 
                    // start over to prevent creature pile-ups on the same spawn point
                    RandomiseSeekerSpawns();
                }

                // The index is rotated to the back of the queue before the cell is checked, so a
                // flooded spawn point is skipped on this call and the next call tries the next
                // point.
                int index = usedSpawns.Dequeue();
                usedSpawns.Enqueue(index);

                WorldCell spawnPoint = seekerSpawnPoints[index];
                // A non-water spawn cell is cleared to Empty, so the seeker is revived at the cell
                // centre, not inside earth or rock.
                if (spawnPoint.State != WorldCell.CellState.Water)
                {
                    //revive the seeker at that spawn point
                    WorldGrid.SetCellState(spawnPoint.XIndex, spawnPoint.YIndex, WorldCell.CellState.Empty);

                    Vector3 position = Vector3.Zero;
                    WorldGrid.GetCellCentre(spawnPoint.XIndex, spawnPoint.YIndex, ref position);
                    seeker.Position = position;
                    seeker.ReviveCrawler();

                    return true;
                }
            }

            return false;
        }
        #endregion
        #region Items

        public void QueenRevivePlayer()
        {
            // With the cheat on, the cost is credited first, so the check below always passes and
            // the queen's power ends where it began.
            if (Cheats.NoDeathCost)
            {
                queen.PowerConsumed += playerReviveCost;
            }
            if (queen.PowerConsumed >= playerReviveCost)
            {
                queen.PowerConsumed -= playerReviveCost;

                for (int i = 0; i < playerReviveCost; i++)
                    RestorePowerCell();

                // Each revive costs one more than the last. With a cost of 1 and 3 consumed, the
                // queen drops to 2, one power cell is restored and the cost becomes 2. The next
                // revive takes the queen to 0, restores two cells and raises the cost to 3.
                playerReviveCost++;

                // The player reappears one cell along X from the queen, with controls and
                // visibility switched back on.
                player.Position = queen.Position + new Vector3(WorldGrid.CellSize, 0f, 0f);
                player.ReviveCrawler();

                ControlsManager.PlayerControlsActive = true;

                player.Visible = true;
                player.StartLightUp();
            }
            else
            {
                world.StartSetPiece("LevelFailed");
            }
        }

        public void QueenConsumedPower()
        {
            EventManager.TriggerPowerConsumed();

            // Compared with the live target, which can fall as water consumes registered power
            // cells.
            if (queen.PowerConsumed >= targetPower)
            {
                world.StartSetPiece("LevelComplete");
            }
        }

        public void SetLevelTargets(int targetPower, int playerReviveCost)
        {
            // Setting targets also empties the player's power.
            if (player != null)
                player.DrainAllPower();

            this.targetPower = targetPower;
            this.playerReviveCost = playerReviveCost;

        }

        public override void PowerConsumedByWater(int x, int y)
        {
            // Every matching entry is removed, and the index steps back so the entry that moves
            // into this slot is still checked. Each removal lowers the target by one: 3 registered
            // cells and a target of 3 become 2 and 2.
            for (int i = 0; i < powerCells.Count; i++)
            {
                if (powerCells[i].XIndex == x && powerCells[i].YIndex == y)
                {
                    powerCells.RemoveAt(i);
                    i--;
                    targetPower--;
                }
            }

            // check for level failiure condition
            if (powerCells.Count == 0)
                world.StartSetPiece("LevelFailed");
        }

        public void PlayerPowerDrained(int amount)
        {
            for (int i = 0; i < amount; i++)
                RestorePowerCell();
        }

        private void RestorePowerCell()
        {
            // Refills the first registered cell that is currently Empty. If none is empty, nothing
            // changes.
            for (int i = 0; i < powerCells.Count; i++)
            {
                WorldCell wc = powerCells[i];
                if (wc.State == WorldCell.CellState.Empty)
                {
                    wc.State = WorldCell.CellState.Power;
                    return;
                }
            }
        }

        public bool CanAddPower(int x, int y)
        {
            return true;
        }

        public void RegisterPowerCell(int x, int y)
        {
            // The same cell is never registered twice, so each cell counts once towards
            // PowerConsumedByWater.
            WorldCell wc = WorldGrid[x, y];
            if (!powerCells.Contains(wc))
                powerCells.Add(wc);
        }

        public void ClearPowerCells()
        {
            powerCells.Clear();
        }

        #endregion
        #region Player/Queen
        
        public void GetLairIndices(out int lairX, out int lairY)
        {
            // Returns the queen's current cell, which is not necessarily the lair cell used by
            // IsPlayerInLair.
            lairX = queen.XIndex;
            lairY = queen.YIndex;
        }

        #endregion

        public void ShowMenu(bool show)
        {
            // Opening the menu pauses all sound cues and closing it resumes them. Pad vibration is
            // stopped either way.
            menuActive = show;
            if (menuActive)
                world.SoundSystem.PauseAllCues();
            else
                world.SoundSystem.ResumeAllCues();

            InputManager.SetGamePadVibration(ControlsManager.playerIndex, 0, 0);
        }

        public void ShowLevelSummary(bool completed)
        {
            // The menu is closed first so its sound pause is undone. UpdateState and Draw2DState
            // then defer to the end screen while it is shown.
            ShowMenu(false);
            this.levelEndScreen.Show(completed);
        }

        public void ClearLevelData()
        {
            levelData = null;
        }
        #endregion

    }
}
