/*
 * A single-line text box. On each Update it scans a fixed map of keys, appends the character for
 * any key pressed this frame, and uses Shift to choose case. Backspace removes the last character,
 * and held keys repeat once repeatTime has passed. Update also moves the cursor's brightness up
 * and down. Draw paints the background, then a cursor just after the end of the text, then the
 * text itself. The constructor loads a font and textures from the world by name, so those entries
 * must already exist.
 */
using TorlaVex.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using TorlaVex.Input;

namespace Crawlers.UI
{
	class TextInput : TalteNia.Control
	{
		protected GameWorld world;
		protected Dictionary<string, Keys> keys;
		protected Rectangle destinRect;
		protected RegionedTexture background;
		protected Texture2D cursor;
		protected SpriteFont font;
		/// <summary>
		/// The new modifier hides the base Control field of the same name; the methods here use
		/// this field.
		/// </summary>
		protected new Color backgroundColour;
		protected Color cursorColour;
		private Rectangle cursorSize;
		/// <summary>
		/// Seconds since any character was added or removed; all keys share this one repeat timer.
		/// </summary>
		protected float lastKeyPrintTime = 0;
		protected string line = "";

        //cursor properties
		protected float cursorFlash = 1.0f;
        /// <summary>
        /// At 0.01 per update, the cursor takes about 100 updates to fade from full brightness to
        /// zero.
        /// </summary>
        protected float cursorFlashRate = 0.01f; //brightness modification per update
        protected float cursorFlashDirection = 1f;
        /// <summary>
        /// Seconds a key must stay held after the last printed character before it repeats.
        /// </summary>
        protected float repeatTime = 0.25f;

		public TextInput(GameWorld world)
		{
			this.world = world;
            destinRect = new Rectangle(0, 0, 100, 20);

			//default values
			font = world.Fonts["TextBox"];
            background = new RegionedTexture(world.Textures["TextBox"]);
			background.LeftRegion = 0.3f;
			background.RightRegion = 0.3f;
			background.TopRegion = 0.3f;
			background.BottomRegion = 0.3f;

            cursor = world.Textures["WhiteSquare"];
            cursorSize = new Rectangle();
            // The cursor is as wide as an "O" in this font; its height and position are set in
            // Draw.
            var charSize = font.MeasureString("O");
            cursorSize.Width = (int)charSize.X;

			backgroundColour = new Color(0.25f, 0.00f, 0.25f, 0.5f);
			cursorColour = new Color(1.00f, 1.00f, 1.00f, 0.5f);

			// ToUpper and ToLower change only the letters, so symbol keys give the same character
			// with or without Shift (for example, Shift with OemPlus still adds "=").
			keys = new Dictionary<string,Keys>();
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
			keys.Add(",", Keys.OemComma);
			keys.Add(".", Keys.OemPeriod);
			keys.Add("-", Keys.OemMinus);
		}

		public void Update(GameTime gameTime)
		{
			float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			lastKeyPrintTime += deltaTime;

			foreach (KeyValuePair<string, Keys> pair in keys)
			{
				// If the last character was printed 0.3 s ago and the key is still held, this
				// counts as a press. Printing resets the timer, so the next repeat waits another
				// 0.25 s. Several keys pressed in one frame are all appended, in dictionary order.
				bool pressThisFrame = InputManager.WasKeyPressed(pair.Value) || (InputManager.IsKeyHeld(pair.Value) && (lastKeyPrintTime > repeatTime));

				if (pressThisFrame)
				{
					if (InputManager.IsKeyHeld(Keys.LeftShift) || InputManager.IsKeyHeld(Keys.RightShift))
					{
						line += pair.Key.ToUpper();
					}
					else
					{
						line += pair.Key.ToLower();
					}
					lastKeyPrintTime = 0;
				}
			}

			bool backPress = InputManager.WasKeyPressed(Keys.Back) || (InputManager.IsKeyHeld(Keys.Back) && (lastKeyPrintTime > repeatTime));

			// When the line is empty, Backspace does nothing and the repeat timer is not reset.
			if (backPress && line.Length >= 1)
			{
				line = line.Substring(0, line.Length - 1);
				lastKeyPrintTime = 0;
			}

			if (cursor != null)
			{
				//update cursor flashing
				cursorFlash += cursorFlashRate * cursorFlashDirection;
				if (cursorFlash > 1.0f)
				{
					cursorFlashDirection *= -1f;
					// Reflects the overshoot back below 1. For example, 1.005 becomes 1 − 0.005 =
					// 0.995, and the direction turns negative.
					cursorFlash = 1f - cursorFlash % 1f;
				}
				else if (cursorFlash < 0.0f)
				{
					cursorFlashDirection *= -1f;
					// Reflects the undershoot back above 0. For example, −0.004 becomes 0.004, and
					// the direction turns positive.
					cursorFlash = 0f + cursorFlash * -1f;
				}
			}
		}

		public void Draw()
		{
			background.Draw(world.SpriteBatch, destinRect, backgroundColour);

			if (cursor != null)
			{
				Vector2 pointSize = font.MeasureString(line);
				// The text's measured width places the cursor right after its last character,
				// since the text below is drawn from the box's top-left corner with no padding.
				cursorSize.X = destinRect.X + (int)pointSize.X;
				cursorSize.Y = destinRect.Y;
				cursorSize.Height = destinRect.Height;
				// Multiplying a Color by a float scales every channel, including alpha, so the
				// cursor fades between 0 and its base alpha of 0.5.
				world.SpriteBatch.Draw(cursor, cursorSize, cursorColour * cursorFlash);
			}

			world.SpriteBatch.DrawString(font, line, new Vector2(destinRect.X, destinRect.Y), Color.White);
		}

		/// <summary>
		/// Moves the box without changing its width or height.
		/// </summary>
		public void SetPosition(int x, int y)
		{
			destinRect.X = x;
			destinRect.Y = y;
		}

		public void SetLine(string newLine)
		{
			// Replaces the text; the cursor moves to its new end on the next Draw.
			this.line = newLine;
		}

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

		public string Line
		{
			get { return line; }
			set { line = value; }
		}
	}
}
