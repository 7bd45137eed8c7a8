/*
 * End-of-level overlay. Show(completed) builds the title and stats labels, records the pass or
 * fail in the StatsTracker and, in trial mode, also builds a purchase page, then resets the step
 * flags. While shown, Update waits for input whenever the guide is not visible: an action press
 * moves to the next user level, the level editor or the main menu. In trial mode the presses first
 * step through the purchase page, and cancel returns to the main menu. Draw dims the screen and
 * draws either the purchase page or the stats, so Show must run before Draw.
 */
using System.Linq;
using System.Text;
using TalteNia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TorlaVex.Misc;

namespace Crawlers.UI
{
    class LevelEndScreen
    {
        private const string MAIN_MENU = "MainMenu";

        GameWorld world;
        GameGameStateObject stateObject;

        /// <summary>
        /// Set by the first action press, once the stats have been acknowledged.
        /// </summary>
        bool statsShown = false;

        /// <summary>
        /// showPurchase is true while the purchase page is on screen. purchaseShown becomes true
        /// once that page has been left after the purchase prompt, so the next action press goes to
        /// the main menu.
        /// </summary>
        bool showPurchase = false;
        bool purchaseShown = false;

        public bool Shown { get; private set; }
        public bool Completed { get; private set; }

        LabelControl labelTitle;

        Control rootControl;

        Control purchaseControl;

        public LevelEndScreen(GameWorld world, GameGameStateObject stateObject)
        {
            this.world = world;
            this.stateObject = stateObject;
        }

        public void Update(float timeStep)
        {
            if (!Shown)
                return;

            // No input is handled while the guide overlay is visible.
            if (STGuide.IsVisible)
                return;

            if (STGuide.IsTrial)
            {
                // After the stats step, purchaseShown is set only once showPurchase has been
                // cleared by a successful purchase prompt.
                if (!showPurchase && statsShown)
                    purchaseShown = true;
            }

            // In trial mode cancel leaves for the main menu at any step.
            if (STGuide.IsTrial && ControlsManager.IsCancelPressed())
            {
                world.ShowMainMenu();
                return;
            }

            //only continue if action is pressed and the guide isn't showing
            if (ControlsManager.IsActionPressed())
            {
                if (STGuide.IsTrial && showPurchase)
                {
                    // showPurchase is cleared only if the prompt call returns true; otherwise the
                    // page stays and flow falls out of the if without navigating.
                    if (STGuide.ShowGamePurchase(world, ControlsManager.playerIndex)) //async
                    {
                        showPurchase = false;
                        return;
                    }
                }
                else
                {
                    if (STGuide.IsTrial && purchaseShown)
                    {
                        world.ShowMainMenu();
                        return;
                    }

                    // Trial sequence: the first press sets statsShown and shows the purchase page;
                    // the second press opens the purchase prompt; after a true return, the next
                    // Update sets purchaseShown and the following press goes to the main menu.
                    statsShown = true;

                    if (STGuide.IsTrial)
                    {
                        showPurchase = true;

                        return;
                    }


                    // Outside trial mode the first action press navigates at once, and only a
                    // completed level may continue to a next level.
                    if (Completed)
                    {
                        //check if we did a user level with a next level
                        if (stateObject.LevelData != null)
                        {
                            // A non-empty next-level path loads that user level; otherwise the
                            // player returns to the editor or the main menu.
                            string nextFile = stateObject.LevelData.NextLevelInfo.FilePath;
                            if (!string.IsNullOrEmpty(nextFile))
                            {
                                world.ShowGame(world.LevelManager.GetUserLevelLocation(nextFile), false);

                                return;
                            }
                        }

                        if (stateObject.LevelEditorLevel)
                        {
                            //if in editor mode then back to the editor seems the right choice
                            world.ShowLevelEditor(stateObject.LevelFilePath);
                        }
                        else
                        {
                            world.ShowMainMenu();
                        }
                    }
                    else
                    {
                        if (stateObject.LevelEditorLevel)
                        {
                            //if in editor mode then back to the editor seems the right choice
                            world.ShowLevelEditor(stateObject.LevelFilePath);
                        }
                        else
                        {
                            world.ShowMainMenu();
                        }
                    }
                }
            }
        }

        public void Draw()
        {
            //just a translucent colour for now
            world.SpriteBatch.Draw(world.Textures["WhiteSquare"], world.ScreenRect, new Color(0, 0, 0, 0.5f));
            
            // purchaseControl exists only when Show ran in trial mode.
            if (STGuide.IsTrial && showPurchase)
            {
                purchaseControl.Draw(world.SpriteBatch);
            }
            else
            {
                labelTitle.Draw(world.SpriteBatch);
                rootControl.Draw(world.SpriteBatch);
            }
        }

