using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using TorlaVex;
using TorlaVex.Misc;

namespace TorlaVex.Input
{
    /// <summary>
    /// A helper class for using GamePad devices.
    /// </summary>
    class GamePadManager
    {
        #region Variables

        // Index pointing to the current state
        int currentStateIndex;

        // The PlayerIndex for this GamePad
        PlayerIndex playerIndex;

        // The array of GamePadStates that contain the past states of GamePad input
        GamePadState[] gamePadState;

        // Classes for repeating response to XY inputs in the thumbsticks.
        // This lets the player repeatedly move after the a set period of time

        AnalogueControlHelper leftStickXHelper;
        AnalogueControlHelper leftStickYHelper;
        AnalogueControlHelper rightStickXHelper;
        AnalogueControlHelper rightStickYHelper;

        #endregion

        #region Initalization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="playerIndex"></param>
        public GamePadManager(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;

            // Two-slot ring buffer. One slot holds this frame's state and the other holds last
            // frame's. Until the first Update, both hold default states with nothing pressed.
            gamePadState = new GamePadState[2];
            // Starts at 1 so the first Update writes slot 0.
            currentStateIndex = 1;

            leftStickXHelper = new AnalogueControlHelper();
            leftStickYHelper = new AnalogueControlHelper();
            rightStickXHelper = new AnalogueControlHelper();
            rightStickYHelper = new AnalogueControlHelper();

            // Assign default thumbstick dead zones
            float deadZone = 0.1f;
            // Both sticks default to a dead zone of 0.1 on each axis.
            SetLeftThumbstickDeadZone(deadZone, deadZone);
            SetRightThumbstickDeadZone(deadZone, deadZone);
        }

        #endregion

        #region Update

