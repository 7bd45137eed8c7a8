/*
 * Counts elapsed time up to a target set by Start and reports progress as Value, clamped to 0..1.
 * Update advances only while CurrentTime is below Time.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex.Misc
{
    public class STTimer
    {
        public STTimer() { }

        public void Update(float timeStep)
        {
            if (Active)
            {
                CurrentTime += timeStep;
                Value = MathHelper.Min(1, CurrentTime / Time);
            }
        }

        public void Start(float time)
        {
            Time = time;
            // Value is not reset here and keeps its old value until the next Update.
            CurrentTime = 0;
        }

        public float Time { get; private set; }
        public float CurrentTime { get; private set; }

        public bool Active { get {
            return CurrentTime < Time;
        } }

        public float Remainder { 
            get{
                // Zero or negative while the timer is active, and the overshoot past Time once it
                // has finished.
                return CurrentTime - Time;
            }
        }

        public float Value { get; private set; }
    }
}
