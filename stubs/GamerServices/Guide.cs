// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the Xbox Guide, gamer sign-in and the
// marketplace), which MonoGame does not have. It is a billing and sign-in stand-in: the game is
// always in trial (unpaid), no gamer is signed in, a message box completes as if its first button
// were pressed (its title and text go to the standard output), and the Guide is never visible.
// Completions run on the next update of GamerServicesComponent, as the Guide's did.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("Crawlers.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            Guide.CompletePending();
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        /// <summary>Set only by a test's own call; nothing in the game or its start sets it.</summary>
        internal static bool Purchased;

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode { get { return SimulateTrialMode || !Purchased; } }

        public static bool IsVisible { get { return false; } }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return Queue(0, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((StandInResult)result).Value;
        }

        public static void ShowMarketplace(PlayerIndex player) { }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((StandInResult)result).Value;
        }

        static IAsyncResult Queue(object value, AsyncCallback callback, object state)
        {
            StandInResult result = new StandInResult(value, state);
            lock (pending)
                pending.Add(result, callback);
            return result;
        }

        internal static void CompletePending()
        {
            List<KeyValuePair<StandInResult, AsyncCallback>> done;
            lock (pending)
            {
                done = new List<KeyValuePair<StandInResult, AsyncCallback>>(pending);
                pending.Clear();
            }
            foreach (KeyValuePair<StandInResult, AsyncCallback> item in done)
            {
                item.Key.Complete();
                if (item.Value != null)
                    item.Value(item.Key);
            }
        }

        static readonly Dictionary<StandInResult, AsyncCallback> pending = new Dictionary<StandInResult, AsyncCallback>();
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get { return signedIn; } }

        static readonly SignedInGamerCollection signedIn = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection : List<SignedInGamer> { }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get { return false; } }

        public GamerPrivileges Privileges { get { return new GamerPrivileges(); } }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }
}
