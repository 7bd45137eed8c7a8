/*
 * Control that draws the text held in a StringBuilder at its Position with a tint chosen by state,
 * then draws its children; text is appended in place, and CalculateFontSize sizes the control to
 * the measured text so Bounds covers it for hit tests and layouts.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteNia
{
    public class LabelControl : Control
    {
        public StringBuilder Text { get; set; }
        public SpriteFont Font { get; set; }

        public Color SelectedTint { get; set; }
        public Color EnabledTint { get; set; }
        public Color DisabledTint { get; set; }

        public LabelControl()
            : base()
        {
            EnabledTint = Color.White;
            DisabledTint = Color.Gray;
            SelectedTint = Color.Green;

            Text = new StringBuilder();
        }

        public override void Update(float timeStep)
        {
            if (!Enabled)
            {
                return;
            }

            UpdateControls(timeStep);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }

            // Without a font the label draws nothing of its own but still draws its children;
            // disabled takes precedence over selected when choosing the tint.
            if (Font != null)
            {
                if (Enabled)
                {
                    spriteBatch.DrawString(Font, Text, Position, Selected ? SelectedTint : EnabledTint);
                }
                else
                {
                    spriteBatch.DrawString(Font, Text, Position, DisabledTint);
                }
            }

            DrawControls(spriteBatch);
        }

        public void CalculateFontSize()
        {
            if (Font == null)
            {
                return;
            }

            // The measured size is padded by one and truncated, so text measuring 37.4 by 18 gives
            // Width 38 and Height 19.
            Vector2 textSize = Font.MeasureString(Text);
            Width = (int)(textSize.X + 1);
            Height = (int)(textSize.Y + 1);
        }

        public void AppendText(string text)
        {
            Text.Append(text);
        }
    }
}
