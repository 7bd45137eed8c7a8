/*
 * Turns an analogue axis value into repeated discrete pulses: a negative value outside the dead
 * zone sets Up, a positive one sets Down, at most once per RepeatInterval in timeStep units.
 */
#region Using Statements
#endregion

namespace TorlaVex.Input {
    /// <summary>
    /// 
    /// </summary>
    public class AnalogueControlHelper {
        private float remainingBlock;

        /// <summary>
        /// 
        /// </summary>
        public AnalogueControlHelper() {
            RepeatInterval = 0.5f;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="timeStep"></param>
        public void Update(float timeStep) {
            Up = false;
            Down = false;
            // With ValueDeadZone left at 0 only an exact 0 counts as dead, and entering the dead
            // zone clears the block so the next push fires at once. Example, RepeatInterval 0.5,
            // timeStep 0.2, held at 0.8: fires on the first update, then the block runs 0.3, 0.1,
            // -0.1 and fires again on the fourth.
            InDeadZone = Value == 0 || (Value < 0 && Value > -ValueDeadZone) || (Value > 0 && Value < ValueDeadZone);
            if (InDeadZone) remainingBlock = 0;
            if (remainingBlock > 0.0f) remainingBlock -= timeStep;
            if (remainingBlock <= 0.0f && !InDeadZone) {
                remainingBlock = RepeatInterval;
                Up = Value < 0;
                Down = Value > 0;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public float Value { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public float ValueDeadZone { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public float RepeatInterval { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public bool InDeadZone { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public bool Up { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public bool Down { get; private set; }
    }
}