        /// <summary>
        /// Called every frame to update the device state and helper
        /// classes.
        /// </summary>
        /// <param name="timeStep">Frame length time, used to calculate when to respond</param>
        public void Update(float timeStep)
        {
            // Get the index of the next array element to populate
            currentStateIndex = GetNextStateIndex();

            // Get the state and populate the array
            ref GamePadState state = ref gamePadState[currentStateIndex];
            // This overwrites the slot that held the state from two frames ago. The other slot now
            // holds last frame's state.
            state = GamePad.GetState(this.playerIndex);

            // Update our helper classes
            leftStickXHelper.Value = GetLeftThumbstick().X;
            leftStickYHelper.Value = GetLeftThumbstick().Y;
            rightStickXHelper.Value = GetRightThumbstick().X;
            rightStickYHelper.Value = GetRightThumbstick().Y;

            // The helpers are fed after the new state is stored, so they see this frame's values.
            leftStickXHelper.Update(timeStep);
            leftStickYHelper.Update(timeStep);
            rightStickXHelper.Update(timeStep);
            rightStickYHelper.Update(timeStep);
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Returns TRUE if the input was not pressed last
        /// frame and is now.
        /// </summary>
        /// <param name="button">Button to check</param>
        /// <returns>TRUE if this was the first frame of input</returns>
        public bool WasButtonPressed(Buttons button)
        {
            bool down, wasDown;

            GetButtonDownStates(button, out down, out wasDown);

            // True only on the first frame of a press. Holding the button returns false from the
            // second frame on.
            return down && !wasDown;
        }

        /// <summary>
        /// Returns TRUE if the button is currently being pressed.
        /// </summary>
        /// <param name="button">Button to check</param>
        /// <returns>TRUE if the button is held down</returns>
        public bool IsButtonHeld(Buttons button)
        {
            return gamePadState[currentStateIndex].IsButtonDown(button);
        }

        public bool WasButtonReleased(Buttons button)
        {
            bool down, wasDown;

            GetButtonDownStates(button, out down, out wasDown);

            // True only on the first frame after release.
            return wasDown && !down;
        }

        /// <summary>
        /// Copies the is down and was down states to the appropriate out parameter. 
        /// Could be private since we don't need this method elsewhere.  Done this 
        /// way to help with GC since we don't want to make a class to return the two
        /// </summary>
        /// <param name="button"></param>
        /// <param name="isDown"></param>
        /// <param name="wasDown"></param>
        void GetButtonDownStates(Buttons button, out bool isDown, out bool wasDown)
        {
            isDown = gamePadState[currentStateIndex].IsButtonDown(button);
            // Between Updates, the "next" slot is last frame's state. This holds only because the
            // ring has two slots.
            wasDown = gamePadState[GetNextStateIndex()].IsButtonDown(button);
        }

        #endregion

        #region Thumbsticks

        /// <summary>
        /// GetGetCurrentLeftThumbstick
        /// </summary>
        public Vector2 GetLeftThumbstick()
        {
            return gamePadState[currentStateIndex].ThumbSticks.Left;
        }

        /// <summary>
        /// GetGetCurrentRightThumbstick
        /// </summary>
        public Vector2 GetRightThumbstick()
        {
            return gamePadState[currentStateIndex].ThumbSticks.Right;
        }

        public Vector2 GetPreviousLeftThumbstick()
        {
            return gamePadState[GetNextStateIndex()].ThumbSticks.Left;
        }

        public Vector2 GetPreviousRightThumbstick()
        {
            return gamePadState[GetNextStateIndex()].ThumbSticks.Right;
        }

        /// <summary>
        /// Current minus previous. For example, X going from 0.2 to 0.5 gives 0.3.
        /// </summary>
        public Vector2 GetLeftThumbstickDifference()
        {
            return GetLeftThumbstick() - GetPreviousLeftThumbstick();
        }

        public Vector2 GetRightThumbstickDifference()
        {
            return GetRightThumbstick() - GetPreviousRightThumbstick();
        }

        public void SetLeftThumbstickDeadZone(float xDeadZone, float yDeadZone)
        {
            leftStickXHelper.ValueDeadZone = xDeadZone;
            leftStickYHelper.ValueDeadZone = yDeadZone;
        }

        public void SetRightThumbstickDeadZone(float xDeadZone, float yDeadZone)
        {
            rightStickXHelper.ValueDeadZone = xDeadZone;
            rightStickYHelper.ValueDeadZone = yDeadZone;
        }

        public void SetLeftThumbstickRepeatInterval(float interval)
        {
            leftStickXHelper.RepeatInterval = interval;
            leftStickYHelper.RepeatInterval = interval;
        }
        public void SetRightThumbstickRepeatInterval(float interval)
        {
            rightStickXHelper.RepeatInterval = interval;
            rightStickYHelper.RepeatInterval = interval;
        }

        /// <summary>
        /// Horizontal directions read the X helper: Up means left and Down means right. Vertical
        /// directions read the Y helper: Down means up and Up means down.
        /// </summary>
        public bool GetLeftThumbstickLeftPressed()
        {
            return leftStickXHelper.Up;
        }

        public bool GetLeftThumbstickUpPressed()
        {
            return leftStickYHelper.Down;
        }

        public bool GetLeftThumbstickDownPressed()
        {
            return leftStickYHelper.Up;
        }

        public bool GetLeftThumbstickRightPressed()
        {
            return leftStickXHelper.Down;
        }

        public bool GetRightThumbstickLeftPressed()
        {
            return rightStickXHelper.Up;
        }

        public bool GetRightThumbstickUpPressed()
        {
            return rightStickYHelper.Down;
        }

        public bool GetRightThumbstickDownPressed()
        {
            return rightStickYHelper.Up;
        }

        public bool GetRightThumbstickRightPressed()
        {
            return rightStickXHelper.Down;
        }

        public float GetLeftThumbstickAngle()
        {
            // Uses the helper values rather than the raw state, with X negated before the angle is
            // computed.
            float angle = STMaths.CalculateAngle(
                Vector2.Zero,
                new Vector2(-leftStickXHelper.Value, leftStickYHelper.Value));

            return angle;
        }

        public float GetRightThumbstickAngle()
        {
            float angle = STMaths.CalculateAngle(
                Vector2.Zero,
                new Vector2(-rightStickXHelper.Value, rightStickYHelper.Value));

            return angle;
        }

        public bool LeftThumbstickInDeadZoneX()
        {
            return leftStickXHelper.InDeadZone;
        }

        public bool LeftThumbstickInDeadZoneY()
        {
            return leftStickYHelper.InDeadZone;
        }

        public bool RightThumbstickInDeadZoneX()
        {
            return rightStickXHelper.InDeadZone;
        }

        public bool RightThumbstickInDeadZoneY()
        {
            return rightStickYHelper.InDeadZone;
        }

        #endregion

        #region Left Trigger

        /// <summary>
        /// Returns the value of the left trigger this frame
        /// </summary>
        /// <returns>The value of the left trigger</returns>
        public float GetLeftTrigger()
        {
            return gamePadState[currentStateIndex].Triggers.Left;
        }

        /// <summary>
        /// Returns the value of the left trigger last frame
        /// </summary>
        /// <returns>The value of the left trigger</returns>
        public float GetPreviousLeftTrigger()
        {
            return gamePadState[GetNextStateIndex()].Triggers.Left;
        }

        #endregion

        #region Right Trigger

        /// <summary>
        /// Returns the value of the right trigger this frame
        /// </summary>
        /// <returns>The value of the right trigger</returns>
        public float GetRightTrigger()
        {
            return gamePadState[currentStateIndex].Triggers.Right;
        }

        /// <summary>
        /// Returns the value of the right trigger last frame
        /// </summary>
        /// <returns>The value of the right trigger</returns>
        public float GetPreviousRightTrigger()
        {
            return gamePadState[GetNextStateIndex()].Triggers.Right;
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Returns the diff value of the trigger on a call to Update()/>
        /// </summary>
        /// <returns>Diff value of the left trigger</returns>
        public float GetLeftTriggerDifference()
        {
            // For example, going from 0.2 to 0.7 gives 0.5. A negative result means the trigger is
            // easing off.
            return GetLeftTrigger() - GetPreviousLeftTrigger();
        }

        /// <summary>
        /// Returns the diff value of the trigger on a call to Update()/>
        /// </summary>
        /// <returns>Diff value of the right trigger</returns>
        public float GetRightTriggerDifference()
        {
            return GetRightTrigger() - GetPreviousRightTrigger();
        }

        /// <summary>
        /// Returns TRUE if the left trigger was pressed or forward this frame.
        /// This method will only return TRUE when the user first 
        /// starts pressing the input.
        /// </summary>
        /// <returns>True if left trigger was pressed</returns>
        public bool WasLeftTriggerPressed(float threshold)
        {
            // The comparison is strict, so a value equal to the threshold counts as not pressed.
            // For example, with threshold 0.5, previous 0.3 and current 0.6, this returns true.
            float previous = GetPreviousLeftTrigger();
            bool down, wasDown = previous > threshold;
            down = GetLeftTrigger() > threshold;

            return down && !wasDown;
        }

        /// <summary>
        /// Returns TRUE if the left trigger is currently pressed this 
        /// frame.
        /// </summary>
        /// <returns>True if left trigger is pressed</returns>
        public bool IsLeftTriggerHeld(float threshold)
        {
            return GetLeftTrigger() > threshold;
        }

        /// <summary>
        /// Returns TRUE if the left trigger was released or back to nautral 
        /// this frame.
        /// This method will return TRUE only the first frame after the 
        /// input is released.
        /// </summary>
        /// <returns>True if the left trigger was released</returns>
        public bool WasLeftTriggerReleased(float threshold)
        {
            float previous = GetPreviousLeftTrigger();
            bool down, wasDown = previous > threshold;
            down = GetLeftTrigger() > threshold;

            // Equivalent to wasDown && !down, so it is true only on the first frame below the
            // threshold.
            if (!down) return wasDown;
            else return false;
        }

        /// <summary>
        /// Returns TRUE if the right trigger was pressed or forward this frame.
        /// This method will only return TRUE when the user first 
        /// starts pressing the input.
        /// </summary>
        /// <returns>True if right trigger was pressed</returns>
        public bool WasRightTriggerPressed(float threshold)
        {
            float previous = GetPreviousRightTrigger();
            bool down, wasDown = previous > threshold;
            down = GetRightTrigger() > threshold;

            return down && !wasDown;
        }

        /// <summary>
        /// Returns TRUE if the right trigger is currently pressed this 
        /// frame.
        /// </summary>
        /// <returns>True if right trigger is pressed</returns>
        public bool IsRightTriggerHeld(float threshold)
        {
            return GetRightTrigger() > threshold;
        }

        /// <summary>
        /// Returns TRUE if the right trigger was released or back to nautral 
        /// this frame.
        /// This method will return TRUE only the first frame after the 
        /// input is released.
        /// </summary>
        /// <returns>True if the right trigger was released</returns>
        public bool WasRightTriggerReleased(float threshold)
        {
            float previous = GetPreviousRightTrigger();
            bool down, wasDown = previous > threshold;
            down = GetRightTrigger() > threshold;

            if (!down) return wasDown;
            else return false;
        }

        #endregion

        /// <summary>
        /// Gets the index of the next state to replace. This gives us our
        /// cyclic indexing of the state array.
        /// </summary>
        /// <returns>Returns the soon to be replaced index</returns>
        int GetNextStateIndex()
        {
            // Alternates between 0 and 1.
            return (currentStateIndex + 1) % 2;
        }

        public bool SetVibration(float left, float right)
        {
            // Returns the result of GamePad.SetVibration for this player's pad.
            return GamePad.SetVibration(playerIndex, left, right);
        }

        public bool IsConnected
        {
            // Reflects the state read in the last Update, so it is false before the first Update.
            get { return gamePadState[currentStateIndex].IsConnected; }
        }
    }
}
