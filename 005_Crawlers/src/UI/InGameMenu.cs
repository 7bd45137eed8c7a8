/*
 * Runs the pause menu shown during play. It has a root list of Resume, Restart and Exit, plus one
 * Yes/No confirmation screen that Restart and Exit both reuse. The constructor builds both
 * sub-menus on one MenuControl and opens the root. Update turns controller input into selection
 * moves, action start/end and cancel on the UIController, and plays the move and select cues. It
 * skips input while the guide is visible but always advances the menu. ShowConfirmMenu rewires the
 * Yes and No handlers and message text each time, so the confirm screen's effect depends on which
 * root item opened it.
 */
using TorlaVex.Misc;

namespace Crawlers.UI
{
    internal class InGameMenu
    {
        /// <summary>
        /// Sub-menu keys. Each string must match between AddSubMenu, AddControl and SetCurrentMenu.
        /// </summary>
        private const string ROOT_MENU = "RootMenu";
        private const string CONFIRM_MENU = "ConfirmMenu";

        private GameWorld world;
        private GameGameStateObject stateObject;
        private TalteNia.MenuControl menu;
        private TalteNia.UIController uiController;
        private TalteNia.LabelControl labelConfirmMessage;
        private TalteNia.LabelControl labelConfirmMessage2;
        private TalteNia.LabelControl labelConfirmYes;
        private TalteNia.LabelControl labelConfirmNo;
        /// <summary>
        /// The menu cues are fetched once and replayed by ref on every input that uses them.
        /// </summary>
        private Microsoft.Xna.Framework.Audio.Cue menuSelectCue;
        private Microsoft.Xna.Framework.Audio.Cue menuMoveCue;

        //--------------------------------------------------------------------------
        public InGameMenu(GameWorld world, GameGameStateObject stateObject)
        {
            this.world = world;
            this.stateObject = stateObject;

            //Setup the menu
            menu = new TalteNia.MenuControl();
            // The controller applies selection moves and actions to this menu.
            uiController = new TalteNia.UIController(menu);

            //Create the menu structure
            menuSelectCue = world.SoundSystem.GetCue("MenuSelect");
            menuMoveCue = world.SoundSystem.GetCue("MenuMove");
            CreateRootMenu();
            CreateConfirmMenu();
            // The root menu is made current only after both sub-menus exist, and Refresh runs
            // after that.
            menu.SetCurrentMenu(ROOT_MENU);

            //Refresh the menu and layout
            menu.Refresh();
        }

        //--------------------------------------------------------------------------
        public void Update(float timeStep)
        {
            //If the STGuide is active don't update the menu
            if (!TorlaVex.Misc.STGuide.IsVisible)
            {
                //Move down
                if (ControlsManager.IsDownPressed())
                {
                      // Down and up are checked separately, so pressing both in one frame moves
                      // next and then previous.
                      world.SoundSystem.PlayCue(ref menuMoveCue);
                      uiController.SelectNext();

                }

                //Move up
                if (ControlsManager.IsUpPressed())
                {
                      world.SoundSystem.PlayCue(ref menuMoveCue);
                      uiController.SelectPrevious();

                }

                //Select
                if (ControlsManager.IsActionPressed())
                {
                    //Menu control
                    uiController.ActionStart();
                }
                else if (ControlsManager.IsActionReleased())
                {
                    //Menu control
                      world.SoundSystem.PlayCue(ref menuSelectCue);
                    uiController.ActionEnd();
                }

                //Cancel
                if (ControlsManager.IsBackPressed())
                {
                    //Menu control
                      world.SoundSystem.PlayCue(ref menuSelectCue);
                    // Back plays the select cue and ends a cancel directly, with no start call
                    // first. On the confirm screen, the No label is the one flagged Cancel.
                    uiController.CancelEnd();
                }

                // Keep thumbstick repeat interval synced with the animation speed.
                //(can't scroll too fast
                ControlsManager.SetThumbstickRepeatInterval((1.0f - ControlsManager.GetMenuSpeedUpValue()) * 0.4f + 0.1f);
            }

            //Update the menu
            menu.Update(timeStep);
        }

        //--------------------------------------------------------------------------
        public void Draw()
        {
            menu.Draw(world.SpriteBatch);
        }

        //--------------------------------------------------------------------------
        public void ShowTopLevel()
        {
            // Returns to the root list, leaving any confirm screen that was open.
            menu.SetCurrentMenu(ROOT_MENU);
        }

