/*
 * Draws the heads-up display during play. It shows the queen's consumed power against the level's
 * target, the level name faded in and out over LEVEL_SHOW_TIME, and a context hint to collect or
 * drop power. The constructor works out text positions once from the title-safe area and builds
 * the two hint pages. Each Update advances the level-name fader, refreshes the count text only on
 * change, and steps a small hint state machine. Draw renders what that state leaves visible. Both
 * hint pages share one fade colour, and at most one of them is drawn.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Misc;
using TorlaVex.Misc.GameTextBox;

namespace Crawlers
{
    //------------------------------------------------------
    //Class for managing the HUD status elements during game play
    internal class GameHUD
    {
        /// <summary>
        /// Total length of the level-name display, split below into 20% fade-up, 60% shown and 20%
        /// fade-down; a value of 8 gives 1.6, 4.8 and 1.6.
        /// </summary>
        private const float LEVEL_SHOW_TIME = 8.0f;

        //States of the pickup hint display
        private enum HintState
        {
            Shown,
            NotShown,
            FadeUp,
            FadeDown,
        }

        //Managed objects
        private GameWorld world;
        private GameGameStateObject stateObject;

        //Draw information
        private Vector2 targetDrawPos;
        private Vector2 levelNameDrawPos;
        private StringBuilder targetText;

        //Last counts
        private int lastQueenPower = -1;
        /// <summary>
        /// Both counts start at -1, so the first check differs from any non-negative count and the
        /// text gets built.
        /// </summary>
        private int lastTargetPower = -1;

        //Hints
        private Color hintColor = Color.White;
        private HintState hintState = HintState.NotShown;
        /// <summary>
        /// Runs from 0 up to hintFadeTime while fading up and back down to 0 while fading out. Its
        /// ratio to hintFadeTime is the hint's alpha.
        /// </summary>
        private float currentHintFadeTime;
        private float hintFadeTime = 1.0f;
        private bool showCollectHint;
        private Vector2 collectHintPosition;
        private Page collectHint;
        private bool showDropHint;
        private Vector2 dropHintPosition;
        private Page dropHint;

        //Fader for the level name during play
        private STFader levelNameFader;

        //--------------------------------------------------------------
        public GameHUD(GameWorld world, GameGameStateObject stateObject)
        {
            this.world = world;
            this.stateObject = stateObject;

            //Pre-calculate some text positions for centering
            Rectangle titleSafe = new Rectangle((int)world.TitleSafeLocation.X, (int)world.TitleSafeLocation.Y, (int)world.TitleSafeSize.X, (int)world.TitleSafeSize.Y);
            // Example: a title-safe area at (64, 36) sized 1152 by 648 puts the target text at
            // (133.12, 619.2), which is 6% in from the left and 10% up from the bottom. The level
            // name lands at (133.12, 100.8).
            targetDrawPos = new Vector2(titleSafe.X + titleSafe.Width * 0.06f, titleSafe.Y + titleSafe.Height - (titleSafe.Height * 0.1f));
            levelNameDrawPos = new Vector2(titleSafe.X + titleSafe.Width * 0.06f, titleSafe.Y + titleSafe.Height * 0.1f);

            //Level name setup
            levelNameFader = new STFader();
            levelNameFader.FadeUpTime = LEVEL_SHOW_TIME * 0.2f;
            levelNameFader.FadeDownTime = LEVEL_SHOW_TIME * 0.2f;
            levelNameFader.ShowTime = LEVEL_SHOW_TIME * 0.6f;
            // The level-name fade starts here, so the name appears from the start of play without
            // any Update call triggering it.
            levelNameFader.StartFadeUp(true);

            //Target text
            targetText = new StringBuilder();

            //Hint pages
            PageBuilder builder = new PageBuilder();
            builder.Font = world.Fonts["Cookies"];
            builder.FontColour = Color.White;
            builder.CentreVertically = true;
            world.CreateTextBoxPages("Hold <A> to Collect", ref builder);
            collectHint = builder.BuildPage(titleSafe.Width);
            // All lines are shown and sizes calculated before the first line's Size is read for
            // centring.
            collectHint.ShowAllLines();
            collectHint.CalculateSize();
            Vector2 size = collectHint.Lines[0].Size;
            // Centred on the first line, one line height above the safe bottom.
            collectHintPosition = new Vector2(titleSafe.X + titleSafe.Width / 2 - (size.X / 2.0f), titleSafe.Y + titleSafe.Height - (size.Y));

            // The same builder is reused for the drop hint, so it is cleared between pages.
            builder.Clear();
            world.CreateTextBoxPages("Press <X> to drop", ref builder);
            dropHint = builder.BuildPage(titleSafe.Width);
            dropHint.ShowAllLines();
            dropHint.CalculateSize();
            size = dropHint.Lines[0].Size;
            dropHintPosition = new Vector2(titleSafe.X + titleSafe.Width / 2 - (size.X / 2.0f), titleSafe.Y + titleSafe.Height - (size.Y));
            builder.Clear();
        }

        //--------------------------------------------------------------
        public void Update(float timeStep)
        {
            //Update the fader
            if (levelNameFader.Active)
                levelNameFader.Update(timeStep);

            //Check the target power
            UpdateTargetText();

            //Check to see if the collect hint needs to be updated
            PlayerCrawler player = stateObject.Player;
            // The collect hint applies when the player carries no power and stands on a Power
            // cell. The drop hint applies when the player carries some power and is in the lair.
            // Otherwise any visible hint begins fading out.
            if (player.PowerCollected == 0 &&
                stateObject.WorldGrid.GetCell(player.XIndex, player.YIndex).State == WorldCell.CellState.Power)
            {
                //Fade up?
                if (hintState == HintState.NotShown)
                {
                    // A hint is raised only from NotShown. While one hint is up or fading, meeting
                    // the other hint's condition starts nothing new.
                    hintState = HintState.FadeUp;
                    currentHintFadeTime = 0.0f;
                    showCollectHint = true;
                }
            }
            else if (player.PowerCollected > 0 && stateObject.IsPlayerInLair())
            {
                //Fade up?
                if (hintState == HintState.NotShown)
                {
                    hintState = HintState.FadeUp;
                    currentHintFadeTime = 0.0f;
                    showDropHint = true;
                }
            }
            else
            {
                //Fade out?
                if (hintState != HintState.NotShown)
                {
                    // Entering FadeDown keeps currentHintFadeTime as it is, so a hint cut off mid
                    // fade-up fades out from its current brightness.
                    hintState = HintState.FadeDown;
                }
            }

            //Fade the hint
            if (hintState == HintState.FadeDown)
            {
                // Example: with hintFadeTime 1 and timeStep 0.25 from fully shown, alpha goes
                // 0.75, 0.5, 0.25, then 0. At 0 both flags clear and the state returns to
                // NotShown.
                currentHintFadeTime -= timeStep;
                if (currentHintFadeTime <= 0.0f)
                {
                    showCollectHint = false;
                    showDropHint = false;
                    hintState = HintState.NotShown;
                    currentHintFadeTime = 0.0f;
                }
                //Fade the textbox
                Color fadeColor = hintColor * (currentHintFadeTime / hintFadeTime);
                collectHint.SetColour(fadeColor);
                dropHint.SetColour(fadeColor);
            }
            else if(hintState == HintState.FadeUp)
            {
                // The fade-up clamps at hintFadeTime, so the alpha never exceeds 1 before the
                // state becomes Shown.
                currentHintFadeTime += timeStep;
                if (currentHintFadeTime >= hintFadeTime)
                {
                    currentHintFadeTime = hintFadeTime;
                    hintState = HintState.Shown;
                }
                //Fade the textbox
                Color fadeColor = hintColor * (currentHintFadeTime / hintFadeTime);
                collectHint.SetColour(fadeColor);
                dropHint.SetColour(fadeColor);
            }
        }

        //--------------------------------------------------------------
        public void Draw()
        {
            //Target power
            world.SpriteBatch.DrawString(world.Fonts["Cookies"], this.targetText, targetDrawPos, Color.White);

            //Level name
            if (levelNameFader.Active && !string.IsNullOrEmpty(stateObject.LevelName))
            {
                // The name is drawn only while the fader reports Active and a name exists;
                // FadeValue scales white to set its transparency.
                world.SpriteBatch.DrawString(world.Fonts["Cookies"], stateObject.LevelName, levelNameDrawPos, Color.White * levelNameFader.FadeValue);
            }

            //Any hint
            if (showCollectHint)
            {
                // If both flags were set, the collect hint takes priority.
                collectHint.Draw(world.SpriteBatch, collectHintPosition);
            }
            else if (showDropHint)
            {
                dropHint.Draw(world.SpriteBatch, dropHintPosition);
            }
        }

        //--------------------------------------------------------------
        public void UpdateTargetText()
        {
            // The text is rebuilt only when either number changes, so formatting does not happen
            // every frame. For example, 3 consumed against a target of 10 gives "3 / 10".
            if (stateObject.Queen.PowerConsumed != lastQueenPower ||
                stateObject.TargetPower != lastTargetPower)
            {
                lastQueenPower = stateObject.Queen.PowerConsumed;
                lastTargetPower = stateObject.TargetPower;
                //Update the text
                targetText = targetText.Format("{0} / {1}", stateObject.Queen.PowerConsumed, stateObject.TargetPower);
            }
        }
    }
}
