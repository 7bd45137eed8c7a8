/*
 * Darkens the world overlay to full colour over fadeTime and flags the midpoint, then lightens it
 * back over another fadeTime and switches the overlay off. Start begins from a transparent overlay
 * and StartFromMidPoint from a fully opaque one, so the second half can be played alone. Update
 * must run each step for the overlay colour to change.
 */
using System.Linq;
using TorlaVex;
using Microsoft.Xna.Framework;

namespace Crawlers.World
{
    /// <summary>
    /// A fade to black / or fade from black transition.
    /// </summary>
    class FadeTransition : CrawlersTransition
    {
        /// <summary>
        /// Time elapsed within the current half, not the whole transition.
        /// </summary>
        float totalTime;

        Color baseFadeColour;
        Color fadeColour;
        float fadeTime;        

        public FadeTransition(GameWorld world)
            : this(world, 1)
        {}

        public FadeTransition(GameWorld world, float fadeTime)
            : base(world)
        {
            baseFadeColour = Color.Black;
            this.fadeTime = fadeTime;
        }

        public override void  Update(float timeStep)
        {
            totalTime += timeStep;

            if (!ReachedMidPoint)
            {
                if (totalTime >= fadeTime)
                {
                    fadeColour = baseFadeColour;

                    // Carrying the overshoot into the second half keeps timing even: with fadeTime
                    // 1 and totalTime 1.25, 0.25 remains, so the fade back starts 0.25 in.
                    totalTime -= fadeTime;

                    ReachedMidPoint = true;
                }
                else
                {
                    // Multiplying an XNA Color scales all four channels, alpha included: at a
                    // quarter of fadeTime the overlay is black at quarter alpha.
                    fadeColour = baseFadeColour * (totalTime / fadeTime);
                }
            }
            else
            {
                if (totalTime >= fadeTime)
                {
                    fadeColour = baseFadeColour * 0;

                    Active = false;
                    world.DrawOverlay = false;
                }
                else
                {
                    fadeColour = baseFadeColour * (1 - (totalTime / fadeTime));
                }
            }

            world.OverlayColour = fadeColour;
        }

        public override void Start()
        {
            base.Start();

            totalTime = 0;

            fadeColour = baseFadeColour * 0;

            world.DrawOverlay = true;
            world.OverlayColour = fadeColour;
        }

        public override void StartFromMidPoint()
        {
            base.StartFromMidPoint();

            totalTime = 0;
            fadeColour = baseFadeColour;

            world.DrawOverlay = true;
            world.OverlayColour = fadeColour;
        }


        #region Properties

        public float FadeTime
        {
            get { return fadeTime; }
            set { fadeTime = value; }
        }

        #endregion
    }
}
