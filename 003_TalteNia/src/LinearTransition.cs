/*
 * Transition whose Value falls linearly from 1 to 0 over transitionLength, measured in accumulated
 * time steps.
 */
namespace TalteNia
{
    public class LinearTransition : Transition
    {
        public LinearTransition()
        {

        }

        public LinearTransition(float transitionLength)
        {
            this.transitionLength = transitionLength;
        }

        public override void Update(float timeStep)
        {
            if (Active)
            {
                // With length 0.5 and steps of 0.1, Value reads 0.8, 0.6, 0.4 and so on; once
                // elapsed time passes the length, Value is pinned to 0 and the transition ends.
                currentTime += timeStep;
                Value = 1.0f - (currentTime / transitionLength);

                if (currentTime > transitionLength)
                {
                    Value = 0.0f;
                    End();
                }
            }
        }

        /// <summary>
        /// Resets elapsed time and Value so every start begins from full; Begin(float) on the base
        /// class also ends up here after storing the length.
        /// </summary>
        public override void Begin()
        {
            Active = true;
            currentTime = 0.0f;
            Value = 1.0f;
        }

        public override void End()
        {
            Active = false;
        }
    }
}
