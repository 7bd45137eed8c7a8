/*
 * An in-game text console. Text passed to Add has tabs turned into spaces and is split at
 * newlines. Each piece is then wrapped by pixel width to fit the console area and queued in a
 * history of bounded length. Input typed into the CommandLine is sent to ExecuteConsoleCommand.
 * That method looks the name up, lower-cased, in a dictionary of handlers and echoes unknown input
 * as text. Update does Tab completion and updates the command line only while the console is
 * shown. Draw uses the game's SpriteBatch without calling Begin, so the caller must have opened a
 * batch. An inactive console drops all text and cannot be shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Misc
{
    public class STConsole : STGameComponent
    {
        /// <summary>
        /// Every console handler takes the words that follow the command name.
        /// </summary>
        public delegate void Command(string[] args);

        #region Private classes
        /// <summary>
        /// One drawn line of history, white unless a colour is given.
        /// </summary>
        private class ConsoleLine
        {
            internal ConsoleLine(STGame game, string line)
            {
                this.line = line;
            }

            internal ConsoleLine(STGame game, string line, Color colour)
            {
                this.line = line;
                this.colour = colour;
            }

            private string line;
            private Color colour = Color.White;

            /// <summary>
            /// Returns the line of text
            /// </summary>
            internal string Line
            {
                get
                {
                    return line;
                }
            }

            /// <summary>
            /// Returns the colour of the line
            /// </summary>
            internal Color Colour
            {
                get
                {
                    return colour;
                }
            }
        }

        /// <summary>
        /// Pairs a handler with its hint text; Help treats an empty hint as having no hint.
        /// </summary>
        private class ConsoleCommand
        {
            private Command command;
            private string hint;

            public ConsoleCommand(Command command, string hint)
            {
                this.command = command;
                this.hint = hint;
            }

            public Command Command
            {
                get
                {
                    return command;
                }
            }

            public string Hint
            {
                get
                {
                    return hint;
                }
            }
        }
        #endregion

        #region Member data
        /// <summary>
        /// Enqueue checks this before wrapping a message, so one long message can push the history
        /// above this count.
        /// </summary>
        private int maxLines = 100;
        private Queue<ConsoleLine> contents;
        private Rectangle consoleSize;

        private int linesToDraw = 40;
        /// <summary>
        /// Pixel inset around the text. It is taken off both sides of the width when wrapping and
        /// off both ends of the height when working out the lines that fit.
        /// </summary>
        private int textMargin = 20;       

        private bool showConsole = true;
        private bool pauseGame;
        private bool outputToLog;

        private Texture2D background;

        /// <summary>
        /// While true and the console is visible, STGame skips UpdateWorld.
        /// </summary>
        private bool consolePause;
        private bool active = true;
        /// <summary>
        /// Index in the history of the first line Draw shows; Add sets it so the newest lines fit
        /// the area.
        /// </summary>
        private int startLine;

        /// <summary>
        /// Tint for the background texture: black at half opacity.
        /// </summary>
        private Color backgroundColour = new Color(0.0f, 0.0f, 0.0f, 0.5f);

        protected CommandLine commandLine;

        // local commands
        private Dictionary<string, ConsoleCommand> commands;
        #endregion // Member data

        /// <param name="game">The game the console belongs to.</param>
        /// <param name="active">Whether the console is active.</param>
        public STConsole(STGame game, bool active)
            :base(game)
        {
            this.active = active;

            consoleSize = new Rectangle();
            contents = new Queue<ConsoleLine>();
            commands = new Dictionary<string, ConsoleCommand>();

            // The built-in commands need only the dictionary, so they can be registered before the
            // command line exists.
            InitialiseConsoleCommands();

            commandLine = new CommandLine(game);
            // This position is replaced by UpdateConsoleSize a few lines below.
            commandLine.SetPosition(50, 550);
            commandLine.ExecuteFunction = ExecuteConsoleCommand;

            // Must come after the command line is created, because the layout uses its display
            // height.
            UpdateConsoleSize();

            // By default the world stops updating while the console is open.
            ConsolePause = true;
        }

        /// <summary>
        /// Add a string to the console history (using a StringBuilder).
        /// </summary>
        public void Add(System.Text.StringBuilder str)
        {
            Add(str.ToString(), Color.White);
        }

        /// <summary>
        /// Add a string to the console history (using a StringBuilder and custom
        /// colour).
        /// </summary>
        public void Add(System.Text.StringBuilder str, Color colour)
        {
            Add(str.ToString(), colour);
        }

        /// <summary>
        /// Add a string to the console history.
        /// </summary>
        public void Add(string str)
        {
            Add(str, Color.White);
        }

        /// <summary>
        /// Add a string to the console history (using a custom colour).
        /// </summary>
        public void Add(string str, Color colour)
        {
            // When inactive, all text is dropped, including output from commands.
            if (active)
            {
                if (str.Contains("\t"))
                {
                    str = str.Replace("\t", " ");
                }

                // Split up any input with newlines, so that they are drawn correctly
                if (str.Contains("\n"))
                {
                    // Empty pieces are kept, so "a\n\nb" adds three lines, the middle one blank.
                    string[] split_strings = str.Split(new char[] { '\n' });

                    for (int i = 0; i < split_strings.Length; i++)
                        Enqueue(split_strings[i], colour);
                }
                else
                {
                    Enqueue(str, colour);
                }

                // Set the start to the first line drawn:
                int displayLines = (consoleSize.Height - (textMargin * 2)) / 10;
                startLine = MathHelper.Max(0, contents.Count - displayLines);
            }
        }

        private void Enqueue(string str, Color colour)
        {
            // The oldest lines are dropped first to make room.
            while (contents.Count >= maxLines)
                contents.Dequeue();

            // A line too wide for the area comes back as several pieces, each queued on its own.
            List<ConsoleLine> strs = GetMultiLines(str, colour);
            foreach (ConsoleLine s in strs)
                contents.Enqueue(s);
        }

        public override void Update(GameTime gameTime)
        {
            if (active)
            {
                // A hidden console ignores Tab and gives no input to the command line.
                if (!showConsole)
                    return;

                // Basic tab-complete for commands
                if (Input.InputManager.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    // Takes the first key, in dictionary enumeration order, that starts with the
                    // typed text. Keys are stored lower-case, so typed capitals prevent a match.
                    // An empty line matches any key.
                    foreach (KeyValuePair<string, ConsoleCommand> kvp in commands)
                    {
                        if (kvp.Key.StartsWith(commandLine.Line))
                        {
                            commandLine.Line = kvp.Key;
                            break;
                        }
                    }
                }

                commandLine.Update(gameTime);
            }
        }

        public void Draw()
        {
            if (!showConsole)
                return;

            // Copies the queue to an array so lines can be reached by index from startLine.
            ConsoleLine[] console_history = contents.ToArray();

            // Draw the background:
            if(background != null)
                STGame.SpriteBatch.Draw(background, consoleSize, null, backgroundColour, 0.0f, Vector2.Zero, SpriteEffects.None, 0.001f);

            // Draw the text
            int numDrawn = 0;
            // Draws from startLine to the newest line, each 10 pixels below the one before,
            // whatever LinesToDraw is set to.
            for (int i = startLine; i < console_history.Length; i++)
            {
                ConsoleLine la = console_history[i];
                float NumberPos = consoleSize.Y + ((10) * numDrawn++);
                STGame.SpriteBatch.DrawString(STGame.DebugFont, la.Line, new Vector2(consoleSize.X + textMargin, NumberPos + textMargin), la.Colour);
            }

            commandLine.Draw();
        }

        /// <summary>
        /// Show or hide the Console.
        /// </summary>
        public void ShowConsole(bool show)
        {
            // An inactive console can never be shown.
            showConsole = show && active;
        }

        public void ToggleConsole()
        {
            ShowConsole(!showConsole);
        }

        public bool IsConsoleVisible()
        {
            return showConsole;
        }

        #region Console Commands
        private void InitialiseConsoleCommands()
        {
            AddConsoleCommand("help", new Command(this.Help), "Lists all console commands, -h will show hints for commands.");
            AddConsoleCommand("print", new Command(this.Print), "Prints parameter to console");

            // "cp" is a second name for the same handler.
            AddConsoleCommand("consolepause", new Command(ToggleConsolePause), "Toggles whether game pauses when console is open");
            AddConsoleCommand("cp", new Command(ToggleConsolePause), "Toggles whether game pauses when console is open");
        }


        public void AddConsoleCommand(string commandName, Command command)
        {
            AddConsoleCommand(commandName, command, "");
        }

        public void AddConsoleCommand(string commandName, Command command, string hint)
        {
            // Names are stored lower-case, so lookup ignores case. A name already present keeps
            // its first handler, and a later registration is ignored.
            if (!commands.ContainsKey(commandName.ToLower()))
                commands.Add(commandName.ToLower(), new ConsoleCommand(command, hint));
        }

        public void RemoveConsoleCommand(string commandName)
        {
            // Removal also ignores case, and an unknown name does nothing.
            if (commands.ContainsKey(commandName.ToLower()))
                commands.Remove(commandName.ToLower());
        }

        public void ExecuteConsoleCommand(string commandName, string[] args)
        {
            ConsoleCommand consoleCommand;

            // TryGetValue leaves consoleCommand null when the name is unknown.
            commands.TryGetValue(commandName.ToLower(), out consoleCommand);

            if (consoleCommand != null)
            {
                consoleCommand.Command(args);
                return;
            }

            // If the command wasn't found then print the line.
            string[] newArgs = new string[args.Length + 1];
            // Unknown input is echoed back: the name "foo" with args {"bar"} prints "foo bar".
            newArgs[0] = commandName;
            args.CopyTo(newArgs, 1);

            Print(newArgs);
        }

        // Console commands

        public void Help(string[] args)
        {
            // With "-h", Help lists every command with its hint. With a known command name, it
            // shows only that command's hint. With anything else or no argument, it lists names
            // only.
            bool verboseHelp = false;

            if (args.Length >= 1)
            {
                // "-h" is compared exactly, so "-H" is treated as a command name.
                verboseHelp = args[0] == "-h";

                if (!verboseHelp && commands.ContainsKey(args[0].ToLower()))
                {
                    ConsoleCommand help = commands[args[0].ToLower()];
                    if (help.Hint != "")
                        Add(string.Format("{0} - {1}", args[0], help.Hint), Color.Green);
                    else
                        Add(string.Format("No hint available for command \"{0}\"", args[0]), Color.Red);

                    return;
                }
            }

            Add("------------------------------");
            Add("--    Available Commands    --");
            Add("------------------------------");

            // Names appear lower-case, in dictionary enumeration order.
            foreach (KeyValuePair<string, ConsoleCommand> kvp in commands)
            {
                Add(kvp.Key);

                if (verboseHelp && kvp.Value.Hint != "")
                    Add(string.Format("               - {0}", kvp.Value.Hint), Color.Green);
            }

            Add("------------------------------");
        }

        public void Print(string[] args)
        {
            string output = "";

            foreach (string arg in args)
            {
                output += arg + " ";
            }

            // Trim removes the trailing separator and any whitespace at the outer ends. With no
            // arguments, an empty line is added.
            output = output.Trim();

            Add(output);
        }

        public void ToggleConsolePause(string[] args)
        {
            ConsolePause = !ConsolePause;
            // Reports the new state, for example "ConsolePause" False.
            Add(string.Format("\"ConsolePause\" {0}", ConsolePause));
        }

        public void SetPauseGame(bool pause)
        {
            pauseGame = pause;
        }

        public void SetLogOutput(bool output)
        {
            outputToLog = output;
        }

        #endregion

        /// <summary>
        /// Wraps by characters, not words, using the debug font's measured width. With no font, the
        /// string is returned as one line unmeasured.
        /// </summary>
        private List<ConsoleLine> GetMultiLines(string str, Color colour)
        {
            List<ConsoleLine> strs = new List<ConsoleLine>();

            if (STGame.DebugFont == null)
            {
                strs.Add(new ConsoleLine(STGame, str, colour));
                return strs;
            }

            // Measuring one character at a time is only done when the whole string is too wide.
            if ((STGame.DebugFont.MeasureString(str).X) > (consoleSize.Width - (textMargin * 2)))
            {
                string singleLine = "";
                string nextLine = "";

                foreach (char c in str)
                {
                    nextLine += c;

                    float length = STGame.DebugFont.MeasureString(nextLine).X;

                    // Once adding c makes the text too wide, the text before c becomes a line and
                    // c starts the next one. If three characters fit, "abcde" gives "abc" and
                    // "de".
                    if (length > (consoleSize.Width - (textMargin * 2)))
                    {
                        strs.Add(new ConsoleLine(STGame, singleLine, colour));
                        nextLine = c.ToString();
                    }

                    singleLine = nextLine;
                }

                // Add last part of the string
                strs.Add(new ConsoleLine(STGame, singleLine, colour));
            }
            else
                strs.Add(new ConsoleLine(STGame, str, colour));

            return strs;
        }

        /// <summary>
        /// Call when the size of working area changes to adjust the size of the console.
        /// </summary>
        public void UpdateConsoleSize()
        {
            // The console is the title-safe area inset by 20 pixels on each side. The height is
            // reduced further for a 20-pixel gap and the command line, which sits below it. A
            // 1280x720 safe area at (0,0) with a 30-pixel command line gives a console of 1240x630
            // at (20,20) and a command line at y 670. Call this again after the display size
            // changes.
            consoleSize = Game.GraphicsDevice.Viewport.TitleSafeArea;
            consoleSize.X += 20;
            consoleSize.Y += 20;
            consoleSize.Width -= 40;
            consoleSize.Height -= (40 + 20 + commandLine.Display.Height);

            commandLine.SetPosition(consoleSize.X, consoleSize.Bottom + 20);
            commandLine.Width = consoleSize.Width;
        }

        public CommandLine CommandLine
        {
            get
            {
                return commandLine;
            }
        }

        /// <summary>
        /// The Console background.
        /// </summary>
        public Texture2D Background
        {
            get
            {
                return background;
            }
            set
            {
                background = value;
            }
        }

        /// <summary>
        /// The Width of the console area should be the same as the game window.
        /// </summary>
        public int Width
        {
            get
            {
                return consoleSize.Width;
            }
            // Changes only the console rectangle. The command line width and lines already wrapped
            // stay as they are.
            set
            {
                consoleSize.Width = value;
            }
        }

        /// <summary>
        /// The Height of the console area (used together with the background).
        /// </summary>
        public int Height
        {
            get
            {
                return consoleSize.Height;
            }
            set
            {
                consoleSize.Height = value;
            }
        }

        /// <summary>
        /// How many text lines should be displayed?
        /// </summary>
        public int LinesToDraw
        {
            get
            {
                return linesToDraw;
            }
            set
            {
                linesToDraw = value;
            }
        }

        public bool ConsolePause
        {
            get
            {
                return consolePause;
            }
            set
            {
                consolePause = value;
            }
        }

        /// <summary>
        /// Read-only: set only by the constructor.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
        }

        public bool OutputToLog
        {
            get
            {
                return outputToLog;
            }
            set
            {
                outputToLog = value;
            }
        }
    }
}
