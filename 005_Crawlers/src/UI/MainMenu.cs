/*
 * Builds and runs the title screen and its nested submenus (level play, level editor, credits and
 * a yes/no confirmation) on one MenuControl, driven each frame by a UIController from controller
 * input. InitialiseMainMenu creates every submenu once, and lists that depend on files on disk are
 * rebuilt when their entry is chosen. Selecting an entry raises a label's ActionEnded handler,
 * which either switches the current submenu or hands control to the game world and clears the
 * active flag so Update and Draw stop. Trial state decides which main entries exist, and buying
 * the game mid-session rebuilds the whole menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using TalteNia;
using System.IO;
using TorlaVex;
using TorlaVex.Input;
using TorlaVex.Collections;
using TorlaVex.Misc;

namespace Crawlers.UI
{
    /// <summary>
    /// Holds all menu state for one GameWorld; nothing is shown until InitialiseMainMenu has built
    /// the submenus.
    /// </summary>
    class MainMenu
    {
        /// <summary>
        /// Keys that name each submenu inside the shared MenuControl; AddSubMenu, AddControl and
        /// SetCurrentMenu must all use the same string for a screen.
        /// </summary>
        private const string MAIN_MENU = "MainMenu";
        private const string CONTINUE_GAME_MENU = "ContinueGame";
        private const string PLAY_LEVEL_MENU = "PlayLevel";
        private const string CREDITS_MENU = "Credits";
        private const string LEVEL_EDITOR_MENU = "LevelEditor";
        private const string LEVEL_EDITOR_NEW_MENU = "LevelEditorNew";
        private const string LEVEL_EDITOR_EDIT_MENU = "LevelEditorEdit";
        private const string LEVEL_EDITOR_DELETE_MENU = "LevelEditorDelete";
        private const string LEVEL_EDITOR_NEW_SETNAME_MENU = "LevelEditorNewSetName";
        private const string CONFIRM_MENU = "ConfirmMenu";

        /// <summary>
        /// The world supplies fonts, screen sizes, sound, storage and level files, and it starts
        /// the game or the editor when the menu hands over control.
        /// </summary>
        private GameWorld world;
        MenuControl menu;
        UIController uiController;

        /// <summary>
        /// Kept so the text-input callback and the Create New handler can change the name, error
        /// text and Confirm enabled state after the submenu is built.
        /// </summary>
        private LabelControl levelEditorNewMenu_labelConfirm;
        private LabelControl levelEditorNewMenu_labelName;
        private LabelControl levelEditorNewMenu_labelError;

        /// <summary>
        /// The confirmation screen is built once and reused, so these labels are kept for
        /// ShowConfirmMenu to refill with new text and handlers.
        /// </summary>
        private LabelControl labelConfirmMessage;
        private LabelControl labelConfirmMessage2;
        private LabelControl labelConfirmYes;
        private LabelControl labelConfirmNo;

        /// <summary>
        /// Both map a level's display name (file name without extension, or "&lt;None&gt;") to its
        /// file location, and UpdateLevelFiles rebuilds them; menu handlers look up a path by a
        /// label's text.
        /// </summary>
        private Dictionary<string, string> stockLevels;
        private Dictionary<string, string> userLevels;

        /// <summary>
        /// When false, Update and Draw do nothing; handlers that start the game or the editor clear
        /// it, and ShowTopLevel sets it again.
        /// </summary>
        private bool active = true;
        /// <summary>
        /// Set when a level is picked on the delete screen and read later by the Yes handler of the
        /// confirmation.
        /// </summary>
        private string selectedLevelName;

        private List<PlayerProgress> saves = new List<PlayerProgress>();

        /// <summary>
        /// Starts as the proposed name and is replaced by GetFirstFree or by accepted text input;
        /// the Confirm handler passes it to the editor.
        /// </summary>
        private string newLevelName = "NewLevel";

        /// <summary>
        /// startedInTrial records trial state at the last initialisation; purchasedGame adds the
        /// thank-you label on the next rebuild.
        /// </summary>
        private bool startedInTrial;
        private bool purchasedGame;

        AsyncCallback deviceRequestCallback;

        /// <summary>
        /// Cues are fetched once in the constructor and passed by reference each time a sound
        /// plays.
        /// </summary>
        private Cue menuSelectCue;
        private Cue menuMoveCue;

        /// <summary>
        /// Only stores the world and loads the two sound cues; InitialiseMainMenu must run before
        /// Update or Draw, since the menu and controller are created there.
        /// </summary>
        public MainMenu(GameWorld world)
        {
            this.world = world;

            menuSelectCue = world.SoundSystem.GetCue("MenuSelect");
            menuMoveCue = world.SoundSystem.GetCue("MenuMove");
        }

        /// <summary>
        /// Replaces any existing MenuControl and UIController with new ones, so calling it again
        /// (as Update does after a purchase) rebuilds every screen from current trial and purchase
        /// state.
        /// </summary>
        public void InitialiseMainMenu()
        {
            menu = new MenuControl();
            uiController = new UIController(menu);

            CreateMainMenu();
            CreatePlayLevelMenu();
            CreateCreditsMenu();
            CreateLevelEditorMenu();
            CreateLevelEditorNewMenu();
            CreateLevelEditorNewSetNameMenu();
            CreateLevelEditorEditMenu();
            CreateLevelEditorDeleteMenu();
            CreateConfirmMenu();

            // Every submenu is registered by now, so the key is known to the menu.
            SetCurrentMenu(MAIN_MENU);

            menu.Refresh();

            // The paired calls run the controller's selection logic once in each direction before
            // any input arrives.
            uiController.SelectNext();
            uiController.SelectPrevious();

            // Read after the screens are built; Update compares it with the live trial state to
            // detect a purchase.
            startedInTrial = STGuide.IsTrial;
        }

        /// <summary>
        /// Per-frame input handling; it skips everything while inactive, while text input is open
        /// or while the guide overlay is visible.
        /// </summary>
        public void Update(float timeStep)
        {
            if(!active)
            {
                return;
            }

            // A session that began in trial and is no longer in trial means the game was bought:
            // the rebuild drops the trial-only entries, adds the thank-you label, and resets
            // startedInTrial to false, so this branch runs only once.
            if(startedInTrial && !STGuide.IsTrial)
            {
                purchasedGame = true;
                InitialiseMainMenu();
                return;
            }

            // While the on-screen keyboard is open the menu neither reads input nor updates, so
            // keystrokes are not taken as menu navigation.
            if (!world.IsTextInputActive())
            {
                if (STGuide.IsVisible)
                {
                    return;
                }

                if (ControlsManager.IsDownPressed())
                {
                    world.SoundSystem.PlayCue(ref menuMoveCue);
                    uiController.SelectNext();
                }

                if (ControlsManager.IsUpPressed())
                {
                    world.SoundSystem.PlayCue(ref menuMoveCue);
                    uiController.SelectPrevious();
                }

                // Press only starts the action; the handler fires on release, which is where the
                // select sound plays, so holding the button does nothing more.
                if (ControlsManager.IsActionPressed())
                {
                    uiController.ActionStart();
                }
                else if (ControlsManager.IsActionReleased())
                {
                    world.SoundSystem.PlayCue(ref menuSelectCue);
                    uiController.ActionEnd();
                }

                // Back goes to the controller's cancel path rather than to a specific handler.
                if (ControlsManager.IsBackPressed())
                {
                    world.SoundSystem.PlayCue(ref menuSelectCue);
                    uiController.CancelEnd();
                }

                // Keeps the menu within a certain speed depending on
                // how fast they have held the thumb stick
                ControlsManager.SetThumbstickRepeatInterval((1f - ControlsManager.GetMenuSpeedUpValue()) * 0.4f + 0.1f);

                menu.Update(timeStep);
            }
        }

        /// <summary>
        /// Draws with the world's shared SpriteBatch, so the caller must have begun that batch.
        /// </summary>
        public void Draw()
        {
            if (!active)
            {
                return;
            }

            menu.Draw(world.SpriteBatch);
        }

        /// <summary>
        /// Returns control to the menu after a game or editor session or after an error, always
        /// landing on the top-level screen.
        /// </summary>
        public void ShowTopLevel()
        {
            active = true;

            SetCurrentMenu(MAIN_MENU);
        }

        #region Static
        /// <summary>
        /// Static, so the trial quick-play count survives menu rebuilds and MainMenu instances for
        /// the life of the process.
        /// </summary>
        private static int quickPlays;
        #endregion

        #region General Methods
        /// <summary>
        /// Rebuilds both level maps from the level manager and returns false if anything throws,
        /// after writing the exception to the in-game console; on failure a map may be left partly
        /// filled or still hold the previous stock list.
        /// </summary>
        private bool UpdateLevelFiles()
        {
            try
            {
                userLevels = new Dictionary<string, string>();

                List<string> levelFiles = world.LevelManager.GetLevelFiles();

                foreach (string levelLocation in levelFiles)
                {
                    string name = Path.GetFileNameWithoutExtension(levelLocation);

                    if (string.IsNullOrEmpty(name))
                    {
                        name = "<None>";
                    }

                    // Dictionary.Add throws on a repeated key, so two files that share a name
                    // without extension, or two that both fall back to "<None>", end the scan
                    // through the catch below.
                    userLevels.Add(name, levelLocation);
                }

                stockLevels = new Dictionary<string, string>();

                levelFiles = world.LevelManager.GetStockLevelFiles();

                foreach (string levelLocation in levelFiles)
                {
                    string name = Path.GetFileNameWithoutExtension(levelLocation);

                    if (string.IsNullOrEmpty(name))
                    {
                        name = "<None>";
                    }

                    stockLevels.Add(name, levelLocation);
                }

                return true;
            }
            catch (Exception e)
            {
                world.Console.Add(e.ToString(), Color.Red);
            }

            return false;
        }

        /// <summary>
        /// Returns baseName if no user level has it, otherwise appends 1, 2, 3 and so on until a
        /// free name is found; with "NewLevel" and "NewLevel1" taken the result is "NewLevel2". It
        /// reloads the file list first, so the check is against disk at call time.
        /// </summary>
        private string GetFirstFree(string baseName)
        {
            UpdateLevelFiles();

            string name = baseName;
            int i = 0;

            while (userLevels.ContainsKey(name))
            {
                name = string.Format("{0}{1}", baseName, ++i);
            }

            return name;
        }

        private void SetCurrentMenu(string menuKey)
        {
            menu.SetCurrentMenu(menuKey);
        }
        #endregion

        #region Main Menu

        /// <summary>
        /// Builds the top-level list; which entries exist and which are enabled depends on
        /// STGuide.IsTrial at build time, and only controls passed to AddControl become selectable.
        /// </summary>
        private void CreateMainMenu()
        {
            AutoScrollFlowLayout layout = new AutoScrollFlowLayout();
            layout.VGap = 10;
            layout.HGap = 10;
            layout.RowWidth = 0;
            layout.ColumnHeight = 0;
            layout.FlowType = FlowLayout.Flow.Vertical;
            layout.ScrollSpeed = 6.0f;

            // The layout starts 10% across and 40% down the title-safe area; for a safe area of
            // 1152x648 at (64, 36) that is X = 115.2 + 64 = 179 and Y = 259.2 + 36 = 295 after
            // truncation.
            layout.X = (int)(world.TitleSafeSize.X * 0.1f + world.TitleSafeLocation.X);
            layout.Y = (int)(world.TitleSafeSize.Y * 0.4f + world.TitleSafeLocation.Y);

            SpriteFont font = world.Fonts["Menu"];

            LabelControl thanksLabel = null;

            // Only after a purchase detected in Update; added as a background control below, so it
            // shows but cannot be selected.
            if(purchasedGame)
            {
                thanksLabel = new LabelControl();
                thanksLabel.Text.Append("Thank you for purchasing");
                thanksLabel.Font = font;
                thanksLabel.CalculateFontSize();
                // Centering uses the width measured by CalculateFontSize; the fixed width and
                // height assigned afterwards do not move it.
                thanksLabel.Position = new Vector2((world.ScreenRect.Width - thanksLabel.Width) / 2.0f, world.ScreenRect.Height * 0.4f);
                thanksLabel.Width = world.ScreenRect.Width / 2;
                thanksLabel.Height = world.ScreenRect.Height / 10;
            }

            LabelControl startNewGameLabel = new LabelControl();
            startNewGameLabel.Selected = true;
            startNewGameLabel.Text.Append("Start New Game");
            startNewGameLabel.Font = font;
            startNewGameLabel.CalculateFontSize();
            startNewGameLabel.ActionEnded += MainMenu_StartNewGame;

            LabelControl purchaseGameLabel = null;

            if(STGuide.IsTrial)
            {
                purchaseGameLabel = new LabelControl();
                purchaseGameLabel.Text.Append("Purchase Game");
                purchaseGameLabel.Font = font;
                purchaseGameLabel.CalculateFontSize();
                purchaseGameLabel.ActionEnded += MainMenu_PurchaseGame;
            }

            LabelControl continueGameLabel = new LabelControl();
            continueGameLabel.DisabledTint = Color.DarkGray;
            continueGameLabel.Text.Append("Continue Game");
            continueGameLabel.Font = font;
            continueGameLabel.CalculateFontSize();
            continueGameLabel.ActionEnded += MainMenu_ContinueGame;

            LabelControl quickPlayLabel = new LabelControl();
            quickPlayLabel.Text.Append("Quick Play");

            // In trial the entry is limited to two uses: after one quick play the text reads
            // "Quick Play (1 plays remaining)" and at two uses it is disabled.
            if (STGuide.IsTrial)
            {
                quickPlayLabel.Enabled = quickPlays < 2;
                quickPlayLabel.Text = new System.Text.StringBuilder();
                quickPlayLabel.Text.Format("Quick Play ({0} plays remaining)", 2 - quickPlays);
            }

            // Selected only when enabled, so a spent trial quick play does not start out
            // highlighted.
            quickPlayLabel.Selected = quickPlayLabel.Enabled;
            quickPlayLabel.Font = font;
            quickPlayLabel.CalculateFontSize();
            quickPlayLabel.ActionEnded += MainMenu_QuickPlay;

            LabelControl playLevelLabel = new LabelControl();

            // In trial, level play and the editor stay listed but disabled, with the full-version
            // note in their text.
            if(STGuide.IsTrial)
            {
                playLevelLabel.Text.Append("Play Level (Requires full version)");
                playLevelLabel.Enabled = false;
            }
            else
            {
                playLevelLabel.Text.Append("Play Level");
            }

            playLevelLabel.Font = font;
            playLevelLabel.CalculateFontSize();
            playLevelLabel.ActionEnded += MainMenu_PlayLevel;

            LabelControl levelEditorLabel = new LabelControl();

            if(STGuide.IsTrial)
            {
                levelEditorLabel.Text.Append("Level Editor (Requires full version)");
                levelEditorLabel.Enabled = false;
            }
            else
            {
                levelEditorLabel.Text.Append("Level Editor");
            }
            
            levelEditorLabel.Font = font;
            levelEditorLabel.CalculateFontSize();
            levelEditorLabel.ActionEnded += MainMenu_LevelEditor;

            LabelControl tutorialLabel = new LabelControl();
            tutorialLabel.Text.Append("Tutorial");
            tutorialLabel.Font = font;
            tutorialLabel.CalculateFontSize();
            tutorialLabel.ActionEnded += MainMenu_Tutorial;

            LabelControl creditsLabel = new LabelControl();
            creditsLabel.Text.Append(CREDITS_MENU);
            creditsLabel.Font = font;
            creditsLabel.CalculateFontSize();
            creditsLabel.ActionEnded += MainMenu_Credits;

            LabelControl exitLabel = new LabelControl();
            exitLabel.Text.Append("Exit");
            exitLabel.Font = font;
            exitLabel.CalculateFontSize();
            exitLabel.ActionEnded += MainMenu_Exit;

            // Order of AddControl calls is the on-screen order; the purchase entry only goes in
            // during trial, where it is created.
            menu.AddSubMenu(MAIN_MENU);

            if(STGuide.IsTrial)
            {
                menu.AddControl(MAIN_MENU, purchaseGameLabel);
            }

            menu.AddControl(MAIN_MENU, quickPlayLabel);
            menu.AddControl(MAIN_MENU, playLevelLabel);
            menu.AddControl(MAIN_MENU, levelEditorLabel);
            menu.AddControl(MAIN_MENU, tutorialLabel);
            menu.AddControl(MAIN_MENU, creditsLabel);
            menu.AddControl(MAIN_MENU, exitLabel);

            if(purchasedGame)
            {
                menu.AddBackgroundControl(MAIN_MENU, thanksLabel);
            }

            menu.SetLayout(layout);
        }

        /// <summary>
        /// Creates fresh progress named with the current time and picks the first save slot that no
        /// existing save uses, then starts that progress's next level if it has one.
        /// </summary>
        private void MainMenu_StartNewGame(object sender, EventArgs args)
        {
            active = false;

            PlayerProgress progress = new PlayerProgress(world, DateTime.Now.ToString());
            string saveLocation;

            // Failure to list saves aborts the new game and returns to the top level, which also
            // restores the active flag cleared above.
            try
            {
                saves = world.LevelManager.GetPlayerSaves();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                world.Console.Add("Failed to create new player progress", Color.Red);

                ShowTopLevel();
                
                return;
            }

            int i = 0;

            // Tries "Saves\Save 1.sav", "Saves\Save 2.sav" and so on; with slots 1 and 2 taken the
            // new game gets "Saves\Save 3.sav".
            do
            {
                saveLocation = string.Format("Saves\\Save {0}.sav", ++i);
            }
            while (CollectionUtil.Find(saves, delegate(PlayerProgress x) { return x.SaveLocation == saveLocation; }) != null);

            progress.SaveLocation = saveLocation;

            world.PlayerProgress = progress;

            // With no next level nothing is shown, although active has already been cleared.
            if (!String.IsNullOrEmpty(progress.NextLevel))
            {
                world.ShowGame(progress.NextLevel, true);
            }
        }

        /// <summary>
        /// The guard stops the purchase screen once the game is already full version.
        /// </summary>
        private void MainMenu_PurchaseGame(object sender, EventArgs args)
        {
            if(STGuide.IsTrial == false)
            {
                return;
            }

            STGuide.ShowGamePurchase(world, ControlsManager.playerIndex);
        }

        private void MainMenu_ContinueGame(object sender, EventArgs args)
        {
            PopulateContinueGameMenu();

            SetCurrentMenu(CONTINUE_GAME_MENU);
        }

        /// <summary>
        /// Counts the play before starting, so the count includes the current one.
        /// </summary>
        private void MainMenu_QuickPlay(object sender, EventArgs args)
        {
            quickPlays++;
            active = false;

            world.ShowGame();
        }

        /// <summary>
        /// Storage is requested first; when no device is present yet the request completes later
        /// and the menu stays where it is.
        /// </summary>
        private void MainMenu_PlayLevel(object sender, EventArgs args)
        {
            //Make sure this calls the if it does not have a storage device
            world.RequestStorageDevice();

            //The above RequestStorageDevice's callback won't get called immediately
            if (!world.StorageManager.HasStorageDevice)
            {
                return;
            }

            // The list is rebuilt from disk on each visit, so levels created or deleted since show
            // up.
            PopulatePlayLevelMenu();

            SetCurrentMenu(PLAY_LEVEL_MENU);
        }

        private void MainMenu_LevelEditor(object sender, EventArgs args)
        {
            SetCurrentMenu(LEVEL_EDITOR_MENU);
        }

        /// <summary>
        /// Starts the tutorial by its level name, with the same true flag as stock levels.
        /// </summary>
        private void MainMenu_Tutorial(object sender, EventArgs args)
        {
            active = false;

            world.ShowGame("A Light Start", true);
        }

        private void MainMenu_Credits(object sender, EventArgs args)
        {
            SetCurrentMenu(CREDITS_MENU);
        }

        private void MainMenu_Exit(object sender, EventArgs args)
        {
            world.Exit();
        }

        #endregion

        #region Continue Game menu

        /// <summary>
        /// Builds the empty continue screen with a centred title; the save entries are added by
        /// PopulateContinueGameMenu.
        /// </summary>
        private void CreateContinueGameMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Text.Append("Continue game");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, menu.GetLayout().Y);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            menu.AddSubMenu(CONTINUE_GAME_MENU);
            menu.AddBackgroundControl(CONTINUE_GAME_MENU, titleLabel);
        }

        /// <summary>
        /// Clears the screen and rebuilds it with Back first, then one entry per save; on a load
        /// error only Back remains.
        /// </summary>
        private void PopulateContinueGameMenu()
        {
            menu.RemoveAllControls(CONTINUE_GAME_MENU);

            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += ContinueGameMenu_Back;

            menu.AddControl(CONTINUE_GAME_MENU, backLabel);

            try
            {
                saves = world.LevelManager.GetPlayerSaves();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                world.Console.Add("Error retrieving player saves", Color.Red);

                //Like if there's no way of getting the files, then there's no point 
                //of decorating the menu.
                return;
            }

            foreach (PlayerProgress progress in saves)
            {
                LabelControl newLevel = new LabelControl();
                // Each entry shows the save file's name and the progress name, such as "Save 3:
                // name"; the PlayerProgress is stored in Tag for the handler.
                newLevel.Text.Format("{0}: {1}", Path.GetFileNameWithoutExtension(progress.SaveLocation), progress.Name);
                newLevel.Font = font;
                newLevel.CalculateFontSize();
                newLevel.Tag = progress;
                newLevel.ActionEnded += ContinueGameMenu_Save;

                menu.AddControl(CONTINUE_GAME_MENU, newLevel);
            }
        }

        private void ContinueGameMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(MAIN_MENU);
        }

        /// <summary>
        /// Reads the PlayerProgress back from the sender's Tag, makes it current and starts its
        /// next level if one is set.
        /// </summary>
        private void ContinueGameMenu_Save(object sender, EventArgs args)
        {
            LabelControl label = sender as LabelControl;

            PlayerProgress progress = label.Tag as PlayerProgress;
            world.PlayerProgress = progress;

            if (!string.IsNullOrEmpty(progress.NextLevel))
            {
                world.ShowGame(progress.NextLevel, true);
            }
        }

        #endregion

        #region Play Level
        /// <summary>
        /// Registers the play-level screen with a centred title; PopulatePlayLevelMenu fills in the
        /// level entries on each visit.
        /// </summary>
        private void CreatePlayLevelMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Text.Append("Play Level");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, menu.GetLayout().Y);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            menu.AddSubMenu(PLAY_LEVEL_MENU);
            menu.AddBackgroundControl(PLAY_LEVEL_MENU, titleLabel);
        }

        /// <summary>
        /// Lists Back, then user levels, then stock levels; stock entries are tinted purple and use
        /// a separate handler because they resolve their path from stockLevels.
        /// </summary>
        private void PopulatePlayLevelMenu()
        {
            menu.RemoveAllControls(PLAY_LEVEL_MENU);

            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.Cancel = true;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += PlayLevelMenu_Back;

            menu.AddControl(PLAY_LEVEL_MENU, backLabel);

            // Refreshes both maps; if it fails the loops below use whatever the maps hold.
            UpdateLevelFiles();

            foreach (KeyValuePair<string, string> kvp in userLevels)
            {
                LabelControl newLevel = new LabelControl();

                string name = kvp.Key;

                // Keys are already non-empty, since UpdateLevelFiles replaces empty names with
                // "<None>"; this keeps label text equal to the key so the lookup in the handler
                // finds it.
                if (string.IsNullOrEmpty(kvp.Key))
                {
                    name = "<None>";
                }

                newLevel.Text.Append(name);
                newLevel.Font = font;
                newLevel.CalculateFontSize();
                newLevel.ActionEnded += PlayLevelMenu_Level;

                menu.AddControl(PLAY_LEVEL_MENU, newLevel);
            }

            foreach (KeyValuePair<string, string> kvp in stockLevels)
            {
                LabelControl newLevel = new LabelControl();

                string name = kvp.Key;

                if (string.IsNullOrEmpty(kvp.Key))
                {
                    name = "<None>";
                }

                newLevel.Text.Append(name);
                newLevel.Font = font;
                newLevel.EnabledTint = Color.Purple;
                newLevel.CalculateFontSize();
                newLevel.ActionEnded += PlayLevelMenu_StockLevel;

                menu.AddControl(PLAY_LEVEL_MENU, newLevel);
            }
        }

        private void PlayLevelMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(MAIN_MENU);
        }

        /// <summary>
        /// Re-checks storage, then resolves the path from the selected label's text and starts the
        /// user level with the flag false.
        /// </summary>
        private void PlayLevelMenu_Level(object sender, EventArgs args)
        {
            //Make sure this calls the if it does not have a storage device
            world.RequestStorageDevice();

            //The above RequestStorageDevice's callback won't get called immediately
            if (!world.StorageManager.HasStorageDevice)
            {
                ShowTopLevel();

                return;
            }

            active = false;

            // The label text is the dictionary key, so the lookup depends on userLevels not having
            // changed since the list was built.
            string levelLocation = userLevels[(sender as LabelControl).Text.ToString()];

            world.ShowGame(levelLocation, false);
        }

        /// <summary>
        /// Same as the user-level handler, but the path comes from stockLevels and the game starts
        /// with the flag true.
        /// </summary>
        private void PlayLevelMenu_StockLevel(object sender, EventArgs args)
        {
            //Make sure this calls the if it does not have a storage device
            world.RequestStorageDevice();

            //The above RequestStorageDevice's callback won't get called immediately
            if (!world.StorageManager.HasStorageDevice)
            {
                ShowTopLevel();

                return;
            }

            active = false;

            string levelLocation = stockLevels[(sender as LabelControl).Text.ToString()];

            world.ShowGame(levelLocation, true);
        }
        #endregion

        #region Credits
        /// <summary>
        /// Builds the credits screen: a centred title as background and a Back entry that returns
        /// to the top level.
        /// </summary>
        private void CreateCreditsMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Text.Append("Created by Jordan Avery Blake");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, menu.GetLayout().Y);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.Cancel = true;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += CreditsMenu_Back;

            menu.AddControl(CREDITS_MENU, backLabel);

            menu.AddSubMenu(CREDITS_MENU);
            menu.AddControl(CREDITS_MENU, backLabel);
            menu.AddBackgroundControl(CREDITS_MENU, titleLabel);
        }

        private void CreditsMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(MAIN_MENU);
        }
        #endregion

        #region Level Editor Menu

        /// <summary>
        /// Builds the editor hub with Back first and selected, then Create New, Edit and Delete,
        /// each leading to its own screen.
        /// </summary>
        private void CreateLevelEditorMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Cancel = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += LevelEditorMenu_Back;

            LabelControl createNewLabel = new LabelControl();
            createNewLabel.DisabledTint = Color.DarkGray;
            createNewLabel.Text.Append("Create New");
            createNewLabel.Font = font;
            createNewLabel.CalculateFontSize();
            createNewLabel.ActionEnded += LevelEditorMenu_CreateNew;

            LabelControl editLabel = new LabelControl();
            editLabel.DisabledTint = Color.DarkGray;
            editLabel.Text.Append("Edit");
            editLabel.Font = font;
            editLabel.CalculateFontSize();
            editLabel.ActionEnded += LevelEditorMenu_Edit;

            LabelControl deleteLabel = new LabelControl();
            deleteLabel.DisabledTint = Color.DarkGray;
            deleteLabel.Text.Append("Delete");
            deleteLabel.Font = font;
            deleteLabel.CalculateFontSize();
            deleteLabel.ActionEnded += LevelEditorMenu_Delete;

            menu.AddSubMenu(LEVEL_EDITOR_MENU);
            menu.AddControl(LEVEL_EDITOR_MENU, backLabel);
            menu.AddControl(LEVEL_EDITOR_MENU, createNewLabel);
            menu.AddControl(LEVEL_EDITOR_MENU, editLabel);
            menu.AddControl(LEVEL_EDITOR_MENU, deleteLabel);
        }

        private void LevelEditorMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(MAIN_MENU);
        }

        private void LevelEditorMenu_CreateNew(object sender, EventArgs args)
        {
            newLevelName = GetFirstFree(newLevelName);
            levelEditorNewMenu_labelName.Text.Format("Name: {0}", newLevelName);
            // The free name clears an error left from an earlier visit.
            levelEditorNewMenu_labelConfirm.Enabled = true;
            levelEditorNewMenu_labelError.Text.Clear();
            ResizeLevelEditorNewMenu();
            SetCurrentMenu(LEVEL_EDITOR_NEW_MENU);
        }

        /// <summary>
        /// The edit list is rebuilt before storage is checked; if there is no device yet the screen
        /// does not change.
        /// </summary>
        private void LevelEditorMenu_Edit(object sender, EventArgs args)
        {
            PopulateLevelEditorEditMenu();

            //Make sure this calls the if it does not have a storage device
            world.RequestStorageDevice();

            //The above RequestStorageDevice's callback won't get called immediately
            if (!world.StorageManager.HasStorageDevice)
            {
                return;
            }

            SetCurrentMenu(LEVEL_EDITOR_EDIT_MENU);
        }

        /// <summary>
        /// Same order as Edit: rebuild the delete list, request storage, and switch only when a
        /// device is present.
        /// </summary>
        private void LevelEditorMenu_Delete(object sender, EventArgs args)
        {
            PopulateLevelEditorDeleteMenu();

            //Make sure this calls the if it does not have a storage device
            world.RequestStorageDevice();

            //The above RequestStorageDevice's callback won't get called immediately
            if (!world.StorageManager.HasStorageDevice)
            {
                return;
            }

            SetCurrentMenu(LEVEL_EDITOR_DELETE_MENU);
        }
        #endregion

        #region Level Editor New Menu

        /// <summary>
        /// Builds the new-level screen once: Back, Set Name and Confirm as selectable entries, and
        /// the name and error text as background labels that later handlers update.
        /// </summary>
        private void CreateLevelEditorNewMenu()
        {
            // Reads the level files here to propose a free default name before the screen is
            // shown.
            newLevelName = GetFirstFree(newLevelName);
            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Cancel = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += LevelEditorNewMenu_Back;

            LabelControl setNameLabel = new LabelControl();
            setNameLabel.Selected = false;
            setNameLabel.Text.Append("Set Name");
            setNameLabel.Font = font;
            setNameLabel.CalculateFontSize();
            setNameLabel.ActionEnded += LevelEditorNewMenu_SetName;

            LabelControl confirmLabel = new LabelControl();
            confirmLabel.Selected = false;
            confirmLabel.DisabledTint = Color.DarkGray;
            confirmLabel.Text.Append("Confirm");
            confirmLabel.Font = font;
            confirmLabel.CalculateFontSize();
            confirmLabel.ActionEnded += LevelEditorNewMenu_Confirm;

            // Kept so validation can enable or disable Confirm.
            levelEditorNewMenu_labelConfirm = confirmLabel;

            LabelControl labelName = new LabelControl();
            labelName.Selected = false;
            labelName.Text.Format("Name: {0}", newLevelName);
            labelName.Font = font;
            labelName.Width = world.ScreenRect.Width / 2;
            labelName.Height = world.ScreenRect.Height / 10;

            levelEditorNewMenu_labelName = labelName;

            LabelControl labelError = new LabelControl();
            labelError.Selected = false;
            labelError.Text.Clear();
            labelError.Font = font;
            labelError.Width = world.ScreenRect.Width / 2;
            labelError.Height = world.ScreenRect.Height / 10;

            levelEditorNewMenu_labelError = labelError;

            // Must run after both labels are stored in their fields, since it reads them from
            // there.
            ResizeLevelEditorNewMenu();

            menu.AddSubMenu(LEVEL_EDITOR_NEW_MENU);
            menu.AddControl(LEVEL_EDITOR_NEW_MENU, backLabel);
            menu.AddControl(LEVEL_EDITOR_NEW_MENU, setNameLabel);
            menu.AddControl(LEVEL_EDITOR_NEW_MENU, confirmLabel);
            menu.AddBackgroundControl(LEVEL_EDITOR_NEW_MENU, labelName);
            menu.AddBackgroundControl(LEVEL_EDITOR_NEW_MENU, labelError);
        }

        private void LevelEditorNewMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(LEVEL_EDITOR_MENU);
        }

        /// <summary>
        /// Opens the on-screen keyboard with the current name and switches to the set-name screen,
        /// which Update ignores until the text-input callback switches back.
        /// </summary>
        private void LevelEditorNewMenu_SetName(object sender, EventArgs args)
        {
            InputManager.KeyboardInputCallback callback = new InputManager.KeyboardInputCallback(LevelEditorMenuNewSetName_TextInputCallback);

            world.ShowTextInput("New Level Name", "The name of the new level", newLevelName, callback);

            SetCurrentMenu(LEVEL_EDITOR_NEW_SETNAME_MENU);
        }

        /// <summary>
        /// Hands the chosen name to the world's new-level editor and stops the menu.
        /// </summary>
        private void LevelEditorNewMenu_Confirm(object sender, EventArgs args)
        {
            active = false;
            world.ShowLevelEditorNewLevel(newLevelName);
        }

        /// <summary>
        /// Re-measures both labels after their text changes and centres them horizontally, placing
        /// the name at 40% and the error at 70% of the free height; on a 720-high screen a 72-high
        /// label sits at (720 - 72) * 0.4 = 259.2.
        /// </summary>
        private void ResizeLevelEditorNewMenu()
        {
            levelEditorNewMenu_labelName.CalculateFontSize();
            levelEditorNewMenu_labelName.Position = new Vector2((world.ScreenRect.Width - levelEditorNewMenu_labelName.Width) / 2.0f, (world.ScreenRect.Height - levelEditorNewMenu_labelName.Height) * 0.4f);

            levelEditorNewMenu_labelError.CalculateFontSize();
            levelEditorNewMenu_labelError.Position = new Vector2((world.ScreenRect.Width - levelEditorNewMenu_labelError.Width) / 2.0f, (world.ScreenRect.Height - levelEditorNewMenu_labelError.Height) * 0.7f);
        }
        #endregion

        #region Level Editor New Set Name Menu
        /// <summary>
        /// Background-only screen shown while the keyboard is open; it has no selectable entries.
        /// </summary>
        private void CreateLevelEditorNewSetNameMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Selected = false;
            titleLabel.Text.Append("Please enter a name for the level");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, (world.ScreenRect.Height - titleLabel.Height) * 0.3f);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            menu.AddSubMenu(LEVEL_EDITOR_NEW_SETNAME_MENU);
            menu.AddBackgroundControl(LEVEL_EDITOR_NEW_SETNAME_MENU, titleLabel);
        }

        /// <summary>
        /// Handles text-input results: validates the name, shows the error text, and enables
        /// Confirm only for a valid, unused name.
        /// </summary>
        private void LevelEditorMenuNewSetName_TextInputCallback(string input)
        {
            // A null input returns without switching, so the set-name screen stays current.
            if (input == null)
            {
                return;
            }

            string error;

            int validationResult = ValidateLevelName(input, levelEditorNewMenu_labelName.Font, out error);

            levelEditorNewMenu_labelError.Text.Clear();
            levelEditorNewMenu_labelError.Text.Append(error);

            levelEditorNewMenu_labelConfirm.Enabled = validationResult > 0;

            // Names with bad characters (-2) are rejected and the old name kept; a duplicate (-1)
            // is still shown and stored, but Confirm stays disabled.
            if(validationResult > -2)
            {
                levelEditorNewMenu_labelName.Text.Format("Name: {0}", input);

                newLevelName = input;
            }

            ResizeLevelEditorNewMenu();

            SetCurrentMenu(LEVEL_EDITOR_NEW_MENU);
        }

        /// <summary>
        /// Returns -2 for any character that is not a letter or digit or has no glyph in the font,
        /// -1 if a user level already has the name, and 1 otherwise; "My Level" fails on the space
        /// with -2.
        /// </summary>
        private int ValidateLevelName(string name, SpriteFont font, out string error)
        {
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (!char.IsLetterOrDigit(name[i])
                    || !font.Characters.Contains(c))
                {
                    error = "Invalid characters in level name";

                    return -2;
                }
            }

            // Reloads the file list so the duplicate check sees the current disk contents.
            UpdateLevelFiles();

            if (userLevels.ContainsKey(name))
            {
                error = "Level with name already exists";

                return -1;
            }

            // Success sets an empty error, which clears the error label in the callback.
            error = "";
            return 1;
        }
        #endregion

        #region Delete Menu

        /// <summary>
        /// Registers the delete screen with a centred title; its entries come from
        /// PopulateLevelEditorDeleteMenu.
        /// </summary>
        private void CreateLevelEditorDeleteMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Text.Append("Delete Level");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, menu.GetLayout().Y);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            menu.AddSubMenu(LEVEL_EDITOR_DELETE_MENU);

            menu.AddBackgroundControl(LEVEL_EDITOR_DELETE_MENU, titleLabel);
        }

        /// <summary>
        /// Clears and refills the delete screen from disk: Back first, then one entry per user
        /// level.
        /// </summary>
        private void PopulateLevelEditorDeleteMenu()
        {
            menu.RemoveAllControls(LEVEL_EDITOR_DELETE_MENU);

            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Cancel = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.CalculateFontSize();
            backLabel.ActionEnded += LevelEditorDeleteMenu_Back;

            menu.AddControl(LEVEL_EDITOR_DELETE_MENU, backLabel);
            
            UpdateLevelFiles();

            foreach (KeyValuePair<string, string> kvp in userLevels)
            {
                LabelControl newLevel = new LabelControl();

                string name = kvp.Key;

                if (string.IsNullOrEmpty(kvp.Key))
                {
                    name = "<None>";
                }

                newLevel.Text.Append(name);
                newLevel.Font = font;
                newLevel.CalculateFontSize();
                newLevel.ActionEnded += LevelEditorDeleteMenu_Level;

                menu.AddControl(LEVEL_EDITOR_DELETE_MENU, newLevel);
            }
        }

        private void LevelEditorDeleteMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(LEVEL_EDITOR_MENU);
        }

        /// <summary>
        /// Records the chosen level, checks storage, and asks for confirmation; without a device it
        /// returns to the editor hub.
        /// </summary>
        private void LevelEditorDeleteMenu_Level(object sender, EventArgs args)
        {
            // Stored in a field because the confirmation handlers receive only the Yes or No label
            // as sender.
            selectedLevelName = ((LabelControl)sender).Text.ToString();

            world.RequestStorageDevice();
            
            if (!world.StorageManager.HasStorageDevice)
            {
                SetCurrentMenu(LEVEL_EDITOR_MENU);

                return;
            }

            ShowConfirmMenu("This level will be permantly deleted", "Are you sure you want to delete level?", new EventHandler(LevelEditorDeleteMenu_ConfirmYes), new EventHandler(LevelEditorDeleteMenu_ConfirmNo));
        }

        /// <summary>
        /// Deletes by display name, then refreshes the list so the deleted level no longer appears;
        /// on an exception it logs to the console and returns to the top level.
        /// </summary>
        private void LevelEditorDeleteMenu_ConfirmYes(object sender, EventArgs args)
        {
            try
            {
                world.LevelManager.DeleteLevelFile(selectedLevelName);

                PopulateLevelEditorDeleteMenu();
                SetCurrentMenu(LEVEL_EDITOR_DELETE_MENU);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

                ShowTopLevel();
            }
        }

        private void LevelEditorDeleteMenu_ConfirmNo(object sender, EventArgs args)
        {
            SetCurrentMenu(LEVEL_EDITOR_DELETE_MENU);
        }
        #endregion

        #region Edit Menu

        /// <summary>
        /// Registers the edit screen with a centred title; PopulateLevelEditorEditMenu adds the
        /// entries.
        /// </summary>
        private void CreateLevelEditorEditMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl titleLabel = new LabelControl();
            titleLabel.Text.Append("Edit Level");
            titleLabel.Font = font;
            titleLabel.CalculateFontSize();
            titleLabel.Position = new Vector2((world.ScreenRect.Width - titleLabel.Width) / 2.0f, menu.GetLayout().Y);
            titleLabel.Width = world.ScreenRect.Width / 2;
            titleLabel.Height = world.ScreenRect.Height / 10;

            menu.AddSubMenu(LEVEL_EDITOR_EDIT_MENU);
            menu.AddBackgroundControl(LEVEL_EDITOR_EDIT_MENU, titleLabel);
        }

        /// <summary>
        /// Rebuilds the edit screen from disk with Back first, then one entry per user level.
        /// </summary>
        private void PopulateLevelEditorEditMenu()
        {
            menu.RemoveAllControls(LEVEL_EDITOR_EDIT_MENU);

            SpriteFont font = world.Fonts["Menu"];

            LabelControl backLabel = new LabelControl();
            backLabel.Selected = true;
            backLabel.Cancel = true;
            backLabel.Text.Append("Back");
            backLabel.Font = font;
            backLabel.CalculateFontSize();
            // Clears any handlers before attaching Back's own.
            backLabel.RemoveActionEnded();
            backLabel.ActionEnded += LevelEditorEditMenu_Back;

            menu.AddControl(LEVEL_EDITOR_EDIT_MENU, backLabel);
            
            UpdateLevelFiles();

            foreach (KeyValuePair<string, string> kvp in userLevels)
            {
                LabelControl newLevel = new LabelControl();

                string name = kvp.Key;

                if (string.IsNullOrEmpty(kvp.Key))
                {
                    name = "<None>";
                }

                newLevel.Text.Append(name);
                newLevel.Font = font;
                newLevel.CalculateFontSize();
                newLevel.ActionEnded += LevelEditorEditMenu_Level;

                menu.AddControl(LEVEL_EDITOR_EDIT_MENU, newLevel);
            }
        }

        private void LevelEditorEditMenu_Back(object sender, EventArgs args)
        {
            SetCurrentMenu(LEVEL_EDITOR_MENU);
        }

        /// <summary>
        /// Resolves the selected level's path, checks storage, and opens it in the editor; the menu
        /// is cleared before the storage check.
        /// </summary>
        private void LevelEditorEditMenu_Level(object sender, EventArgs args)
        {
            active = false;

            string levelLocation = userLevels[(sender as LabelControl).Text.ToString()];

            world.RequestStorageDevice();

            if (!world.StorageManager.HasStorageDevice)
            {
                // The menu stays in use when the editor is not opened.
                active = true;
                SetCurrentMenu(LEVEL_EDITOR_MENU);

                return;
            }

            world.ShowLevelEditor(levelLocation);
        }
        #endregion

        #region Confirm Menu
        /// <summary>
        /// Builds the shared yes/no screen once with empty messages and no handlers;
        /// ShowConfirmMenu fills both in for each use.
        /// </summary>
        private void CreateConfirmMenu()
        {
            SpriteFont font = world.Fonts["Menu"];

            LabelControl yes = new LabelControl();
            yes.Selected = false;
            yes.Text.Append("Yes");
            yes.Font = font;
            yes.CalculateFontSize();

            labelConfirmYes = yes;

            LabelControl no = new LabelControl();
            // No starts selected and is the cancel entry, so Back and an immediate press both
            // decline.
            no.Selected = true;
            no.Cancel = true;
            no.Text.Append("No");
            no.Font = font;
            no.CalculateFontSize();

            labelConfirmNo = no;

            LabelControl message = new LabelControl();
            message.Text.Clear();
            message.Font = font;
            message.CalculateFontSize();

            labelConfirmMessage = message;

            LabelControl message2 = new LabelControl();
            message2.Text.Clear();
            message2.Font = font;
            message2.CalculateFontSize();

            labelConfirmMessage2 = message2;

            menu.AddSubMenu(CONFIRM_MENU);
            menu.AddControl(CONFIRM_MENU, yes);
            menu.AddControl(CONFIRM_MENU, no);
            menu.AddBackgroundControl(CONFIRM_MENU, message);
            menu.AddBackgroundControl(CONFIRM_MENU, message2);
        }

        /// <summary>
        /// Reuses the confirmation screen for any question by replacing its handlers and message
        /// text, then shows it with No selected.
        /// </summary>
        private void ShowConfirmMenu(string message, string message2, EventHandler yesHandler, EventHandler noHandler)
        {
            // Old handlers are removed first, so a Yes from an earlier question does not also run.
            labelConfirmYes.RemoveActionEnded();
            labelConfirmNo.RemoveActionEnded();

            labelConfirmYes.ActionEnded += yesHandler;
            labelConfirmNo.ActionEnded += noHandler;

            // Setting the StringBuilder length to 0 empties it before the new text is appended.
            labelConfirmMessage.Text.Length = 0;
            labelConfirmMessage.Text.Append(message);
            labelConfirmMessage.CalculateFontSize();
            labelConfirmMessage.Position = new Vector2((world.ScreenRect.Width - labelConfirmMessage.Width) / 2.0f, menu.GetLayout().Y);
            labelConfirmMessage.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage.Height = world.ScreenRect.Height / 10;
            labelConfirmMessage2.Text.Length = 0;
            labelConfirmMessage2.Text.Append(message2);
            labelConfirmMessage2.CalculateFontSize();
            // The second line sits 50 units below the first, both at the layout's top Y and
            // centred by measured width.
            labelConfirmMessage2.Position = new Vector2((world.ScreenRect.Width - labelConfirmMessage2.Width) / 2.0f, menu.GetLayout().Y + 50);
            labelConfirmMessage2.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage2.Height = world.ScreenRect.Height / 10;

            // Selection is reset on each show, since a previous use may have left Yes highlighted.
            labelConfirmNo.Selected = true;
            labelConfirmYes.Selected = false;

            SetCurrentMenu(CONFIRM_MENU);
        }


        #endregion
    }
}
