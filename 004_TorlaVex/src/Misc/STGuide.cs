/*
 * Static helpers over the XNA Guide. They show an OK-only message box for a 1-based player number
 * and, for purchases, check the signed-in gamer before opening the marketplace. Message boxes
 * start asynchronously and the default callback does nothing, so these calls return before the box
 * is closed. The properties pass straight through to Guide's trial and visibility state.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using TorlaVex;

namespace TorlaVex.Misc
{
    public class STGuide
    {

        // Constructor
        public STGuide()
        {

        }

        public static void ShowMessage(STGame game, int player, string title, string message)
        {
            ShowMessage(game, player, title, message,
                new AsyncCallback(MessageCallback));
        }

        public static void ShowMessage(STGame game, int player,
            string title, string message,
            AsyncCallback messageCallback)
        {
            // Player numbers are 1-based, so player 1 becomes PlayerIndex.One.
            PlayerIndex playerIndex = (PlayerIndex)(player - 1);

            SignedInGamer gamer = null;

            if (player > 0 && player <= Gamer.SignedInGamers.Count)
                gamer = Gamer.SignedInGamers[player - 1];

            List<string> buttons = new List<string>();
            buttons.Add("OK");

            // The box has a single button, index 0, which is also the default. The call returns at
            // once, and the callback runs when the box closes.
            Guide.BeginShowMessageBox(
                playerIndex,
                title,
                message,
                buttons,
                0,
                MessageBoxIcon.None,
                messageCallback,
                null);
        }

        public static bool ShowGamePurchase(STGame game, int player)
        {
            PlayerIndex playerIndex = (PlayerIndex)(player - 1);

            SignedInGamer gamer = null;

            // A player number outside the range from 1 to the signed-in gamer count leaves gamer
            // null, which sends control into the first message branch below.
            if (player > 0 && player <= Gamer.SignedInGamers.Count)
                gamer = Gamer.SignedInGamers[player - 1];

            // Check to see if we actually have a gamer signed in in either controller.
            // Otherwise don't display the trial message box
            if (gamer == null || !gamer.IsSignedInToLive)
            {
                List<string> buttons = new List<string>();
                buttons.Add("OK");

                Guide.BeginShowMessageBox(
                    playerIndex,
                    "Live enabled account required",
                    "Please sign in with a Live Enabled account to purchase.",
                    buttons,
                    0,
                    MessageBoxIcon.None,
                    new AsyncCallback(MessageCallback),
                    null);

                return false;
            }

            // Reached only with a gamer signed in to Live. An account without purchase privilege
            // gets a message, and the method returns false.
            if (!gamer.Privileges.AllowPurchaseContent)
            {
                List<string> buttons = new List<string>();
                buttons.Add("OK");

                Guide.BeginShowMessageBox(
                    playerIndex,
                    "Account does not have required privileges",
                    "This Live account is not allowed to purchase content.",
                    buttons,
                    0,
                    MessageBoxIcon.None,
                    new AsyncCallback(MessageCallback),
                    null);

                return false;
            }

            // True only means the marketplace was opened, not that anything was bought.
            Guide.ShowMarketplace(playerIndex);

            return true;
        }

        public static void MessageCallback(IAsyncResult result)
        {
        }

        public static bool SimulateTrial
        {

            get { return Guide.SimulateTrialMode; }
            set { Guide.SimulateTrialMode = value; }
        }

        public static bool IsVisible
        {
            get { return Guide.IsVisible; }
        }

        public static bool IsTrial
        {
            get { return Guide.IsTrialMode; }
        }
    }
}
