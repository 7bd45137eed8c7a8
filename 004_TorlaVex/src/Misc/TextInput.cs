/*
 * Provides a one-line text box that is driven each frame while Active is true. Update appends
 * characters for keys that are newly pressed or held past the repeat delay, and handles backspace.
 * On the Enter release after the latching press, it deactivates the box and passes the line to
 * Callback. Draw renders the background, then a fading cursor placed after the text, then the text
 * itself. Update and Draw share the line and cursorFlash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using TorlaVex.Input;
using TorlaVex.Misc;
using TorlaVex.Graphics;

namespace TorlaVex.Misc
{
    public class TextInput
    {
        #region Declarations

        /// <summary>
        /// Receives the finished line once Enter is released.
        /// </summary>
        public delegate void ReturnCallback(String textInput);

        #endregion

        #region Fields

        protected STGame game;
        /// <summary>
        /// Maps the text to append to the key that produces it. Letters are stored in upper case
        /// and lowered in Update unless Shift is held. Case changes do not affect digits and
        /// symbols, so Shift+1 still appends "1".
        /// </summary>
        protected Dictionary<String, Keys> keys;

        protected Rectangle destinRect;
        protected String line = "";

        protected RegionedTexture background;
        protected Texture2D cursor;
        protected SpriteFont font;

        protected Color backgroundColour;
        protected Color cursorColour;

        Rectangle cursorSize;

        /// <summary>
        /// Alpha multiplier for the cursor. It moves back and forth between 0 and 1.
        /// </summary>
        protected float cursorFlash = 1f;
        /// <summary>
        /// Applied once per Update call rather than per second. At 0.01, one fade from 1 to 0 takes
        /// 100 updates.
        /// </summary>
        protected float cursorFlashRate = 0.01f;

        protected float cursorFlashDirection = 1f;

        /// <summary>
        /// Seconds since any character was appended or deleted. Every key and backspace share this
        /// one timer.
        /// </summary>
        protected float lastKeyPrintTime = 0f;

        protected float repeatTime = 0.25f;

        /// <summary>
        /// Latches the first Enter press so that the line is sent when Enter is released.
        /// </summary>
        protected bool returnPressed = false;

        #endregion

        #region Constructors

        public TextInput(STGame game)
        {
            this.game = game;

            destinRect = new Rectangle(0, 0, 100, 20);
            font = game.DebugFont;
            background = new RegionedTexture(game.Textures["WhiteSquare"]);
            background.LeftRegion = background.RightRegion = background.TopRegion = background.BottomRegion = 0.3f;
            cursor = game.Textures["WhiteSquare"];

            // Must run after font is assigned, because the cursor width is measured with that
            // font.
            CalculateCursorSize();

            backgroundColour = new Color(0.25f, 0f, 0.25f, 0.5f);
            cursorColour = new Color(1f, 1f, 1f, 0.5f);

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
            // This entry appends a comma followed by a space.
            keys.Add(", ", Keys.OemComma);
            keys.Add(".", Keys.OemPeriod);
            keys.Add("-", Keys.OemMinus);
        }

        #endregion

        #region Methods

        public void Update(GameTime gameTime)
        {
            if (!Active)
                return;

            bool keyPressed = false;

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            lastKeyPrintTime += deltaTime;

            //Handle typing
            foreach (KeyValuePair<String, Keys> k in keys)
            {
                // The second part makes held keys repeat. At 60 updates a second with repeatTime
                // 0.25, the timer first exceeds 0.25 on the 16th frame (about 0.267 s), so a held
                // key repeats at that interval.
                keyPressed = (InputManager.WasKeyPressed(k.Value) || (InputManager.IsKeyHeld(k.Value) && lastKeyPrintTime > repeatTime));

                if (keyPressed)
                {
                    if (InputManager.IsKeyHeld(Keys.LeftShift) || InputManager.IsKeyHeld(Keys.RightShift))
                        line += k.Key.ToUpper();
                    else
                        line += k.Key.ToLower();

                    // Resetting the shared timer means other held keys cannot repeat later in this
                    // same pass, although newly pressed keys still append.
                    lastKeyPrintTime = 0f;
                }
            }

            //Special Characters
            keyPressed = (InputManager.WasKeyPressed(Keys.Back) || (InputManager.IsKeyHeld(Keys.Back) && lastKeyPrintTime > repeatTime));

            // An empty line is left alone. Backspace uses the same repeat timer as typing.
            if (keyPressed && line.Length >= 1)
            {
                line = line.Substring(0, line.Length - 1);
                lastKeyPrintTime = 0f;
            }

            //Send string 
            if (!returnPressed && InputManager.WasKeyPressed(Keys.Enter))
            {
                returnPressed = true;
            }
            else if (InputManager.WasKeyReleased(Keys.Enter))
            {
                Active = false;
                if (Callback != null)
                    Callback(line);
            }

            //Update cursor flash
            if (cursor != null)
            {
                cursorFlash += cursorFlashRate * cursorFlashDirection;

                if (cursorFlash > 1f)
                {
                    cursorFlashDirection *= -1f;
                    // Reflects any overshoot back below 1. For example, 1.005 becomes 0.995, and
                    // the direction becomes -1.
                    cursorFlash = 1f - (cursorFlash % 1f);
                }
                else if (cursorFlash < 0f)
                {
                    cursorFlashDirection *= -1f;
                    // Reflects any undershoot back above 0. For example, -0.004 becomes 0.004.
                    cursorFlash = 0f + (cursorFlash * -1f);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!Active)
                return;

            background.Draw(spriteBatch, destinRect, backgroundColour);

            if (cursor != null)
            {
                Vector2 lineDimensions = font.MeasureString(line);
                // Places the cursor just after the last drawn character by measuring the full line
                // with the current font.
                cursorSize.X = destinRect.X + (int)lineDimensions.X;
                cursorSize.Y = destinRect.Y;
                cursorSize.Height = destinRect.Height;
                // Multiplying the colour by cursorFlash scales every channel, including alpha, so
                // the cursor fades in and out.
                spriteBatch.Draw(cursor, cursorSize, cursorColour * cursorFlash);
            }

            spriteBatch.DrawString(font, line,
                new Vector2(destinRect.X, destinRect.Y),
                Color.White);
        }

        /// <summary>
        /// Moves the box without changing its width or height.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            destinRect.X = x;
            destinRect.Y = y;
        }

        public void SetLine(String newLine)
        {
            line = newLine;
        }

        private void CalculateCursorSize()
        {
            cursorSize = new Rectangle();
            Vector2 size = this.font.MeasureString("O");
            // The cursor is as wide as the letter O in this font. Its X, Y and Height are filled
            // in during each Draw call.
            cursorSize.Width = (int)size.X;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to false, so both Update and Draw do nothing until this is set. Update sets it
        /// back to false when a line is sent.
        /// </summary>
        public Boolean Active { get; set; }

        public Texture2D Cursor 
        { 
            get { return cursor; } 
            set { cursor = value; } 
        }

        public Rectangle Display
        { 
            get { return destinRect; } 
            set { destinRect = value; } 
        }

        public int Width
        { 
            get { return destinRect.Width; } 
            set { destinRect.Width = value; } 
        }

        public int Height
        { 
            get { return destinRect.Height; } 
            set { destinRect.Height = value; } 
        }

        public String Line
        { 
            get { return line; }
            set { line = value; } 
        }

        public SpriteFont Font
        { 
            get { return font; } 
            // The setter recomputes the cursor width so that it matches the new font.
            set { font = value; CalculateCursorSize(); } 
        }

        public RegionedTexture Background
        { 
            get { return background; } 
            set { background = value; } 
        }

        public Color BackgroundColour
        { 
            get { return backgroundColour; } 
            set { backgroundColour = value; } 
        }

        public Color CursorColour
        { 
            get { return cursorColour; } 
            set { cursorColour = value; } 
        }

        public float CursorFlashRate
        { 
            get { return cursorFlashRate; } 
            set { cursorFlashRate = value; } 
        }

        public float RepeatTime
        { 
            get { return repeatTime; } 
            set { repeatTime = value; } 
        }

        /// <summary>
        /// May be null. Update checks for null before calling it.
        /// </summary>
        public ReturnCallback Callback { get; set; }

        #endregion
    }
}
