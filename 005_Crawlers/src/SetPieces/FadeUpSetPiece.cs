/*
 * Fades a full-screen overlay of the given colour from opaque to clear over FadeTime seconds, then
 * hides the overlay and stops. Begin forces the alpha to 255, and each Update derives the alpha
 * from the elapsed set-piece time.
 */
using Microsoft.Xna.Framework;

namespace Crawlers.SetPieces
{
    class FadeUpSetPiece : SetPiece
    {
        public const string SetPieceKey = "FadeUp";
        private Color fadeColour;
        public FadeUpSetPiece(GameWorld world, Color fadeColour, float fadeTime)
            : base(world)
        {
            this.FadeColour = fadeColour;
            this.FadeTime = fadeTime;
        }
        protected override void Begin()
        {
            this.fadeColour.A = 255;
            world.DrawOverlay = true;
            world.OverlayColour = fadeColour;
        }
        protected override void Update()
        {
            // Once the time reaches FadeTime, the alpha is pinned at 0, so the else branch only
            // ever sees a ratio below 1.
            if (SetPieceTime >= FadeTime)
            {
                fadeColour.A = 0;
                Stop();
                world.DrawOverlay = false;
            }
            else
            {
                // Halfway through the fade, (1 - 0.5) * 255 = 127.5, which the byte cast truncates
                // to 127.
                fadeColour.A = (byte)((1f - (this.SetPieceTime / this.FadeTime)) * 255);
            }
            world.OverlayColour = fadeColour;
        }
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

    }
}
