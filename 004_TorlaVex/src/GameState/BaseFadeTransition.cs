using Microsoft.Xna.Framework;

namespace TorlaVex.GameState
{
    /// <summary>
    /// Transition which fades in to a colour until the mid-point and then
    /// fades back out. Derived classes apply the fade by overriding
    /// SetFadeActive and SetFadeColour.
    /// </summary>
    public class BaseFadeTransition : Transition
    {
        private float totalTime;
        private Color baseFadeColour;
        private Color fadeColour;
        private float fadeTime;

        public BaseFadeTransition(STGame game)
            : base(game)
        {
            baseFadeColour = Color.Black;
            fadeTime = 1f;
        }

        /// <summary>
        /// totalTime counts time within the current half. It is reset by Start and reduced by
        /// fadeTime at the mid-point, so any overshoot carries into the fade-out. For example, with
        /// fadeTime 1, reaching 1.2 gives the mid-point and 0.2 of fade-out.
        /// </summary>
        public override void Update(float timeStep)
        {
            totalTime += timeStep;

            if (!ReachedMidPoint)
            {
                // fading in
                if (totalTime >= fadeTime)
                {
                    fadeColour = baseFadeColour;
                    totalTime -= fadeTime;
                    ReachedMidPoint = true;
                }
                else
                {
                    // Scales the colour, including alpha, by the elapsed fraction. At 0.25 s of a
                    // 1 s fade, it is 25% of the base colour.
                    fadeColour = baseFadeColour * (totalTime / fadeTime);
                }
            }
            else if (totalTime >= fadeTime)
            {
                // finished fading out
                fadeColour = baseFadeColour * 0f;
                // Paired with SetFadeActive(true) in Start and StartFromMidPoint.
                Active = false;
                SetFadeActive(false);
            }
            else
            {
                // fading out
                fadeColour = baseFadeColour * (1f - totalTime / fadeTime);
            }

            SetFadeColour(fadeColour);
        }

        public override void Start()
        {
            base.Start();
            totalTime = 0f;
            // Multiplying by 0 gives a fully transparent colour.
            fadeColour = baseFadeColour * 0f;
            SetFadeActive(true);
            SetFadeColour(fadeColour);
        }

        public override void StartFromMidPoint()
        {
            base.StartFromMidPoint();
            totalTime = 0f;
            fadeColour = baseFadeColour;
            SetFadeActive(true);
            SetFadeColour(fadeColour);
        }

        protected virtual void SetFadeActive(bool active)
        {
        }

        protected virtual void SetFadeColour(Color fadeColor)
        {
        }

        /// <summary>
        /// Gets or sets the time in seconds taken by each half of the fade.
        /// </summary>
        public float FadeTime
        {
            get { return fadeTime; }
            // With zero, each half finishes on the next Update, and the divisions are never
            // reached.
            set { fadeTime = value; }
        }
    }
}
