/*
 * Flow layout that stays active after placing the controls and, on each update, shifts every child
 * by part of the gap between the layout origin and the first enabled selected child, easing that
 * child toward the origin.
 */
using Microsoft.Xna.Framework;

namespace TalteNia
{
    public class AutoScrollFlowLayout : FlowLayout
    {
        public float ScrollSpeed { get; set; }

        public AutoScrollFlowLayout()
            : base()
        {
            ScrollSpeed = 6;
        }

        public override void Activated()
        {
            if (controlsContainer == null)
            {
                Active = false;
                return;
            }

            // The base pass places the controls and clears Active, so Active is set again
            // afterwards to keep scrolling.
            base.Activated();

            Active = true;
        }

        public override void Update(float timeStep)
        {
            if (Active)
            {
                int index = controlsContainer.GetFirstSelectedIndex();

                if (index >= 0)
                {
                    Control control = controlsContainer[index];

                    // With the default ScrollSpeed 6 and a 1/60 step the factor is 0.1, so a
                    // selected child at X 200 with the layout at X 0 moves all children by -20.
                    float offsetX = (X - control.X) * (ScrollSpeed * timeStep);
                    float offsetY = (Y - control.Y) * (ScrollSpeed * timeStep);

                    if (offsetX != 0.0f ||
                        offsetY != 0.0f)
                    {
                        foreach (Control thisControl in controlsContainer.Controls)
                        {
                            thisControl.X += offsetX;
                            thisControl.Y += offsetY;
                        }
                    }
                }
            }
        }
    }
}
