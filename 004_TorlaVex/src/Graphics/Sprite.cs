/*
 * Keeps named SpriteAnimation objects and forwards update and draw calls to the selected one,
 * supplying tint colour, depth, size and flip settings. The current name starts empty, so nothing
 * animates until SetCurrentAnimation names an added animation. Draw passes the stored width and
 * height to that animation's DrawCurrentFrame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TorlaVex.Collision;
using TorlaVex.Collision.Collision2D;

namespace TorlaVex.Graphics
{
    /// <summary>
    /// Sprite class to wrap frequently used functions for drawing and animating normal sprites
    /// </summary>
    public class Sprite
    {
        #region Variables
        
        protected Dictionary<string, SpriteAnimation> animations;

        /// <summary>
        /// The name is not checked against the dictionary when set, so it may name an animation
        /// that does not exist.
        /// </summary>
        protected string currentAnimation = "";
        protected Color colour;
        protected float depth = 1.0f;

        protected bool visible = true;

        protected SpriteEffects effect;

        private bool scaleToSize;
        private int width, height;

        #endregion

        #region Constructor

        public Sprite(STGame game)
        {
            Game = game;
            animations = new Dictionary<string, SpriteAnimation>();
            colour = Color.White;
        }

        #endregion

        #region Update and Draw

        public void Update(float timeStep)
        {
            // An unknown or unset name is skipped, so Update does not throw for a missing
            // animation.
            if (animations.ContainsKey(currentAnimation))
            {
                animations[currentAnimation].Update(timeStep);
            }
        }

        public void Draw(Vector2 position, float rotation)
        {
            // Draw only checks that some animation exists. Once any animation is added,
            // currentAnimation must be one of its keys, or the dictionary lookup throws
            // KeyNotFoundException.
            if (animations.Count > 0)
            {
                SpriteAnimation animation = animations[currentAnimation];
                animation.DrawCurrentFrame(position, width, height, colour, rotation, effect, depth);
            }
        }

        public void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        #endregion

        #region Animations

        public void AddAnimation(string name, SpriteAnimation animation)
        {
            // Dictionary.Add throws ArgumentException for a name that was already added.
            animations.Add(name, animation);
        }

        public bool IsCurrentAnimation(string name)
        {
            return (currentAnimation == name);
        }

        /// <summary>
        /// Returns null instead of throwing when the current name has no animation.
        /// </summary>
        public SpriteAnimation GetCurrentAnimation()
        {
            if (animations.ContainsKey(currentAnimation))
                return animations[currentAnimation];

            return null;
        }

        public void SetCurrentAnimation(string name)
        {
            currentAnimation = name;
        }

        public Dictionary<string, SpriteAnimation> Animations
        {
            get { return animations; }
        }

        #endregion

        #region Effects

        public void FlipHorizontallly(bool flip)
        {
            // Each flip method replaces the effect outright, so flipping one axis clears a flip on
            // the other, and passing false clears both.
            if (flip)
                effect = SpriteEffects.FlipHorizontally;
            else
                effect = SpriteEffects.None;
        }

        public void FlipVertically(bool flip)
        {
            if (flip)
                effect = SpriteEffects.FlipVertically;
            else
                effect = SpriteEffects.None;
        }

        #endregion
        
        #region Properties

        public Color Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        public byte Alpha
        {
            get
            {
                return colour.A;
            }

            set
            {
                // Rebuilds the colour with the same red, green and blue, changing only the alpha
                // byte.
                colour = new Color(colour.R, colour.G, colour.B, value);
            }
        }

        public bool ScaleToSize
        {
            get
            {
                return scaleToSize;
            }
            set
            {
                scaleToSize = value;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public float Depth
        {
            get
            {
                return depth;
            }
            set
            {
                depth = value;
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }

        /// <summary>
        /// Read-only; it changes only through FlipHorizontallly or FlipVertically.
        /// </summary>
        public SpriteEffects Effect
        {
            get
            {
                return effect;
            }
        }

        public STGame Game
        {
            get;
            private set;
        }

        #endregion
    }
}