        //--------------------------------------------------------------------------
        private void CreateRootMenu()
        {
            //Menu layout
            TalteNia.AutoScrollFlowLayout rootMenuLayout = new TalteNia.AutoScrollFlowLayout();
            rootMenuLayout.VGap = 10;
            rootMenuLayout.HGap = 10;
            rootMenuLayout.RowWidth = 0;
            rootMenuLayout.ColumnHeight = 0;
            rootMenuLayout.FlowType = TalteNia.FlowLayout.Flow.Vertical;
            rootMenuLayout.ScrollSpeed = 6;
            // Example: a title-safe area at (64, 36) sized 1152 by 648 places the list at X 179
            // and Y 295, which is 10% across and 40% down the safe area.
            rootMenuLayout.X = (int)(world.TitleSafeSize.X * 0.1f + world.TitleSafeLocation.X);
            rootMenuLayout.Y = (int)(world.TitleSafeSize.Y * 0.4f + world.TitleSafeLocation.Y);

            //Menu controls
            Microsoft.Xna.Framework.Graphics.SpriteFont font = world.Fonts["Menu"];

            //Resume!
            TalteNia.LabelControl rootMenuResume = new TalteNia.LabelControl();
            // Resume is the only root item created selected.
            rootMenuResume.Selected = true;
            rootMenuResume.Text.Append("Resume");
            rootMenuResume.Font = font;
            rootMenuResume.CalculateFontSize();
            rootMenuResume.ActionEnded += RootMenu_Resume;

            //Restart...
            TalteNia.LabelControl rootMenuRestart = new TalteNia.LabelControl();
            rootMenuRestart.Text.Append("Restart");
            rootMenuRestart.Font = font;
            rootMenuRestart.CalculateFontSize();
            rootMenuRestart.ActionEnded += RootMenu_Restart;

            //Exit...
            TalteNia.LabelControl rootMenuExit = new TalteNia.LabelControl();
            rootMenuExit.Text.Append("Exit");
            rootMenuExit.Font = font;
            rootMenuExit.CalculateFontSize();
            rootMenuExit.ActionEnded += RootMenu_Exit;

            //Add menu items
            menu.AddSubMenu(ROOT_MENU);
            menu.AddControl(ROOT_MENU, rootMenuResume);
            menu.AddControl(ROOT_MENU, rootMenuRestart);
            menu.AddControl(ROOT_MENU, rootMenuExit);
            menu.SetLayout(rootMenuLayout);
        }

        //--------------------------------------------------------------------------
        private void RootMenu_Resume(object sender, System.EventArgs args)
        {
            //Return control
            stateObject.ShowMenu(false);
        }

        //--------------------------------------------------------------------------
        private void RootMenu_Exit(object sender, System.EventArgs args)
        {
            //Show the exit menu
            ShowConfirmMenu("", "Are you sure you want to exit?", RootMenu_ConfirmExitYes, RootMenu_ConfirmExitNo);
        }

        //--------------------------------------------------------------------------
        private void RootMenu_ConfirmExitYes(object sender, System.EventArgs args)
        {
            // The quit is reported to the stats tracker before either exit path runs.
            world.StatsTracker.LevelQuit();

            //Do we need to return to the level editor?
            if (stateObject.LevelEditorLevel)
            {
                // A level launched from the editor returns to the editor with its file path; any
                // other level returns to the main menu.
                world.ShowLevelEditor(stateObject.LevelFilePath);
            }
            else
            {
                world.ShowMainMenu();
            }
        }

        //--------------------------------------------------------------------------
        private void RootMenu_ConfirmExitNo(object sender, System.EventArgs args)
        {
            //Back to the main menu
            menu.SetCurrentMenu(ROOT_MENU);
        }

        //--------------------------------------------------------------------------
        private void RootMenu_Restart(object sender, System.EventArgs args)
        {
            //Show the restart menu
            ShowConfirmMenu("", "Are you sure you want to restart?", RootMenu_ConfirmRestartYes, RootMenu_ConfirmRestartNo);
        }

        //--------------------------------------------------------------------------
        private void RootMenu_ConfirmRestartYes(object sender, System.EventArgs args)
        {
            //Restart the game
            world.ShowGameRestart();
        }