        /// <summary>
        /// Call this before Draw, which uses the controls built here.
        /// </summary>
        public void Show(bool completed)
        {
            Shown = true;
            Completed = completed;

            // The labels are built from the StatsTracker values as they stand before LevelPassed
            // or LevelFailed is recorded below.
            CreateScreen();

            if (Completed)
            {
                //update stats tracker
                world.StatsTracker.LevelPassed();
            }
            else
            {
                //update stats tracker
                world.StatsTracker.LevelFailed();
            }

            //trial screen
            if (STGuide.IsTrial)
            {
                CreatePurchaseScreen();
            }

            // Resetting the flags lets a reused screen restart its input sequence from the stats
            // step.
            showPurchase = false;
            purchaseShown = false;
            statsShown = false;
        }

        public void Hide()
        {

        }

        private void CreateScreen()
        {
            rootControl = new Control();
            FlowLayout layout = new FlowLayout();
            layout.VGap = 20;
            layout.HGap = 10;
            layout.RowWidth = 0;
            layout.ColumnHeight = 0;
            layout.FlowType = FlowLayout.Flow.Vertical;
            // The vertical stack starts 30% across and 40% down the title-safe area.
            layout.X = (int)(world.TitleSafeSize.X * 0.3f + world.TitleSafeLocation.X);
            layout.Y = (int)(world.TitleSafeSize.Y * 0.4f + world.TitleSafeLocation.Y);

            labelTitle = new LabelControl();
            labelTitle.Font = world.Fonts["Menu"];
            if (Completed)
                labelTitle.Text.Append("Level Completed");
            else
                labelTitle.Text.Append("Level Failed");

            labelTitle.CalculateFontSize();

            // Centering uses the width left by CalculateFontSize; Width is overwritten to half the
            // screen only after the position is set.
            labelTitle.Position = new Vector2((world.ScreenRect.Width - labelTitle.Width) / 2f, world.ScreenRect.Height * 0.3f);
            labelTitle.Width = world.ScreenRect.Width / 2;
            labelTitle.Height = world.ScreenRect.Height / 10;

            // Whole minutes and leftover seconds: 135.7 s gives 2 minutes 15 seconds, 75 s gives
            // the singular 1 minute 15 seconds, and 45 s gives just 45 seconds.
            int minutes = (int)(world.StatsTracker.LevelTime / 60);
            int seconds = (int)(world.StatsTracker.LevelTime) - (minutes * 60);

            if (minutes > 1)
                rootControl.AddControl(CreateLabel(string.Format("Time taken: {0} minutes {1} seconds", minutes, seconds)));
            else if (minutes > 0)
                rootControl.AddControl(CreateLabel(string.Format("Time taken: {0} minute {1} seconds", minutes, seconds)));
            else
                rootControl.AddControl(CreateLabel(string.Format("Time taken: {0} seconds", seconds)));

            rootControl.AddControl(CreateLabel(string.Format("Cells dug: {0}", world.StatsTracker.CellsDug_Level)));
            rootControl.AddControl(CreateLabel(string.Format("Energy collected: {0}", world.StatsTracker.EnergyCollected_Level)));
            rootControl.AddControl(CreateLabel(string.Format("Moves: {0}", world.StatsTracker.PlayerMoves_Level)));
            rootControl.AddControl(CreateLabel(string.Format("Deaths: {0}", world.StatsTracker.PlayerDeath_Level)));

            rootControl.SetLayout(layout);
        }

        private void CreatePurchaseScreen()
        {
            purchaseControl = new Control();
            FlowLayout layout = new FlowLayout();
            layout.VGap = 20;
            layout.HGap = 10;
            layout.RowWidth = 0;
            layout.ColumnHeight = 0;
            layout.FlowType = FlowLayout.Flow.Vertical;
            layout.X = (int)(world.TitleSafeSize.X * 0.3f + world.TitleSafeLocation.X);
            // Same layout as the stats page but higher, at 25% of the title-safe height, to fit
            // the longer list.
            layout.Y = (int)(world.TitleSafeSize.Y * 0.25f + world.TitleSafeLocation.Y);

            purchaseControl.AddControl(CreateLabel(string.Format("Thank you for playing the trial of {0}", world.GameTitle)));
            // Empty labels act as spacer rows between the lines.
            purchaseControl.AddControl(CreateLabel(""));

            purchaseControl.AddControl(CreateLabel("Purchase the full version for more including:"));
            purchaseControl.AddControl(CreateLabel(""));

            purchaseControl.AddControl(CreateLabel("+ Unlimited quick plays"));
            purchaseControl.AddControl(CreateLabel(""));

            purchaseControl.AddControl(CreateLabel("+ Level Editor - make and play your levels"));
            purchaseControl.AddControl(CreateLabel(""));

            purchaseControl.AddControl(CreateLabel("+ Pre created levels"));
            purchaseControl.AddControl(CreateLabel(""));

            purchaseControl.AddControl(CreateLabel("+ No more nag screens"));

            purchaseControl.SetLayout(layout);
        }

        /// <summary>
        /// Builds an unselected label in the menu font and sizes it with CalculateFontSize.
        /// </summary>
        private LabelControl CreateLabel(string text)
        {
            LabelControl label = new LabelControl();
            label.Selected = false;
            label.Text = new StringBuilder(text);
            label.Font = world.Fonts["Menu"];
            label.CalculateFontSize();

            return label;
        }
    }
}
