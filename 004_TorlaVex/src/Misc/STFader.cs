/*
 * Drives a fade value between 0 and 1 over time, through the phases FadeUp, Show and FadeDown and
 * back to Idle. A caller starts it with StartFadeUp or StartFadeDown, calls Update each frame with
 * elapsed seconds, and reads FadeValue. Update advances only the current phase; when a phase's
 * time runs out, the leftover time carries into the next phase chosen by NextPhase. The flag given
 * to StartFadeUp decides whether Show leads on to FadeDown or ends in Idle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Misc
{
    public class STFader
    {
        /// <summary>
        /// Idle is the default value, so a new fader is inactive until one of the Start methods is
        /// called.
        /// </summary>
        public enum FadePhase { Idle, FadeUp, Show, FadeDown, }

        public STFader()
        {
        }

        /// <summary>
        /// Handles one phase per call; a time step larger than a whole phase still moves on by only
        /// one phase.
        /// </summary>
        public void Update(float timeStep)
        {
            if (Active)
            {
                switch (Phase)
                {
                    default:
                        return;

                    case FadePhase.FadeUp:
                        CurrentTime += timeStep;

                        // Checking completion before dividing means a FadeUpTime of 0 ends at once
                        // without a division by zero.
                        if (CurrentTime >= FadeUpTime)
                        {
                            FadeValue = 1.0f;
                            // The leftover time carries into Show; for example, 2.1 seconds into a
                            // 2-second fade leaves 0.1.
                            CurrentTime -= FadeUpTime;
                            NextPhase();
                            return;
                        }
                        else
                        {
                            // Rises linearly; with a FadeUpTime of 2, a CurrentTime of 0.5 gives
                            // 0.25.
                            FadeValue = CurrentTime / FadeUpTime;
                            return;
                        }

                    case FadePhase.Show:
                        CurrentTime += timeStep;

                        if (CurrentTime >= ShowTime)
                        {
                            CurrentTime -= ShowTime;
                            NextPhase();
                            return;
                        }
                        // FadeValue stays at the 1 set when FadeUp ended.
                        break;

                    case FadePhase.FadeDown:
                        CurrentTime += timeStep;

                        if (CurrentTime >= FadeDownTime)
                        {
                            FadeValue = 0.0f;
                            CurrentTime -= FadeDownTime;
                            NextPhase();
                            return;
                        }
                        else
                        {
                            // Falls linearly; with a FadeDownTime of 2, a CurrentTime of 0.5 gives
                            // 0.75.
                            FadeValue = 1.0f - (CurrentTime / FadeDownTime);
                            return;
                        }
                }

                
            }
        }

        private void NextPhase()
        {
            switch (Phase)
            {
                case FadePhase.FadeUp:
                    Phase = FadePhase.Show;
                    return;

                case FadePhase.Show:
                    if (proceedToFadeDown)
                    {
                        Phase = FadePhase.FadeDown;
                        // With a ShowTime of 0, subtracting it removes nothing, so the time built
                        // up during Show is dropped here instead of being carried into FadeDown.
                        if (ShowTime == 0.0f)
                            CurrentTime = 0.0f;
                    }
                    else
                        Phase = FadePhase.Idle;
                    return;

                case FadePhase.FadeDown:
                    Phase = FadePhase.Idle;
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Restarts from 0 whatever phase was running; the flag is stored for when Show ends.
        /// </summary>
        public void StartFadeUp(bool proceedToFadeDown)
        {
            FadeValue = 0.0f;
            Phase = FadePhase.FadeUp;
            this.proceedToFadeDown = proceedToFadeDown;
            CurrentTime = 0;
        }

        /// <summary>
        /// Starts fully shown and leaves the stored flag as it is; FadeDown always ends in Idle.
        /// </summary>
        public void StartFadeDown()
        {
            FadeValue = 1.0f;
            Phase = FadePhase.FadeDown;
            CurrentTime = 0.0f;
        }

        /// <summary>
        /// In seconds, the same unit as the timeStep given to Update.
        /// </summary>
        public float FadeUpTime { get; set; }

        public float FadeDownTime { get; set; }

        public float ShowTime { get; set; }

        /// <summary>
        /// Time spent in the current phase, which may start above 0 when leftover time carried
        /// over.
        /// </summary>
        public float CurrentTime { get; private set; }

        public bool Active { get { return Phase != FadePhase.Idle; } }

        public FadePhase Phase { get; private set; }

        /// <summary>
        /// Stays between 0 and 1 in the fading phases and keeps its last value while Idle.
        /// </summary>
        public float FadeValue { get; private set; }
        private bool proceedToFadeDown = false;
    }
}
