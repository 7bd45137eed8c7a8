using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using GamePadStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crawlers.Tests
{
    /// <summary>
    /// Runs the game as Program.Main does (GameWorld with the keyboard-fed pad) on a thread of its
    /// own, with its storage in a temporary folder. Tests press keys and read the game between
    /// frames, on the game's thread.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public GameHost()
        {
            StorageDevice.RootPath = Path.Combine(Path.GetTempPath(), "ALightStartTests", Guid.NewGuid().ToString());
            var ready = new ManualResetEventSlim();
            // MonoGame takes the thread of the first game for all its graphics work, so every
            // game of the test run is run on that one thread, in turn.
            GameThread.Add(() =>
            {
                try
                {
                    using (World = new GameWorld())
                    {
                        World.Components.Add(new KeyboardGamePad(World));
                        World.Components.Add(new Driver(this));
                        ready.Set();
                        World.Run();
                    }
                }
                finally
                {
                    ended.Set();
                }
            });
            ready.Wait();
            Until(() => State == GameWorld.GameState.MainMenu && !World.IsChangingState());
        }

        internal GameWorld World { get; private set; }

        public string StorageFolder { get { return Path.Combine(StorageDevice.RootPath, World.StorageContainerName); } }

        internal GameWorld.GameState State { get { return Field<GameWorld.GameState>(World, "gameState"); } }

        internal T StateObject<T>(GameWorld.GameState state)
        {
            return (T)(object)Field<Dictionary<GameWorld.GameState, CrawlersGameStateObject>>(World, "gameStateObjects")[state];
        }

        /// <summary>Runs f on the game's thread after its next frame.</summary>
        public T Do<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (WaitHandle.WaitAny(new[] { done.WaitHandle, ended.WaitHandle }, TimeSpan.FromSeconds(60)) == WaitHandle.WaitTimeout)
                throw new TimeoutException("The game stopped updating.");
            if (error != null)
                throw new Exception("On the game's thread", error);
            return result;
        }

        public void Do(Action a) { Do(() => { a(); return 0; }); }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Do(() => { });
        }

        /// <summary>Waits, a frame at a time, until the condition holds.</summary>
        public void Until(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Do(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The game did not reach the expected state.");
            }
        }

        /// <summary>Holds a key for some frames, then lets it go for a few.</summary>
        public void Press(Keys key, int frames = 1)
        {
            Hold(key);
            Frames(frames + 1);
            Release(key);
            Frames(3);
        }

        public void Hold(Keys key) { Do(() => { if (!Keys.Contains(key)) Keys.Add(key); }); }

        public void Release(Keys key) { Do(() => { Keys.Remove(key); }); }

        /// <summary>Claims the player with Start when the menu still waits for it.</summary>
        public void ClaimPlayer()
        {
            if (World.PlayerIndex <= 0)
                Press(Microsoft.Xna.Framework.Input.Keys.Enter);
            Until(() => World.PlayerIndex > 0);
        }

        internal void WaitForState(GameWorld.GameState state)
        {
            Until(() => State == state && !World.IsChangingState());
        }

        public static void Purchase(bool paid) { Guide.Purchased = paid; }

        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T Static<T>(Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }

        static List<Keys> Keys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
        }

        /// <summary>Whether the game's thread has ended, waiting a while for it.</summary>
        public bool Ended() { return ended.Wait(TimeSpan.FromSeconds(30)); }

        /// <summary>
        /// Leaves through the main menu's Exit, as a player does, and fails the run when that does
        /// not end the game (the menu's Exit ends the process cleanly).
        /// </summary>
        public void Dispose()
        {
            if (!ended.IsSet)
            {
                this.MainMenu(paid: false);
                this.Choose(this.MainMenu, "Exit");
            }
            Purchase(false);
            if (!Ended())
                throw new Exception("The main menu's Exit did not end the game.");
        }

        /// <summary>Takes one piece of work a drawn frame, so that each sees the input pumped since the last.</summary>
        class Driver : DrawableGameComponent
        {
            public Driver(GameHost host) : base(host.World) { this.host = host; }

            public override void Draw(GameTime gameTime)
            {
                Action a;
                if (host.work.TryDequeue(out a))
                    a();
            }

            readonly GameHost host;
        }

        readonly ManualResetEventSlim ended = new ManualResetEventSlim();

        static readonly BlockingCollection<Action> GameThread = StartGameThread();

        static BlockingCollection<Action> StartGameThread()
        {
            var games = new BlockingCollection<Action>();
            new Thread(() => { foreach (Action game in games.GetConsumingEnumerable()) game(); }) { IsBackground = true }.Start();
            return games;
        }
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }
}

namespace Crawlers.Tests
{
    using System.Linq;
    using TalteNia;

    /// <summary>Reads and drives the game's menus as a player does, with the pad's keys.</summary>
    public static class Menus
    {
        internal static MenuControl MainMenu(this GameHost host)
        {
            return GameHost.Field<MenuControl>(GameHost.Field<object>(host.StateObject<MainMenuGameStateObject>(GameWorld.GameState.MainMenu), "mainMenu"), "menu");
        }

        internal static MenuControl InGameMenu(this GameHost host)
        {
            return GameHost.Field<MenuControl>(GameHost.Field<object>(host.StateObject<GameGameStateObject>(GameWorld.GameState.Game), "menu"), "menu");
        }

        internal static List<LabelControl> Labels(this GameHost host, Func<MenuControl> menu)
        {
            return host.Do(() =>
            {
                MenuControl m = menu();
                return GameHost.Field<Dictionary<string, MenuControl.SubMenu>>(m, "menus")[m.CurrentMenu].Items.OfType<LabelControl>().ToList();
            });
        }

        internal static string Selected(this GameHost host, Func<MenuControl> menu)
        {
            return host.Do(() =>
            {
                MenuControl m = menu();
                LabelControl label = GameHost.Field<Dictionary<string, MenuControl.SubMenu>>(m, "menus")[m.CurrentMenu].Items.OfType<LabelControl>().FirstOrDefault(l => l.Selected);
                return label == null ? null : label.Text.ToString();
            });
        }

        internal static MenuControl EditorMenu(this GameHost host)
        {
            return GameHost.Field<MenuControl>(GameHost.Field<object>(host.StateObject<LevelEditorGameStateObject>(GameWorld.GameState.LevelEditor), "menu"), "menu");
        }

        /// <summary>Moves down to the entry and presses A on it.</summary>
        internal static void Choose(this GameHost host, Func<MenuControl> menu, string entry)
        {
            for (int i = 0; i < 20 && host.Selected(menu) != entry; i++)
                host.Press(Keys.S);
            Assert.Equal(entry, host.Selected(menu));
            host.Press(Keys.Space);
        }

        /// <summary>Back at the main menu, claimed, in the trial or the full version.</summary>
        internal static void MainMenu(this GameHost host, bool paid)
        {
            GameHost.Purchase(paid);
            host.Do(() => host.World.ShowMainMenu());
            host.WaitForState(GameWorld.GameState.MainMenu);
            host.ClaimPlayer();
        }
    }
}
