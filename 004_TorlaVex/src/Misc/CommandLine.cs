/*
 * A single-line text console drawn with the debug font. Update reads InputManager each frame,
 * appends characters for mapped keys, handles backspace, history recall and the cursor fade. Enter
 * splits the line at spaces and hands the first word and the rest to the ExecuteFunction delegate,
 * then stores the line in a history of at most 50 entries. Draw paints the optional background and
 * cursor textures and the text into destinRect through STGame.SpriteBatch, which must already be
 * between Begin and End.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TorlaVex.Input;
#endregion

namespace TorlaVex.Misc {
    /// <summary>
    /// 
    /// </summary>
    public class CommandLine : STGameComponent {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        public delegate void ExecuteLine(string command, string[] args);

        private const int MAX_PREV_LINES = 50;
        /// <summary>
        /// Maps the text appended for a key to that key; Update appends the dictionary key string,
        /// lowercased unless Shift is held.
        /// </summary>
        private Dictionary<string, Keys> keys;
        private List<string> prevLines;
        /// <summary>
        /// Index into prevLines for Up and Down recall; after Enter it sits one past the newest
        /// entry.
        /// </summary>
        private int currentPrevLine;
        private ExecuteLine executeLine;
        private Rectangle destinRect;
        private Texture2D background;
        private Texture2D cursor;
        private string line = "";
        private Color backgroundColour = new Color(0, 0, 0, 0.5f);
        private Color cursorColour = new Color(1, 1, 1, 1.0f);
        /// <summary>
        /// Multiplier for the cursor colour, moved by cursorFlashRate each Update and reflected at
        /// 0 and 1.
        /// </summary>
        private float cursorFlash = 1.0f;
        private float cursorFlashRate = 0.01f;
        private float cursorFlashDirection = 1.0f;
        /// <summary>
        /// Milliseconds a key must stay held after the last printed character before it repeats;
        /// lastKeyPrintTime counts up toward it.
        /// </summary>
        private int repeatTime = 250;
        private int lastKeyPrintTime = 0;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="game"></param>
        public CommandLine(STGame game) : base(game) {
            destinRect = new Rectangle(0, 0, 100, 20);
            prevLines = new List<string>();
            // History always holds at least this empty entry, so Up and Down always find a line
            // and the modulo in Down never divides by zero.
            prevLines.Add("");
            keys = new Dictionary<string, Keys>();
            keys.Add("A", Keys.A);
            keys.Add("B", Keys.B);
            keys.Add("C", Keys.C);
            keys.Add("D", Keys.D);
            keys.Add("E", Keys.E);
            keys.Add("F", Keys.F);
            keys.Add("G", Keys.G);
            keys.Add("H", Keys.H);
            keys.Add("I", Keys.I);
            keys.Add("J", Keys.J);
            keys.Add("K", Keys.K);
            keys.Add("L", Keys.L);
            keys.Add("M", Keys.M);
            keys.Add("N", Keys.N);
            keys.Add("O", Keys.O);
            keys.Add("P", Keys.P);
            keys.Add("Q", Keys.Q);
            keys.Add("R", Keys.R);
            keys.Add("S", Keys.S);
            keys.Add("T", Keys.T);
            keys.Add("U", Keys.U);
            keys.Add("V", Keys.V);
            keys.Add("W", Keys.W);
            keys.Add("X", Keys.X);
            keys.Add("Y", Keys.Y);
            keys.Add("Z", Keys.Z);
            keys.Add("0", Keys.D0);
            keys.Add("1", Keys.D1);
            keys.Add("2", Keys.D2);
            keys.Add("3", Keys.D3);
            keys.Add("4", Keys.D4);
            keys.Add("5", Keys.D5);
            keys.Add("6", Keys.D6);
            keys.Add("7", Keys.D7);
            keys.Add("8", Keys.D8);
            keys.Add("9", Keys.D9);
            keys.Add(" ", Keys.Space);
            keys.Add("|", Keys.OemPipe);
            keys.Add("\\", Keys.OemBackslash);
            keys.Add("[", Keys.OemOpenBrackets);
            keys.Add("]", Keys.OemCloseBrackets);
            keys.Add(";", Keys.OemSemicolon);
            keys.Add("=", Keys.OemPlus);
            keys.Add("`", Keys.OemTilde);
            keys.Add("\"", Keys.OemQuotes);
            keys.Add("?", Keys.OemQuestion);
            keys.Add(", ", Keys.OemComma);
            keys.Add(".", Keys.OemPeriod);
            keys.Add("-", Keys.OemMinus);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime) {
            // Milliseconds is the 0 to 999 component of the elapsed TimeSpan, not its total.
            lastKeyPrintTime += gameTime.ElapsedGameTime.Milliseconds;
            bool doit;
            // Every mapped key that fires this frame is appended, in dictionary order; any printed
            // character restarts the shared repeat timer, so a held key repeats only once no other
            // key has printed within repeatTime.
            foreach (var pair in keys) {
                doit = InputManager.WasKeyPressed(pair.Value) ||
                       (InputManager.IsKeyHeld(pair.Value) && lastKeyPrintTime > repeatTime);
                if (doit) {
                    // ToUpper and ToLower change only letters, so Shift has no effect on digits or
                    // symbols.
                    if(InputManager.IsKeyHeld(Keys.LeftShift) || InputManager.IsKeyHeld(Keys.RightShift))
                    line += pair.Key.ToUpper();
                    else
                        line += pair.Key.ToLower();
                    lastKeyPrintTime = 0;
                }
            }
            doit = InputManager.WasKeyPressed(Keys.Back) ||
                       (InputManager.IsKeyHeld(Keys.Back) && lastKeyPrintTime > repeatTime);
            if (doit) {
                // Right Control with Backspace clears the whole line without restarting the repeat
                // timer; on an empty line plain Backspace does nothing.
                if (InputManager.IsKeyHeld(Keys.RightControl)) {
                    line = "";
                } else if (line.Length >= 1) {
                    line = line.Substring(0, line.Length - 1);
                    lastKeyPrintTime = 0;
                }
            }
            // The delegate runs before the line is stored, and empty lines are stored too; once
            // more than MAX_PREV_LINES are held the oldest is dropped.
            if (InputManager.WasKeyPressed(Keys.Enter)) {
                ParseCommandString();
                prevLines.Add(line);
                if (prevLines.Count > MAX_PREV_LINES)
                    prevLines.RemoveAt(0);
                // Example with history "", "a", "b": currentPrevLine becomes 3, Up then moves to 2
                // and shows "b", while Down gives (3 + 1) % 3 = 1 and shows "a".
                currentPrevLine = prevLines.Count;
                line = "";
            }
            if (InputManager.WasKeyPressed(Keys.Up)) {
                // Up wraps from the oldest entry to the newest.
                currentPrevLine--;
                if (currentPrevLine < 0)
                    currentPrevLine = prevLines.Count - 1;
                line = prevLines[currentPrevLine];
            }
            if (InputManager.WasKeyPressed(Keys.Down)) {
                currentPrevLine = (currentPrevLine + 1) % prevLines.Count;
                line = prevLines[currentPrevLine];
            }
            if (cursor != null) {
                // Triangle wave between 0 and 1: moving up, 1.01 flips the direction and becomes
                // 0.99; moving down, -0.01 flips it and becomes 0.01. It runs only when a cursor
                // texture is set.
                cursorFlash += cursorFlashRate * cursorFlashDirection;
                if (cursorFlash > 1.0f) {
                    cursorFlashDirection *= -1.0f;
                    cursorFlash = 1.0f - (cursorFlash % 1.0f);
                } else if (cursorFlash < 0.0f) {
                    cursorFlashDirection *= -1.0f;
                    cursorFlash = 0.0f + cursorFlash * -1.0f;
                }
            }
        }
        private void ParseCommandString() {
            // Splitting an empty line yields one empty string, so command is "" with no args, and
            // repeated spaces produce empty args. ExecuteFunction must be set before Enter is
            // pressed, since invoking a null delegate throws.
            var splitLine = line.Split(' ');
            string command = splitLine[0];
            string[] args = new string[splitLine.Length - 1];
            // Convert array.
            for (int i = 1; i < splitLine.Length; ++i)
                args[i - 1] = splitLine[i];
            ExecuteFunction(command, args);
        }
        /// <summary>
        /// 
        /// </summary>
        public void Draw() {
            if (background != null)
                STGame.SpriteBatch.Draw(background, destinRect, null, backgroundColour, 0, Vector2.Zero, SpriteEffects.None, 0.001f);
            if (cursor != null) {
                Rectangle cursorRect = new Rectangle();
                // The cursor sits just after the text, as wide as the letter O and as tall as the
                // display rectangle.
                var size = STGame.DebugFont.MeasureString(line);
                cursorRect.X = destinRect.X + (int)size.X;
                cursorRect.Y = destinRect.Y;
                size = STGame.DebugFont.MeasureString("O");
                cursorRect.Width = (int)size.X;
                cursorRect.Height = destinRect.Height;
                // Its layer depth is smaller than the background's, which puts it in front when
                // the batch sorts BackToFront; the colour is scaled by cursorFlash to fade it.
                STGame.SpriteBatch.Draw(cursor, cursorRect, null, cursorColour * cursorFlash, 0, Vector2.Zero, SpriteEffects.None, 0.0009f);
            }
            STGame.SpriteBatch.DrawString(STGame.DebugFont, line, new Vector2(destinRect.X, destinRect.Y), Color.White);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetPosition(int x, int y) {
            destinRect.X = x;
            destinRect.Y = y;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="newLine"></param>
        public void SetLine(string newLine) {
            line = newLine;
        }
        /// <summary>
        /// 
        /// </summary>
        public string Line {
            get { return line; }
            set { SetLine(value); }
        }
        /// <summary>
        /// 
        /// </summary>
        public ExecuteLine ExecuteFunction {
            get { return executeLine; }
            set { executeLine = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public Texture2D Background {
            get { return background; }
            set { background = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public Texture2D Cursor {
            get { return cursor; }
            set { cursor = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public Rectangle Display {
            get { return destinRect; }
            set { destinRect = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public int Width {
            get { return destinRect.Width; }
            // destinRect is a field, so setting Width or Height changes it in place.
            set { destinRect.Width = value; }
        }
        /// <summary>
        /// 
        /// </summary>
        public int Height {
            get { return destinRect.Height; }
            set { destinRect.Height = value; }
        }
    }
}
