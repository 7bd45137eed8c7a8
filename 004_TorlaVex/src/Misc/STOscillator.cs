/*
 * Samples a sine wave over time: each Update advances a phase angle by Frequency cycles per unit
 * of timeStep and sets Value to Amplitude times STMaths.Sin of that angle.
 */
using Microsoft.Xna.Framework;



namespace TorlaVex.Misc
{
    /// <summary>
    /// Simple oscillator class based on the form 'sinf = Amplitude * sin(frequency * angle)'
    /// </summary>
    public class STOscillator
    {
        #region Variables

        /// <summary>
        /// Stays 0 until the first Update, even if the starting angle is non-zero.
        /// </summary>
        private float value;

        #endregion

        #region Constructor
        
        public STOscillator() : this(0.0f) 
        {
        }

        public STOscillator(float startingAngle)
        {
            Amplitude = 1.0f;
            Frequency = 1.0f;
            Angle = startingAngle;
        }

        #endregion

        #region Update

        public void Update(float timeStep)
        {
            // One cycle is 2π, so Frequency 1 with a timeStep of 0.25 adds π/2.
            float angleDelta = Frequency * MathHelper.TwoPi * timeStep;

            Angle += angleDelta;            
            // Wrapping keeps the angle within [-π, π] over long runs.
            Angle = MathHelper.WrapAngle(Angle);

            value = STMaths.Sin(Angle) * Amplitude;
        }

        #endregion

        #region Properties

        public float Value
        {
            get
            {
                return value;
            }
        }

        public float Angle
        {
            get;
            private set;
        }

        public float Amplitude
        {
            get;
            set;
        }

        public float Frequency
        {
            get;
            set;
        }

        #endregion

    }
}
