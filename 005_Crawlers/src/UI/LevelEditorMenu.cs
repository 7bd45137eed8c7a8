/*
 * Builds and drives the level editor's pause menu. Every submenu lives in one MenuControl and is
 * built once in the constructor from LabelControls whose ActionEnded handlers either switch
 * submenus by name or act on the world and the editor state object. Each frame, Update turns
 * controller input into selection, action and back calls on a UIController that wraps the same
 * menu, then updates the menu, and Draw renders it. Destructive choices go through one shared
 * confirm submenu whose Yes and No handlers and message labels ShowConfirmMenu rewrites on each
 * use. A failed save lands on an info submenu, and a missing storage device triggers a request
 * instead of a save.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TalteNia;
using TorlaVex.Misc;

namespace Crawlers.UI {
    internal class LevelEditorMenu {
        /// <summary>
        /// These submenu names are the keys passed to AddSubMenu, AddControl and SetCurrentMenu,
        /// and handlers move between submenus only by passing one of these strings.
        /// </summary>
        private const string ROOT_MENU = "RootMenu";
        private const string TOOLS_MENU = "ToolsMenu";
        private const string EVENTS_MENU = "EventsMenu";
        private const string EVENT_ACTIONS_MENU = "EventActionsMenu";
        private const string ADD_ACTION_MENU = "AddActionsMenu";
        private const string EDIT_ACTION_MENU = "EditActionsMenu";
        private const string REMOVE_ACTION_MENU = "RemoveActionsMenu";
        private const string CONFIRM_MENU = "ConfirmMenu";
        private const string INFO_MENU = "InfoMenu";

        private string errorText = "";

        GameWorld world;
        /// <summary>
        /// The editor state supplies the level name and level data when saving, and its
        /// ShowMenu(false) is how the handlers close this menu and return to editing.
        /// </summary>
        LevelEditorGameStateObject stateObject;

        /// <summary>
        /// The one MenuControl that holds every submenu; uiController wraps this same instance and
        /// receives the navigation calls from Update.
        /// </summary>
        MenuControl menu;
        UIController uiController;

        /// <summary>
        /// The confirm and info labels are kept as fields because ShowConfirmMenu and ShowInfoMenu
        /// rewrite their text, position, size and handlers each time the shared submenu is reused.
        /// </summary>
        LabelControl labelConfirmMessage;
        LabelControl labelConfirmMessage2;
        LabelControl labelConfirmYes;
        LabelControl labelConfirmNo;

        LabelControl labelInfo;

        /// <summary>
        /// Both cues are fetched once in the constructor and passed to PlayCue by reference, so
        /// PlayCue may replace the stored cue instance.
        /// </summary>
        Microsoft.Xna.Framework.Audio.Cue menuSelectCue;
        Microsoft.Xna.Framework.Audio.Cue menuMoveCue;

        public LevelEditorMenu(GameWorld world, LevelEditorGameStateObject stateObject) {
            this.world = world;
            this.stateObject = stateObject;
            this.menu = new MenuControl();
            // The controller is given the same MenuControl, so selection changes made through it
            // are what menu.Update and menu.Draw act on.
            this.uiController = new UIController(this.menu);

            this.menuSelectCue = world.SoundSystem.GetCue("MenuSelect");
            this.menuMoveCue = world.SoundSystem.GetCue("MenuMove");

            // All submenus are built before SetCurrentMenu, so the root name already exists when
            // it is selected. The confirm submenu is built last and gets no SetLayout call;
            // ShowConfirmMenu places its labels by hand instead.
            CreateRootMenu();
            CreateToolsMenu();
            CreateInfoMenu();

            CreateEventsMenu();
            CreateEventActionsMenu();
            CreateAddActionMenu();

            CreateConfirmMenu();

            menu.SetCurrentMenu(ROOT_MENU);

            menu.Refresh();
        }

        /// <summary>
        /// Input is read only while the system guide is hidden, but menu.Update still runs every
        /// frame either way.
        /// </summary>
        public void Update(float timeStep) {
            if (!STGuide.IsVisible) {
                // Down and up are tested separately rather than as else-if, so a frame that
                // reports both moves next and then previous, playing a move cue for each.
                if (ControlsManager.IsDownPressed()) {
                    world.SoundSystem.PlayCue(ref menuMoveCue);
                    uiController.SelectNext();
                } if (ControlsManager.IsUpPressed()) {
                    world.SoundSystem.PlayCue(ref menuMoveCue);
                    uiController.SelectPrevious();
                }

                // Action is split into press and release. The press calls ActionStart, and the
                // release plays the select cue and calls ActionEnd. Every label handler in this
                // class is attached to ActionEnded, which is the release side.
                if (ControlsManager.IsActionPressed()) {
                    uiController.ActionStart();
                } else if (ControlsManager.IsActionReleased()) {
                    world.SoundSystem.PlayCue(ref menuSelectCue);
                    uiController.ActionEnd();
                }

                // Back plays the select cue and calls CancelEnd. In their builders, the Back
                // labels and the confirm No are the labels given Cancel = true.
                if (ControlsManager.IsBackPressed()) {
                    world.SoundSystem.PlayCue(ref menuSelectCue);
                    uiController.CancelEnd();
                }

                // The repeat interval for held thumbstick navigation drops linearly as the
                // speed-up value rises: a value of 0 gives 1.0 * 0.4 + 0.1 = 0.5, 0.5 gives 0.3,
                // and 1 gives 0.1.
                ControlsManager.SetThumbstickRepeatInterval((1.0f - ControlsManager.GetMenuSpeedUpValue()) * 0.4f + 0.1f);
            }
            
            // Update menu system
            menu.Update(timeStep);
        }

        public void Draw() {
            menu.Draw(world.SpriteBatch);
        }

        /// <summary>
        /// Switches straight to the root submenu. The confirm labels and their handlers keep
        /// whatever they were last set to.
        /// </summary>
        public void ShowTopLevel() {
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// The root submenu is positioned inside the title-safe area rather than the full screen.
        /// With a safe size of 1152x648 at (64,36), X = (int)(115.2 + 64) = 179 and Y = (int)(259.2
        /// + 36) = 295, since the int cast truncates.
        /// </summary>
        private void CreateRootMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.TitleSafeSize.X * 0.1f + world.TitleSafeLocation.X);
            menuLayout.Y = (int)(world.TitleSafeSize.Y * 0.4f + world.TitleSafeLocation.Y);

            SpriteFont menuFont = world.Fonts["Menu"];

            LabelControl resumeButton = new LabelControl();
            // Resume is the only root item created with Selected = true, so it is the initial
            // selection.
            resumeButton.Selected = true;
            resumeButton.Text.Append("Resume");
            resumeButton.Font = menuFont;
            resumeButton.CalculateFontSize();
            resumeButton.ActionEnded += RootMenu_Resume;

            LabelControl saveAndPlayButton = new LabelControl();
            saveAndPlayButton.Text.Append("Save and Play");
            saveAndPlayButton.Font = menuFont;
            saveAndPlayButton.CalculateFontSize();
            saveAndPlayButton.ActionEnded += RootMenu_SaveAndPlay;

            LabelControl saveAndExitButton = new LabelControl();
            saveAndExitButton.Text.Append("Save and Exit");
            saveAndExitButton.Font = menuFont;
            saveAndExitButton.CalculateFontSize();
            saveAndExitButton.ActionEnded += RootMenu_SaveAndExit;

            LabelControl toolsButton = new LabelControl();
            toolsButton.Text.Append("Tools");
            toolsButton.Font = menuFont;
            toolsButton.CalculateFontSize();
            toolsButton.ActionEnded += RootMenu_Tools;

            LabelControl eventsButton = new LabelControl();
            eventsButton.Text.Append("Events");
            eventsButton.Font = menuFont;
            eventsButton.CalculateFontSize();
            eventsButton.ActionEnded += RootMenu_Events;

            LabelControl exitButton = new LabelControl();
            exitButton.Text.Append("Exit without saving");
            exitButton.Font = menuFont;
            exitButton.CalculateFontSize();
            exitButton.ActionEnded += RootMenu_Exit;

            // The add order differs from the creation order above: Tools is added second, right
            // after Resume.
            menu.AddSubMenu(ROOT_MENU);
            menu.AddControl(ROOT_MENU, resumeButton);
            menu.AddControl(ROOT_MENU, toolsButton);
            menu.AddControl(ROOT_MENU, saveAndPlayButton);
            menu.AddControl(ROOT_MENU, saveAndExitButton);
            menu.AddControl(ROOT_MENU, exitButton);

            // SetLayout is called after the submenu and its controls are added; every layout-using
            // builder here follows that order.
            menu.SetLayout(menuLayout);
        }

        /// <summary>
        /// Closes the menu through the editor state without saving and without changing the current
        /// submenu.
        /// </summary>
        private void RootMenu_Resume(object sender, System.EventArgs args) {
            stateObject.ShowMenu(false);
        }

        /// <summary>
        /// Neither save option saves here. Each only opens the confirm: Yes does the save, and No
        /// returns to root.
        /// </summary>
        private void RootMenu_SaveAndExit(object sender, System.EventArgs args) {
            ShowConfirmMenu("", "Are you sure you want to save and exit?", RootMenu_ConfirmSaveExitYes, RootMenu_ConfirmSaveNo);
        }
        
        private void RootMenu_SaveAndPlay(object sender, System.EventArgs args) {
            ShowConfirmMenu("", "Are you sure you want to save and play?", RootMenu_ConfirmSavePlayYes, RootMenu_ConfirmSaveNo);
        }

        private void RootMenu_Tools(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(TOOLS_MENU);
        }

        private void RootMenu_Events(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENTS_MENU);
        }

        private void RootMenu_Exit(object sender, System.EventArgs args) {
            // Exit names the loss of changes in the first message line, because its Yes handler
            // leaves without writing anything.
            ShowConfirmMenu("All changes will be lost", "Are you sure you want to exit?", RootMenu_ConfirmExitYes, RootMenu_ConfirmExitNo);
        }

        /// <summary>
        /// Goes to the main menu without calling the level manager, so the editor's level data is
        /// not written.
        /// </summary>
        private void RootMenu_ConfirmExitYes(object sender, System.EventArgs args) {            
            world.ShowMainMenu();
        }

        private void RootMenu_ConfirmExitNo(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// With no storage device, this requests one and returns before saving. The current submenu
        /// stays the confirm, so Yes can be chosen again afterwards. Any exception from the save or
        /// the navigation is written to the console, and the info submenu reports the failure.
        /// </summary>
        private void RootMenu_ConfirmSaveExitYes(object sender, System.EventArgs args) {
            try {
                if (!world.StorageManager.HasStorageDevice) {
                    world.RequestStorageDevice();
                    return;
                }
                
                world.LevelManager.SaveUserLevelData(stateObject.LevelName, stateObject.GetLevelData());
                world.ShowMainMenu();
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
                ShowInfoMenu("Failed to save level");
            }
        }

        /// <summary>
        /// Uses the same storage check and error path as save and exit. After saving, it opens play
        /// mode on the location the level manager returns for the same level name, so the saved
        /// data is what gets played.
        /// </summary>
        private void RootMenu_ConfirmSavePlayYes(object sender, System.EventArgs args) {
            try {
                if (!world.StorageManager.HasStorageDevice) {
                    world.RequestStorageDevice();
                    return;
                }

                world.LevelManager.SaveUserLevelData(stateObject.LevelName, stateObject.GetLevelData());
                world.ShowGameLevelEditorPlay(world.LevelManager.GetUserLevelLocation(stateObject.LevelName));
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
                ShowInfoMenu("Failed to save level");
            }
        }

        private void RootMenu_ConfirmSaveNo(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// Non-root submenus take their position from the full ScreenRect rather than the
        /// title-safe area. On 1280x720 this gives X = 128 and Y = 288.
        /// </summary>
        private void CreateToolsMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.ScreenRect.Width * 0.1f);
            menuLayout.Y = (int)(world.ScreenRect.Height * 0.4f);

            SpriteFont menuFont = world.Fonts["Menu"];

            LabelControl backButton = new LabelControl();
            // Back starts selected and is flagged Cancel, the pattern every submenu with a Back
            // item follows.
            backButton.Selected = true;
            backButton.Cancel = true;
            backButton.Text.Append("Back");
            backButton.Font = menuFont;
            backButton.CalculateFontSize();
            backButton.ActionEnded += ToolsMenu_Back;

            LabelControl randomButton = new LabelControl();
            randomButton.Selected = false;
            randomButton.Text.Append("Generate Random");
            randomButton.Font = menuFont;
            randomButton.CalculateFontSize();
            randomButton.ActionEnded += ToolsMenu_GenerateRandom;
            
            LabelControl powerButton = new LabelControl();
            powerButton.Selected = false;
            powerButton.Text.Append("Add Random Energy");
            powerButton.Font = menuFont;
            powerButton.CalculateFontSize();
            powerButton.ActionEnded += ToolsMenu_AddRandomPower;

            LabelControl addSeekersButton = new LabelControl();
            addSeekersButton.Selected = false;
            addSeekersButton.Text.Append("Add Random Seeker Spawn Points");
            addSeekersButton.Font = menuFont;
            addSeekersButton.CalculateFontSize();
            addSeekersButton.ActionEnded += ToolsMenu_AddRandomSeekerSpawnPoints;

            LabelControl removeSeekersButton = new LabelControl();
            removeSeekersButton.Selected = false;
            removeSeekersButton.Text.Append("Remove Seeker Spawn Points");
            removeSeekersButton.Font = menuFont;
            removeSeekersButton.CalculateFontSize();
            removeSeekersButton.ActionEnded += ToolsMenu_ClearSeekerSpawnPoints;

            menu.AddSubMenu(TOOLS_MENU);
            menu.AddControl(TOOLS_MENU, backButton);
            menu.AddControl(TOOLS_MENU, randomButton);
            menu.AddControl(TOOLS_MENU, powerButton);
            menu.AddControl(TOOLS_MENU, addSeekersButton);
            menu.AddControl(TOOLS_MENU, removeSeekersButton);

            menu.SetLayout(menuLayout);
        }

        private void ToolsMenu_Back(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// Random generation overwrites the current level, so it goes through the confirm. No
        /// returns to Tools rather than root.
        /// </summary>
        private void ToolsMenu_GenerateRandom(object sender, System.EventArgs args) {
            ShowConfirmMenu("This will overwrite current level", "Would you still like to proceed?", ToolsMenu_GenerateRandom_ConfirmYes, ToolsMenu_GenerateRandom_ConfirmNo);
        }
        
        private void ToolsMenu_AddRandomPower(object sender, System.EventArgs args) {
            // Adds energy with an argument of 10 and closes the menu at once, with no confirm
            // step.
            WorldGenerator.AddRandomPower(world, stateObject, 10);
            stateObject.ShowMenu(false);
        }

        private void ToolsMenu_AddRandomSeekerSpawnPoints(object sender, System.EventArgs args) {
            // Sound is disabled only for the duration of the generator call, which is passed a
            // count argument of 4, and is enabled again before the menu closes.
            world.SoundSystem.Enabled = false;
            WorldGenerator.AddRandomSeekerSpawns(world, stateObject, 4);
            world.SoundSystem.Enabled = true;
            stateObject.ShowMenu(false);
        }

        private void ToolsMenu_ClearSeekerSpawnPoints(object sender, System.EventArgs args) {
            // Clears the spawn points through the editor state and closes the menu, with no
            // confirm step.
            stateObject.ClearSeekerSpawnPoints();
            stateObject.ShowMenu(false);
        }

        private void ToolsMenu_GenerateRandom_ConfirmYes(object sender, System.EventArgs args) {
            // Sound is off only while the dungeon is generated. Root is made current before the
            // menu closes, so reopening it does not land on the confirm. The camera then moves to
            // the queen in the generated level.
            world.SoundSystem.Enabled = false;
            WorldGenerator.GenerateDungeon(world, stateObject);
            world.SoundSystem.Enabled = true;
            menu.SetCurrentMenu(ROOT_MENU);
            stateObject.MoveCameraToQueen();
            stateObject.ShowMenu(false);
        }

        private void ToolsMenu_GenerateRandom_ConfirmNo(object sender, System.EventArgs args) {
            // Returning to Tools, not root, keeps the user where the Generate Random choice was
            // made.
            menu.SetCurrentMenu(TOOLS_MENU);
        }

        private void CreateEventsMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            // The events submenu holds Back plus one label for each level or player event, and
            // each of those labels leads to the event actions submenu.
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.ScreenRect.Width * 0.1f);
            menuLayout.Y = (int)(world.ScreenRect.Height * 0.4f);

            SpriteFont menuFont = world.Fonts["Menu"];

            LabelControl backButton = new LabelControl();
            backButton.Selected = true;
            backButton.Cancel = true;
            backButton.Text.Append("Back");
            backButton.Font = menuFont;
            backButton.CalculateFontSize();
            backButton.ActionEnded += EventsMenu_Back;

            LabelControl levelStartButton = new LabelControl();
            levelStartButton.Selected = false;
            levelStartButton.Text.Append("Level Start");
            levelStartButton.Font = menuFont;
            levelStartButton.CalculateFontSize();
            levelStartButton.ActionEnded += EventsMenu_LevelStart;

            LabelControl levelCompletedButton = new LabelControl();
            levelCompletedButton.Selected = false;
            levelCompletedButton.Text.Append("Level Completed");
            levelCompletedButton.Font = menuFont;
            levelCompletedButton.CalculateFontSize();
            levelCompletedButton.ActionEnded += EventsMenu_LevelCompleted;

            LabelControl levelFailedButton = new LabelControl();
            levelFailedButton.Selected = false;
            levelFailedButton.Text.Append("Level Failed");
            levelFailedButton.Font = menuFont;
            levelFailedButton.CalculateFontSize();
            levelFailedButton.ActionEnded += EventsMenu_LevelFailed;

            LabelControl powerConsumedButton = new LabelControl();
            powerConsumedButton.Selected = false;
            powerConsumedButton.Text.Append("Energy Consumed");
            powerConsumedButton.Font = menuFont;
            powerConsumedButton.CalculateFontSize();
            powerConsumedButton.ActionEnded += EventsMenu_PowerConsumed;

            LabelControl playerDeathButton = new LabelControl();
            playerDeathButton.Selected = false;
            playerDeathButton.Text.Append("Player Death");
            playerDeathButton.Font = menuFont;
            playerDeathButton.CalculateFontSize();
            playerDeathButton.ActionEnded += EventsMenu_PlayerDeath;

            LabelControl playerCollectedPowerButton = new LabelControl();
            playerCollectedPowerButton.Selected = false;
            playerCollectedPowerButton.Text.Append("Player Collected Energy");
            playerCollectedPowerButton.Font = menuFont;
            playerCollectedPowerButton.CalculateFontSize();
            playerCollectedPowerButton.ActionEnded += EventsMenu_PlayerCollectedPower;

            LabelControl playerDugButton = new LabelControl();
            playerDugButton.Selected = false;
            playerDugButton.Text.Append("Player Dug");
            playerDugButton.Font = menuFont;
            playerDugButton.CalculateFontSize();
            playerDugButton.ActionEnded += EventsMenu_PlayerDug;

            LabelControl distanceCheckButton = new LabelControl();
            distanceCheckButton.Selected = false;
            distanceCheckButton.Text.Append("Distance Check");
            distanceCheckButton.Font = menuFont;
            distanceCheckButton.CalculateFontSize();
            distanceCheckButton.ActionEnded += EventsMenu_DistanceCheck;

            // The events submenu is registered and laid out like the others, and the events
            // handlers below show it by name.
            menu.AddSubMenu(EVENTS_MENU);
            menu.AddControl(EVENTS_MENU, backButton);
            menu.AddControl(EVENTS_MENU, levelStartButton);
            menu.AddControl(EVENTS_MENU, levelCompletedButton);
            menu.AddControl(EVENTS_MENU, levelFailedButton);
            menu.AddControl(EVENTS_MENU, powerConsumedButton);
            menu.AddControl(EVENTS_MENU, playerDeathButton);
            menu.AddControl(EVENTS_MENU, playerCollectedPowerButton);
            menu.AddControl(EVENTS_MENU, playerDugButton);
            menu.AddControl(EVENTS_MENU, distanceCheckButton);

            menu.SetLayout(menuLayout);
        }


        // Event handlers

        private void EventsMenu_Back(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// Each of the eight event handlers below switches to the same actions submenu and records
        /// nothing about which event was chosen, so the actions submenu is identical whichever
        /// event led to it.
        /// </summary>
        private void EventsMenu_LevelStart(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_LevelCompleted(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_LevelFailed(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_PowerConsumed(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_PlayerDeath(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_PlayerCollectedPower(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_PlayerDug(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        private void EventsMenu_DistanceCheck(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        // Event actions menu

        private void CreateEventActionsMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.ScreenRect.Width * 0.1f);
            menuLayout.Y = (int)(world.ScreenRect.Height * 0.4f);

            SpriteFont menuFont = world.Fonts["Menu"];

            // Back is selected first and flagged Cancel here too; its handler goes up one level to
            // events, not to root.
            LabelControl backButton = new LabelControl();
            backButton.Selected = true;
            backButton.Cancel = true;
            backButton.Text.Append("Back");
            backButton.Font = menuFont;
            backButton.CalculateFontSize();
            backButton.ActionEnded += EventActionsMenu_Back;

            LabelControl addActionButton = new LabelControl();
            addActionButton.Selected = false;
            addActionButton.Text.Append("Add Action");
            addActionButton.Font = menuFont;
            addActionButton.CalculateFontSize();
            addActionButton.ActionEnded += EventActionsMenu_AddAction;

            LabelControl editActionButton = new LabelControl();
            editActionButton.Selected = false;
            editActionButton.Text.Append("Edit Action");
            editActionButton.Font = menuFont;
            editActionButton.CalculateFontSize();
            editActionButton.ActionEnded += EventActionsMenu_EditAction;

            LabelControl removeActionButton = new LabelControl();
            removeActionButton.Selected = false;
            removeActionButton.Text.Append("Remove Action");
            removeActionButton.Font = menuFont;
            removeActionButton.CalculateFontSize();
            removeActionButton.ActionEnded += EventActionsMenu_RemoveAction;

            // The submenu holds Back, Add, Edit and Remove in that order, with Back as the initial
            // selection.
            menu.AddSubMenu(EVENT_ACTIONS_MENU);
            menu.AddControl(EVENT_ACTIONS_MENU, backButton);
            menu.AddControl(EVENT_ACTIONS_MENU, addActionButton);
            menu.AddControl(EVENT_ACTIONS_MENU, editActionButton);
            menu.AddControl(EVENT_ACTIONS_MENU, removeActionButton);

            menu.SetLayout(menuLayout);
        }

        private void EventActionsMenu_Back(object sender, System.EventArgs args) {
            // Returns one level up to the events submenu.
            menu.SetCurrentMenu(EVENTS_MENU);
        }

        private void EventActionsMenu_AddAction(object sender, System.EventArgs args) {
            // Add, edit and remove each switch by name to a separate submenu constant.
            menu.SetCurrentMenu(ADD_ACTION_MENU);
        }

        private void EventActionsMenu_EditAction(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(EDIT_ACTION_MENU);
        }
        
        private void EventActionsMenu_RemoveAction(object sender, System.EventArgs args) {
            menu.SetCurrentMenu(REMOVE_ACTION_MENU);
        }

        // Event actions menu > Add action menu

        private void CreateAddActionMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.ScreenRect.Width * 0.1f);
            menuLayout.Y = (int)(world.ScreenRect.Height * 0.4f);

            SpriteFont menuFont = world.Fonts["Menu"];

            // Back is the Cancel item and the initial selection, and it returns to the event
            // actions submenu.
            LabelControl backButton = new LabelControl();
            backButton.Selected = true;
            backButton.Cancel = true;
            backButton.Text.Append("Back");
            backButton.Font = menuFont;
            backButton.CalculateFontSize();
            backButton.ActionEnded += AddActionMenu_Back;

            LabelControl triggerTimerButton = new LabelControl();
            triggerTimerButton.Text.Append("Timer");
            triggerTimerButton.Font = menuFont;
            triggerTimerButton.CalculateFontSize();

            // The submenu is registered with Back and the Timer label only.
            menu.AddSubMenu(ADD_ACTION_MENU);
            menu.AddControl(ADD_ACTION_MENU, backButton);
            menu.AddControl(ADD_ACTION_MENU, triggerTimerButton);
            
            menu.SetLayout(menuLayout);
        }

        private void AddActionMenu_Back(object sender, System.EventArgs args) {
            // Goes one level up to the event actions submenu rather than to root.
            menu.SetCurrentMenu(EVENT_ACTIONS_MENU);
        }

        // Info menu

        private void CreateInfoMenu() {
            // Menu Layout
            AutoScrollFlowLayout menuLayout = new AutoScrollFlowLayout();
            menuLayout.VGap = 10;
            menuLayout.HGap = 10;
            menuLayout.RowWidth = 0;
            menuLayout.ColumnHeight = 0;
            menuLayout.FlowType = FlowLayout.Flow.Vertical;
            menuLayout.ScrollSpeed = 6.0f;
            menuLayout.X = (int)(world.ScreenRect.Width * 0.1f);
            menuLayout.Y = (int)(world.ScreenRect.Height * 0.4f);

            SpriteFont menuFont = world.Fonts["Menu"];

            // Back is the only label added with AddControl here. The message label goes in through
            // AddBackgroundControl, starts with empty text and is filled later by ShowInfoMenu.
            LabelControl backButton = new LabelControl();
            backButton.Selected = true;
            backButton.Cancel = true;
            backButton.Text.Append("Back");
            backButton.Font = menuFont;
            backButton.CalculateFontSize();
            backButton.ActionEnded += InfoMenu_Back;

            LabelControl infoBackground = new LabelControl();
            infoBackground.Text.Clear();
            infoBackground.Font = menuFont;
            infoBackground.CalculateFontSize();
            // Kept so ShowInfoMenu can rewrite this label's text and geometry on each use.
            labelInfo = infoBackground;

            menu.AddSubMenu(INFO_MENU);
            menu.AddControl(INFO_MENU, backButton);
            menu.AddBackgroundControl(INFO_MENU, infoBackground);

            menu.SetLayout(menuLayout);
        }

        private void InfoMenu_Back(object sender, System.EventArgs args) {
            // Info Back always returns to root, whichever handler showed the message.
            menu.SetCurrentMenu(ROOT_MENU);
        }

        /// <summary>
        /// Order matters here. The text is replaced and measured first, X centres the label using
        /// that measured width, and only then is Width overwritten with half the screen. For
        /// example, on a 1280x720 screen a 400-pixel text gives X = (1280 - 400) / 2 = 440, then
        /// Width = 640 and Height = 72. Y is taken from the layout returned by menu.GetLayout.
        /// </summary>
        private void ShowInfoMenu(string info) {
            // Setting Length to 0 empties the existing buffer, so the new message replaces the old
            // one instead of being appended to it.
            labelInfo.Text.Length = 0;
            labelInfo.Text.Append(info);
            labelInfo.CalculateFontSize();
            labelInfo.Position = new Vector2((world.ScreenRect.Width - labelInfo.Width)/2.0f, menu.GetLayout().Y);
            labelInfo.Width = world.ScreenRect.Width / 2;
            labelInfo.Height = world.ScreenRect.Height / 10;
            menu.SetCurrentMenu(INFO_MENU);
        }

        // Confirm menu

        private void CreateConfirmMenu() {
            // Yes and No are created with no ActionEnded handlers; ShowConfirmMenu attaches them
            // per use. No is the initial selection and the Cancel item, and the two message labels
            // start empty as background controls.
            SpriteFont menuFont = world.Fonts["Menu"];

            LabelControl yesButton = new LabelControl();
            yesButton.Selected = false;
            yesButton.Text.Append("Yes");
            yesButton.Font = menuFont;
            yesButton.CalculateFontSize();
            labelConfirmYes = yesButton;

            LabelControl noButton = new LabelControl();
            noButton.Selected = true;
            noButton.Cancel = true;
            noButton.Text.Append("No");
            noButton.Font = menuFont;
            noButton.CalculateFontSize();
            labelConfirmNo = noButton;

            LabelControl confirmMessageLabel = new LabelControl();
            confirmMessageLabel.Text.Clear();
            confirmMessageLabel.Font = menuFont;
            confirmMessageLabel.CalculateFontSize();
            labelConfirmMessage = confirmMessageLabel;

            LabelControl confirmMessageLabel2 = new LabelControl();
            confirmMessageLabel2.Text.Clear();
            confirmMessageLabel2.Font = menuFont;
            confirmMessageLabel2.CalculateFontSize();
            labelConfirmMessage2 = confirmMessageLabel2;

            // The submenu is registered with its two choices and two message lines, and this
            // builder never calls SetLayout.
            menu.AddSubMenu(CONFIRM_MENU);
            menu.AddControl(CONFIRM_MENU, yesButton);
            menu.AddControl(CONFIRM_MENU, noButton);
            menu.AddBackgroundControl(CONFIRM_MENU, confirmMessageLabel);
            menu.AddBackgroundControl(CONFIRM_MENU, confirmMessageLabel2);
        }

        /// <summary>
        /// The Yes and No labels are shared by every confirm, and += adds a handler rather than
        /// replacing one, so RemoveActionEnded is called on both labels before the caller's
        /// handlers are attached.
        /// </summary>
        private void ShowConfirmMenu(string message, string message2, EventHandler yesHandler, EventHandler noHandler) {
            labelConfirmYes.RemoveActionEnded();
            labelConfirmNo.RemoveActionEnded();
            labelConfirmYes.ActionEnded += yesHandler;
            labelConfirmNo.ActionEnded += noHandler;

            labelConfirmMessage.Text.Length = 0;
            labelConfirmMessage.Text.Append(message);
            labelConfirmMessage.CalculateFontSize();
            // Each message is centred from its freshly measured width before Width is overwritten
            // with half the screen. The first line sits at the layout's Y and the second 50 pixels
            // below it. The save prompts pass an empty first message, which leaves only the second
            // line with text.
            labelConfirmMessage.Position = new Vector2((world.ScreenRect.Width - labelConfirmMessage.Width)/2.0f, menu.GetLayout().Y);
            labelConfirmMessage.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage.Height = world.ScreenRect.Height / 10;

            labelConfirmMessage2.Text.Length = 0;
            labelConfirmMessage2.Text.Append(message2);
            labelConfirmMessage2.CalculateFontSize();
            labelConfirmMessage2.Position = new Vector2((world.ScreenRect.Width - labelConfirmMessage2.Width) / 2.0f, menu.GetLayout().Y + 50);
            labelConfirmMessage2.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage2.Height = world.ScreenRect.Height / 10;

            // Selection is reset on every call, so each confirm opens on No whatever was chosen
            // the last time.
            labelConfirmNo.Selected = true;
            labelConfirmYes.Selected = false;
            menu.SetCurrentMenu(CONFIRM_MENU);
        }
    }
}
