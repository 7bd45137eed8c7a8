/*
 * Control that draws a texture stretched to its rounded Bounds with a tint chosen by state, then
 * draws its children; a disabled control skips its own and its children's updates, and an
 * invisible one draws nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteNia
{
    public class ImageControl : Control
    {
        public Texture2D Image { get; set; }

        public Color SelectedTint { get; set; }
        public Color EnabledTint { get; set; }
        public Color DisabledTint { get; set; }

        public ImageControl()
            : base()
        {
            EnabledTint = Color.White;
            DisabledTint = Color.Gray;
            SelectedTint = Color.Green;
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

            if (Image != null)
            {
                // Disabled takes precedence over selected, so a selected control that is disabled
                // is drawn with DisabledTint.
                if (Enabled)
                {
                    spriteBatch.Draw(Image, Bounds, Selected ? SelectedTint : EnabledTint);
                }
                else
                {
                    spriteBatch.Draw(Image, Bounds, DisabledTint);
                }
            }

            DrawControls(spriteBatch);
        }
    }
}
