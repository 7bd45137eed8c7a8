/*
 * Polls the keyboard and mouse into two-slot arrays on each Update. Static queries compare the
 * current slot with the previous one to detect presses, holds and releases. Each player's gamepad
 * is wrapped in a GamePadManager addressed by a 1-based player number, and each gamepad query
 * returns a neutral value when that player has none. The constructor must run before any static
 * query, because it allocates the state arrays and sets the static instance that ShowKeyboard uses
 * to route text entry through the game's TextInput.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TorlaVex.Input
{
    public class InputManager : GameComponent
    {
        public delegate void KeyboardInputCallback(string input);

        /// <summary>
        /// These are static and shared by all queries. Index currentStateIndex holds this frame's
        /// poll and previousStateIndex holds the last frame's.
        /// </summary>
        static KeyboardState[] keyState;
        static MouseState[] mouseState;
        static int currentStateIndex = 0;
        static int previousStateIndex = 0;
        static List<GamePadManager> gamePads = null;
        /// <summary>
        /// Points to the most recently constructed InputManager; the static keyboard-text methods
        /// return defaults while it is null.
        /// </summary>
        static InputManager instance;

        STGame game;
        IAsyncResult keyboardRequest, prevKeyboardRequest;
        string keyboardInput;
        KeyboardInputCallback keyboardCallback;

        public InputManager(STGame game, int gamePadsSupported)
            : base(game)
        {
            this.game = game;
            instance = this;
            keyState = new KeyboardState[2];
            mouseState = new MouseState[2];

            // With fewer than one pad requested, gamePads is not created here, so
            // IsValidPlayerIndex rejects every player.
            if (gamePadsSupported < 1)
                return;

            gamePads = new List<GamePadManager>();

            // The pad at list index i serves player i + 1. Because GetPlayerIndex maps anything
            // above 3 to Four, requesting more than four pads gives several managers on
            // PlayerIndex.Four.
            for (int i = 0; i < gamePadsSupported; i++)
                gamePads.Add(new GamePadManager(GetPlayerIndex(i + 1)));
        }

        public override void Initialize()
        {
            // Both indices are still 0, so the first poll goes into slot 0. Until the first
            // Update, current and previous are the same slot and no press or release can be
            // detected.
            keyState[currentStateIndex] = Keyboard.GetState();
            mouseState[currentStateIndex] = Mouse.GetState();
            UpdateGamepads(0.0f);

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            float timeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Flips between slots 0 and 1. Last frame's current slot becomes previous, and the
            // other slot is overwritten by the new poll.
            previousStateIndex = currentStateIndex;
            currentStateIndex = (currentStateIndex + 1) % 2;

            UpdateInputState();
            UpdateGamepads(timeStep);
            // Recorded after polling, so KeyboardInputFinished can see a request that was open
            // last frame and is closed now.
            prevKeyboardRequest = keyboardRequest;

            base.Update(gameTime);
        }

        void KeyboardCallback(IAsyncResult result)
        {
            // Completes the request stored in keyboardRequest and clears it. The caller's delegate
            // travels in result.AsyncState and receives the text.
            keyboardInput = Guide.EndShowKeyboardInput(keyboardRequest);
            keyboardRequest = null;

            if (result.AsyncState != null)
            {
                KeyboardInputCallback callback = result.AsyncState as KeyboardInputCallback;
                callback.Invoke(keyboardInput);
            }
        }

        void KeyboardCallback(string textInput)
        {
            // TextInput is switched off before the text is handed on, so the caller's callback
            // runs with text entry already closed.
            game.TextInput.Active = false;
            keyboardInput = textInput;
            keyboardCallback.Invoke(keyboardInput);
        }

        public static void ShowKeyboard(int player, string title, string description, string defaultText, KeyboardInputCallback callback)
        {
            if (instance == null)
                return;

            // The game's own text input takes the line, starting from the default text; Enter
            // hands it to KeyboardCallback(string), which passes it on to the caller's callback.
            instance.game.TextInput.Line = defaultText;
            instance.game.TextInput.Callback = instance.KeyboardCallback;
            instance.keyboardCallback = callback;
            instance.game.TextInput.Active = true;
        }

        public static bool IsKeyboardShown()
        {
            if (instance == null)
                return false;

            // Reports only the keyboardRequest field; the TextInput route started by ShowKeyboard
            // does not touch it.
            return instance.keyboardRequest != null;
        }

        public static bool KeyboardInputFinished()
        {
            if (instance == null)
                return false;

            // True for a single frame: keyboardRequest was set when the previous Update ended and
            // has since been cleared.
            return (instance.keyboardRequest == null && instance.prevKeyboardRequest != null);
        }

        public static string GetKeyboardInput()
        {
            if (instance == null)
                return null;

            // Holds the last text delivered by either callback until the next one replaces it.
            return instance.keyboardInput;
        }

        void UpdateInputState()
        {
            keyState[currentStateIndex] = Keyboard.GetState();
            mouseState[currentStateIndex] = Mouse.GetState();
        }

        void UpdateGamepads(float timeStep)
        {
            // Null when no pads were requested, in which case there is nothing to poll.
            if (gamePads == null)
                return;

            foreach (GamePadManager gpManager in gamePads)
                gpManager.Update(timeStep);
        }

        public static PlayerIndex GetPlayerIndex(int player)
        {
            PlayerIndex index;

            // Only 1, 2 and 3 map to their own index; every other value, including 0 and negative
            // numbers, gives PlayerIndex.Four.
            if (player == 1)
                index = PlayerIndex.One;
            else if (player == 2)
                index = PlayerIndex.Two;
            else if (player == 3)
                index = PlayerIndex.Three;
            else
                index = PlayerIndex.Four;

            return index;
        }

        static bool IsValidPlayerIndex(int player)
        {
            // Players are 1-based, so with two pads only 1 and 2 pass, and a query for player 1
            // reads gamePads[0].
            return gamePads != null && player > 0 && player <= gamePads.Count;
        }

        public static bool WasKeyPressed(Keys key)
        {
            // Edge detection: true only on the one Update where the key goes from up in the
            // previous poll to down in the current one. Holding the key makes this false from the
            // next frame on.
            if (keyState[currentStateIndex].IsKeyDown(key) == true && keyState[previousStateIndex].IsKeyDown(key) == false)
                return true;

            return false;
        }

        public static bool IsKeyHeld(Keys key)
        {
            if (keyState[currentStateIndex].IsKeyDown(key) == true)
                return true;

            return false;
        }

        public static bool WasKeyReleased(Keys key)
        {
            // The mirror of WasKeyPressed: true only on the frame where a key that was down in the
            // previous poll is now up.
            if (keyState[currentStateIndex].IsKeyDown(key) == false && keyState[previousStateIndex].IsKeyDown(key) == true)
                return true;

            return false;
        }

        public static KeyboardState KeyboardState
        {
            get
            {
                return keyState[currentStateIndex];
            }
        }

        public static bool WasMouseLeftPressed()
        {
            ButtonState curState = mouseState[currentStateIndex].LeftButton;
            ButtonState prevState = mouseState[previousStateIndex].LeftButton;

            // Pressed is any state other than released, so this is true only on the frame the
            // button first reads down.
            return curState == ButtonState.Pressed && prevState != ButtonState.Pressed;
        }

        public static bool WasMouseRightPressed()
        {
            ButtonState curState = mouseState[currentStateIndex].RightButton;
            ButtonState prevState = mouseState[previousStateIndex].RightButton;

            return curState == ButtonState.Pressed && prevState != ButtonState.Pressed;
        }

        public static bool WasMouseMiddlePressed()
        {
            ButtonState curState = mouseState[currentStateIndex].MiddleButton;
            ButtonState prevState = mouseState[previousStateIndex].MiddleButton;

            return curState == ButtonState.Pressed && prevState != ButtonState.Pressed;
        }

        public static bool IsMouseLeftHeld()
        {
            ButtonState curState = mouseState[currentStateIndex].LeftButton;
            return curState == ButtonState.Pressed;
        }

        public static bool IsMouseRightHeld()
        {
            ButtonState curState = mouseState[currentStateIndex].RightButton;
            return curState == ButtonState.Pressed;
        }

        public static bool IsMouseMiddleHeld()
        {
            ButtonState curState = mouseState[currentStateIndex].MiddleButton;
            return curState == ButtonState.Pressed;
        }

        public static bool WasMouseLeftReleased()
        {
            ButtonState curState = mouseState[currentStateIndex].LeftButton;
            ButtonState prevState = mouseState[previousStateIndex].LeftButton;

            // True on the frame the button first reads up after being down.
            return curState != ButtonState.Pressed && prevState == ButtonState.Pressed;
        }

        public static bool WasMouseRightReleased()
        {
            ButtonState curState = mouseState[currentStateIndex].RightButton;
            ButtonState prevState = mouseState[previousStateIndex].RightButton;

            return curState != ButtonState.Pressed && prevState == ButtonState.Pressed;
        }

        public static bool WasMouseMiddleReleased()
        {
            ButtonState curState = mouseState[currentStateIndex].MiddleButton;
            ButtonState prevState = mouseState[previousStateIndex].MiddleButton;

            return curState != ButtonState.Pressed && prevState == ButtonState.Pressed;
        }

        public static int MouseX
        {
            get
            {
                return mouseState[currentStateIndex].X;
            }
        }

        public static int MouseY
        {
            get
            {
                return mouseState[currentStateIndex].Y;
            }
        }

        public static Vector2 MousePosition
        {
            get
            {
                return new Vector2(MouseX, MouseY);
            }
        }

        public static int PrevMouseX
        {
            get
            {
                return mouseState[previousStateIndex].X;
            }
        }

        public static int PrevMouseY
        {
            get
            {
                return mouseState[previousStateIndex].Y;
            }
        }

        public static int MouseChangeX
        {
            get
            {
                // This is previous minus current, so moving the mouse right from X 100 to 105
                // gives -5.
                return PrevMouseX - MouseX;
            }
        }

        public static int MouseChangeY
        {
            get
            {
                // This is also previous minus current, so moving down the screen gives a negative
                // value.
                return PrevMouseY - MouseY;
            }
        }

        public static MouseState MouseState
        {
            get
            {
                return mouseState[currentStateIndex];
            }
        }

        public static bool WasGamePadButtonPressed(Buttons button, int player)
        {
            // Every gamepad query starts with this check. Invalid players get false, zero or a
            // zero vector instead of an exception.
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasButtonPressed(button);
        }

        public static bool WasGamePadButtonReleased(Buttons button, int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasButtonReleased(button);
        }

        public static bool IsGamePadButtonHeld(Buttons button, int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].IsButtonHeld(button);
        }

        public static Vector2 LeftThumbstick(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetLeftThumbstick();
        }

        public static Vector2 RightThumbstick(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetRightThumbstick();
        }

        public static Vector2 PreviousLeftThumbstick(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetPreviousLeftThumbstick();
        }

        public static Vector2 PreviousRightThumbstick(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetPreviousRightThumbstick();
        }

        public static Vector2 LeftThumbstickDifference(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetLeftThumbstickDifference();
        }

        public static Vector2 RightThumbstickDifference(int player)
        {
            if (!IsValidPlayerIndex(player))
                return Vector2.Zero;

            return gamePads[player - 1].GetRightThumbstickDifference();
        }

        public static bool LeftThumbstickLeftPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetLeftThumbstickLeftPressed();
        }

        public static bool LeftThumbstickUpPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetLeftThumbstickUpPressed();
        }

        public static bool LeftThumbstickDownPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetLeftThumbstickDownPressed();
        }

        public static bool LeftThumbstickRightPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetLeftThumbstickRightPressed();
        }

        public static float LeftThumbstickAngle(int player)
        {
            if (!IsValidPlayerIndex(player))
                return 0.0f;

            return gamePads[player - 1].GetLeftThumbstickAngle();
        }

        public static bool LeftThumbstickInDeadZoneX(int player)
        {
            // An invalid player reports the stick as inside the dead zone, the same as a centred
            // stick.
            if (!IsValidPlayerIndex(player))
                return true;

            return gamePads[player - 1].LeftThumbstickInDeadZoneX();
        }

        public static bool LeftThumbstickInDeadZoneY(int player)
        {
            if (!IsValidPlayerIndex(player))
                return true;

            return gamePads[player - 1].LeftThumbstickInDeadZoneY();
        }

        public static bool RightThumbstickLeftPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetRightThumbstickLeftPressed();
        }

        public static bool RightThumbstickUpPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetRightThumbstickUpPressed();
        }

        public static bool RightThumbstickDownPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetRightThumbstickDownPressed();
        }

        public static bool RightThumbstickRightPressed(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].GetRightThumbstickRightPressed();
        }

        public static float RightThumbstickAngle(int player)
        {
            if (!IsValidPlayerIndex(player))
                return 0.0f;

            return gamePads[player - 1].GetRightThumbstickAngle();
        }

        public static bool RightThumbstickInDeadZoneX(int player)
        {
            if (!IsValidPlayerIndex(player))
                return true;

            return gamePads[player - 1].RightThumbstickInDeadZoneX();
        }

        public static bool RightThumbstickInDeadZoneY(int player)
        {
            if (!IsValidPlayerIndex(player))
                return true;

            return gamePads[player - 1].RightThumbstickInDeadZoneY();
        }

        public static float LeftTrigger(int player)
        {
            if (!IsValidPlayerIndex(player))
                return 0.0f;

            return gamePads[player - 1].GetLeftTrigger();
        }

        public static float RightTrigger(int player)
        {
            if (!IsValidPlayerIndex(player))
                return 0.0f;

            return gamePads[player - 1].GetRightTrigger();
        }

        /// <summary>
        /// Whether a trigger counts as pressed depends on the threshold the caller passes; the
        /// comparison is done in GamePadManager.
        /// </summary>
        public static bool WasRightTriggerPressed(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasRightTriggerPressed(threshold);
        }

        public static bool IsRightTriggerHeld(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].IsRightTriggerHeld(threshold);
        }

        public static bool WasRightTriggerReleased(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasRightTriggerReleased(threshold);
        }

        public static bool WasLeftTriggerPressed(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasLeftTriggerPressed(threshold);
        }

        public static bool IsLeftTriggerHeld(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].IsLeftTriggerHeld(threshold);
        }

        public static bool WasLeftTriggerReleased(int player, float threshold)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            return gamePads[player - 1].WasLeftTriggerReleased(threshold);
        }

        public static bool ControllerConnected(int player)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            // An invalid player counts as not connected.
            return gamePads[player - 1].IsConnected;
        }

        public static void SetThumbstickDeadZone(int player, float deadZone)
        {
            if (!IsValidPlayerIndex(player))
                return;

            // One value is applied to both axes of both sticks.
            gamePads[player - 1].SetLeftThumbstickDeadZone(deadZone, deadZone);
            gamePads[player - 1].SetRightThumbstickDeadZone(deadZone, deadZone);
        }

        public static void SetLeftThumbstickRepeatInterval(int player, float interval)
        {
            if (!IsValidPlayerIndex(player))
                return;

            gamePads[player - 1].SetLeftThumbstickRepeatInterval(interval);
        }

        public static void SetRightThumbstickRepeatInterval(int player, float interval)
        {
            if (!IsValidPlayerIndex(player))
                return;

            gamePads[player - 1].SetRightThumbstickRepeatInterval(interval);
        }

        public static bool SetGamePadVibration(int player, float left, float right)
        {
            if (!IsValidPlayerIndex(player))
                return false;

            // Returns false for an invalid player; otherwise it returns the result
            // GamePadManager.SetVibration gives.
            return gamePads[player - 1].SetVibration(left, right);
        }
    }
}
