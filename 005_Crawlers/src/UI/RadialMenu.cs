/*
 * A ring of text captions chosen by stick direction. AddItem splits the full circle into equal
 * arcs and re-lays every existing item each time. SetSelectedVector turns the stick into an angle,
 * and SetSelectedAngle finds the arc holding it, selecting that item only if enabled and playing a
 * move sound on entering a new arc. Action plays a select sound and passes the selected caption to
 * the callback. Draw, only while Show is set, draws the backdrop sprite and each caption in its
 * disabled, selected or normal colour, offset by Position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Graphics;
using TorlaVex.Misc;

namespace Crawlers.UI
{
    class RadialMenu
    {
        protected GameWorld game;
        protected List<RadialMenuItem> menuItems = new List<RadialMenuItem>();
        /// <summary>
        /// Null when the stick is centred or rests in a disabled item's arc; Action then does
        /// nothing.
        /// </summary>
        protected RadialMenuItem selectedItem;
        // The item whose arc the stick is in, selected or not, so the move sound plays once on
        // entering an arc.
        private RadialMenuItem arcItem;
        protected MenuCallBack callBack;
        protected string font;
        protected Sprite sprite;
        private int radius = 50;
        private bool show;

        private Vector2 position = Vector2.Zero;
        private float selectedAngle = -1;
        protected Color itemColour, itemSelectedColour, itemShadowColour, disabledColour;

        private Cue menuSelectCue, menuMoveCue;


        public RadialMenu(GameWorld game, MenuCallBack callBack, string font, Sprite sprite, Color itemColour, Color itemSelectedColour, Color itemShadowColour, Color disabledColour)
        {
            this.game = game;
            this.callBack = callBack;
            this.font = font;
            this.sprite = sprite;
            this.itemColour = itemColour;
            this.itemSelectedColour = itemSelectedColour;
            this.itemShadowColour = itemShadowColour;
            this.disabledColour = disabledColour;

            this.menuSelectCue = game.SoundSystem.GetCue("MenuSelect");
            this.menuMoveCue = game.SoundSystem.GetCue("MenuMove");
        }

        public virtual void Draw()
        {
            if (show)
            {
                // Default Sprite
                if (this.sprite != null)
                {
                    this.sprite.Draw(position, 0);
                }

                // Item
                foreach (RadialMenuItem item in this.menuItems)
                {
                    // Disabled is tested first, so an item disabled through SetItemEnabled while
                    // selected is drawn in the disabled colour.
                    if (!item.Enabled)
                    {
                        this.game.SpriteBatch.DrawString(game.Fonts[font], item.Caption, item.Position + position, this.disabledColour);
                        continue;
                    }

                    if (item.Selected)
                    {
                        this.game.SpriteBatch.DrawString(game.Fonts[font], item.Caption, item.Position + position, this.itemSelectedColour);
                        continue;
                    }

                    this.game.SpriteBatch.DrawString(game.Fonts[font], item.Caption, item.Position + position, this.itemColour); 
                }
            }
        }
        public void SetSelectedVector(Vector2 vector)
        {
            // Dead zone: when both components lie within ±0.1, the stick counts as centred and the
            // selection is cleared.
            if (vector.X < 0.1f && vector.X > -0.1f && vector.Y < 0.1f && vector.Y > -0.1f)
            {
                this.SetSelectedAngle(-1);
                return;
            }

            Vector2 _vector = vector;
            _vector.X = -_vector.X;

            float angle = STMaths.CalculateAngle(Vector2.Zero, _vector);
            this.SetSelectedAngle(angle);
        }
        public void SetSelectedAngle(float angle)
        {
            selectedAngle = angle;
            // Any negative angle clears both the selection and the arc item, so the next arc
            // entered plays the move sound again.
            if(angle < 0)
            {
                this.UnselectAll();
                this.selectedItem = null;
                this.arcItem = null;
                return;
            }
            foreach (RadialMenuItem item in this.menuItems)
            {
                // The lower bound is inclusive and the upper exclusive, so an angle on a boundary
                // belongs to the next item. An angle that matches no arc leaves the current
                // selection unchanged.
                if(angle >= item.AngleLower && angle < item.AngleUpper)
                {
                    // The move sound plays only when the arc changes, including when moving into a
                    // disabled item's arc.
                    if (this.arcItem != item)
                    {
                        this.game.SoundSystem.PlayCue(ref this.menuMoveCue);
                    }
                    this.arcItem = item;
                    // The previous selection is cleared before the enabled test, so pointing at a
                    // disabled item leaves nothing selected.
                    if (this.selectedItem != null)
                    {
                        this.selectedItem.Selected = false;
                        this.selectedItem = null;
                    }
                    if (!item.Enabled)
                    {
                        break;
                    }
                    this.selectedItem = item;
                    this.selectedItem.Selected = true;
                    break;
                }
            }
        }
        public void Action()
        {
            if (this.selectedItem != null)
            {
                this.game.SoundSystem.PlayCue(ref this.menuSelectCue);
                // The callback receives only the caption, so items that share a caption cannot be
                // told apart.
                this.callBack(selectedItem.Caption);
            }
        }
        public void SetItemEnabled(string caption, bool enable)
        {
            foreach (RadialMenuItem item in this.menuItems)
            {
                // Every item with a matching caption is changed, not just the first.
                if (item.Caption == caption)
                {
                    item.Enabled = enable;
                }
            }
        }
        public void AddItem(string caption)
        {
            // Example: adding a third item gives a range of 2π/3. The two existing items become
            // [0, 2π/3) and [2π/3, 4π/3), and the new item takes [4π/3, 2π).
            float range = MathHelper.TwoPi / (this.menuItems.Count + 1);

            float currentAngle = 0f;
            foreach (RadialMenuItem item in this.menuItems)
            {
                item.AngleLower = currentAngle;
                currentAngle += range;
                item.AngleUpper = currentAngle;
                item.CalculatePosition();
            }

            // The new arc begins where the last re-laid arc ended.
            RadialMenuItem newItem = new RadialMenuItem(this, caption, currentAngle, currentAngle + range);
            this.menuItems.Add(newItem);
            // Caption positions use Radius and the font at the time they are laid out. Changing
            // Radius or Font later does not move existing captions until the next AddItem or
            // caption change.
            newItem.CalculatePosition();
        }
        private void UnselectAll()
        {
            foreach (RadialMenuItem item in this.menuItems)
            {
                item.Selected = false;
            }
        }

        protected SpriteFont GetFont()
        {
            return this.game.Fonts[font];
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public Sprite Sprite
        {
            get { return sprite; }
            set { sprite = value; }
        }
        public string Font
        {
            get { return font; }
            set { font = value; }
        }
        public int Radius
        {
            get { return radius; }
            set 
            { 
                this.radius = value; 
                // The backdrop sprite is resized to the circle's diameter; for example, a radius
                // of 50 gives 100 by 100.
                sprite.SetSize(radius * 2, radius * 2);
                sprite.ScaleToSize = true; 
            }
        }
        public bool Show
        {
            get { return show; }
            set { show = value; }
        }

        public class RadialMenuItem
        {
            private RadialMenu menu;
            private string caption;
            private bool selected, enabled = true;
            private float angleLower, angleUpper;
            private Vector2 position;

            public RadialMenuItem(RadialMenu menu, string caption, float angleLower, float angleUpper)
            {
                this.menu = menu;
                this.caption = caption;

                this.angleUpper = angleUpper;
                this.angleLower = angleLower;
            }

            public void CalculatePosition()
            {
                // The caption is anchored at the middle of its arc.
                float angle = this.angleLower + (this.angleUpper - this.angleLower) / 2;
                float cos = STMaths.Cos(angle);
                float sin = STMaths.Sin(angle);

                float x = cos * menu.Radius;
                // Y is negated because screen Y grows downward, so positive angles place captions
                // above the centre.
                float y = sin * -menu.Radius;
               
                SpriteFont font = menu.GetFont();
                Vector2 size = font.MeasureString(caption);

                // Cosine of a quarter turn is not exactly 0 in floats, so under half a pixel
                // counts as centred.
                if (System.Math.Abs(x) < 0.5f)
                {
                    // Captions near the vertical axis are centred horizontally. Captions on the
                    // left are shifted by their full width so they end at the anchor point, and
                    // captions on the right start at it.
                    x -= size.X / 2;
                }
                else if(x < 0)
                {
                    x -= size.X;
                }

                // Every caption is centred vertically on its anchor point.
                y -= size.Y / 2;
                
                // The position is relative to the menu's centre; Draw adds the menu's Position.
                this.position.X = x;
                this.position.Y = y;
            }

            public string Caption
            {
                get { return caption; }
                set 
                { 
                    caption = value;
                    this.CalculatePosition();
                }
            }
            public bool Selected
            {
                get { return selected; }
                set { selected = value; }
            }

            public float AngleLower
            {
                get { return angleLower; }
                set { angleLower = value; }
            }

            public float AngleUpper
            {
                get { return angleUpper; }
                set { angleUpper = value; }
            }

            public Vector2 Position
            {
                get { return position; }
            }

            public bool Enabled
            {
                get { return enabled; }
                set { enabled = value; }
            }
        }

        public delegate void MenuCallBack(string actionedMenuItem);
    }
}
