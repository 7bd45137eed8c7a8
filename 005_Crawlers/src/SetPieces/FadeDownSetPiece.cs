/*
 * Set piece that fades the world overlay to a chosen colour: Begin shows the overlay fully
 * transparent, and each Update raises the alpha in proportion to elapsed set-piece time until
 * FadeTime, then holds it opaque and stops.
 */
using Microsoft.Xna.Framework;

namespace Crawlers.SetPieces
{
    /// <summary>
    /// Fades to colour over a set amount of time
    /// </summary>
    class FadeDownSetPiece : SetPiece
    {
        public const string SetPieceKey = "FadeDown";

        Color fadeColour;

        public Color FadeColour
        {
            get { return fadeColour; }
            set { fadeColour = value; }
        }

        public float FadeTime
        {
            get;
            set;
        }

        public FadeDownSetPiece(GameWorld world, Color fadeColour, float fadeTime)
            : base(world)
        {
            this.fadeColour = fadeColour;
            FadeTime = fadeTime;
        }

        protected override void Begin()
        {
            // Only alpha is zeroed, so the overlay keeps the chosen RGB and starts invisible.
            this.fadeColour.A = 0;
            world.DrawOverlay = true;
            world.OverlayColour = fadeColour;
        }

        protected override void Update()
        {
            if (SetPieceTime >= FadeTime)
            {
                fadeColour.A = 255;
                Stop();
            }
            else
            {
                // Example: FadeTime 2 and SetPieceTime 0.5 give 0.25 × 255 = 63.75, truncated to
                // 63 by the byte cast.
                fadeColour.A = (byte)((SetPieceTime / FadeTime)* byte.MaxValue);
            }

            world.OverlayColour = fadeColour;
        }
    }
}