        //--------------------------------------------------------------------------
        private void RootMenu_ConfirmRestartNo(object sender, System.EventArgs args)
        {
            //Back to the main menu
            menu.SetCurrentMenu(ROOT_MENU);
        }

        //--------------------------------------------------------------------------
        private void CreateConfirmMenu()
        {
            Microsoft.Xna.Framework.Graphics.SpriteFont font = world.Fonts["Menu"];

            //Create the confirm menu
            TalteNia.LabelControl yesLabel = new TalteNia.LabelControl();
            // Yes is created unselected and No selected, so the confirm screen starts on No;
            // ShowConfirmMenu restores this every time.
            yesLabel.Selected = false;
            yesLabel.Text.Append("Yes");
            yesLabel.Font = font;
            yesLabel.CalculateFontSize();

            //Save this
            labelConfirmYes = yesLabel;

            TalteNia.LabelControl noLabel = new TalteNia.LabelControl();
            noLabel.Selected = true;
            // No is marked as the cancel control of the confirm screen.
            noLabel.Cancel = true;
            noLabel.Text.Append("No");
            noLabel.Font = font;
            noLabel.CalculateFontSize();

            //Save this
            labelConfirmNo = noLabel;

            // The message labels start empty; ShowConfirmMenu fills and positions them before the
            // screen is shown.
            TalteNia.LabelControl confirmMessageLabel = new TalteNia.LabelControl();
            confirmMessageLabel.Text.Clear();
            confirmMessageLabel.Font = font;
            confirmMessageLabel.CalculateFontSize();

            //Save this
            labelConfirmMessage = confirmMessageLabel;

            TalteNia.LabelControl confirmMessage2Label = new TalteNia.LabelControl();
            confirmMessage2Label.Text.Clear();
            confirmMessage2Label.Font = font;
            confirmMessage2Label.CalculateFontSize();

            //Save this
            labelConfirmMessage2 = confirmMessage2Label;

            //Add menu items
            menu.AddSubMenu(CONFIRM_MENU);
            menu.AddControl(CONFIRM_MENU, yesLabel);
            menu.AddControl(CONFIRM_MENU, noLabel);
            // The message labels go in through AddBackgroundControl, kept apart from the Yes and
            // No controls added with AddControl.
            menu.AddBackgroundControl(CONFIRM_MENU, confirmMessageLabel);
            menu.AddBackgroundControl(CONFIRM_MENU, confirmMessage2Label);
        }

        //--------------------------------------------------------------------------
        private void ShowConfirmMenu(string message, string message2, System.EventHandler yesHandler, System.EventHandler noHandler)
        {
            //Remove the existing events
            labelConfirmYes.RemoveActionEnded();
            // Old handlers are removed first. Without clearing, += would add to the earlier
            // handlers, and Yes could run both the exit and restart handlers.
            labelConfirmNo.RemoveActionEnded();

            //Wire up the new events
            labelConfirmYes.ActionEnded += yesHandler;
            labelConfirmNo.ActionEnded += noHandler;

            //Set the message
            labelConfirmMessage.Text.Length = 0;
            labelConfirmMessage.Text.Append(message);
            labelConfirmMessage.CalculateFontSize();
            // X is centred using the label's Width as it stands here, before the next line sets
            // Width to half the screen. For example, a screen 1280 wide and a Width of 400 give X
            // = 440, and Width then becomes 640.
            labelConfirmMessage.Position = new Microsoft.Xna.Framework.Vector2((world.ScreenRect.Width - labelConfirmMessage.Width) / 2.0f, menu.GetLayout().Y);
            labelConfirmMessage.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage.Height = world.ScreenRect.Height / 10;

            labelConfirmMessage2.Text.Length = 0;
            labelConfirmMessage2.Text.Append(message2);
            labelConfirmMessage2.CalculateFontSize();
            // The second message sits 50 units below the first, whose Y is the root layout's Y.
            labelConfirmMessage2.Position = new Microsoft.Xna.Framework.Vector2((world.ScreenRect.Width - labelConfirmMessage2.Width) / 2.0f, menu.GetLayout().Y + 50);
            labelConfirmMessage2.Width = world.ScreenRect.Width / 2;
            labelConfirmMessage2.Height = world.ScreenRect.Height / 10;

            //Select the correct option
            labelConfirmNo.Selected = true;
            labelConfirmYes.Selected = false;

            //And show the confirm menu
            menu.SetCurrentMenu(CONFIRM_MENU);
        }
    }
}
