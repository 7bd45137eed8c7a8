/*
 * Turns raw keyboard and gamepad state from InputManager into game-level questions, such as
 * whether the player is moving down or whether confirm was pressed, so callers never deal with
 * keys or buttons directly. The static useController flag chooses between the gamepad path, which
 * reads pad playerIndex, and the keyboard path in most methods; camera movement and camera speed
 * read keys in either mode, and GetFirstPlayerPressed reads only pads. Player queries, except the
 * camera toggle, check PlayerControlsActive first and report nothing while it is off, whereas
 * menu, camera and level-editor queries ignore it. Held queries reflect current state, while
 * Pressed and Released queries report the per-frame transition that InputManager tracks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TorlaVex.Input;

namespace Crawlers
{
    class ControlsManager
    {
        /// <summary>
        /// Shared by every method that branches on input device, so changing it switches all
        /// mappings at once, including in the middle of a frame.
        /// </summary>
        public static bool useController = false;
        /// <summary>
        /// Pads are numbered from 1 here, the same numbering GetFirstPlayerPressed scans (1 to 4).
        /// </summary>
        public static int playerIndex = 1;

        /// <summary>
        /// While false, gated player queries return false, PressedDir.None or 0, which freezes
        /// player input without touching menu or editor input.
        /// </summary>
        private static bool playerControlsActive = true;
        public static bool PlayerControlsActive
        {
            get { return playerControlsActive; }
            set { playerControlsActive = value; }
        }

        /// <summary>
        /// Half-width of each direction's sector around its axis, in radians. At 80 degrees the
        /// sectors overlap, so a diagonal counts as two directions: a stick angle of 45 degrees is
        /// within 80 of both right (0) and up (90).
        /// </summary>
        public static float thumbstickArc = MathHelper.ToRadians(80);
        /// <summary>
        /// Narrower half-width used while Action1 is held. At 45 degrees the sectors only meet at
        /// the diagonals, and because the test is strict, an angle of exactly 45 degrees counts as
        /// neither right nor up, while 44 degrees counts as right only.
        /// </summary>
        public static float thumbstickActionArc = MathHelper.ToRadians(45);

        #region Player controls

        /// <summary>
        /// Angles are compared in radians with right at 0, up at 90 degrees, left at 180 and down
        /// at 270. The right-hand check implies angles run from 0 to 2π, so down needs no wrap: 270
        /// ± 80 stays inside that range.
        /// </summary>
        public static bool PlayerDownHeld()
        {
            if (!playerControlsActive)
                return false;

            // The dead-zone test uses the Y axis for up and down and the X axis for left and
            // right. A stick pushed only slightly along the relevant axis is ignored even when its
            // angle falls inside the sector.
            if (useController)
            {
                // Holding Action1 narrows the sector, so a diagonal push resolves to a single
                // direction.
                float arc = thumbstickArc;
                if (PlayerAction1Held())
                    arc = thumbstickActionArc;

                // Either the stick within the sector or the D-pad button is enough.
                return
                    (!InputManager.LeftThumbstickInDeadZoneY(playerIndex) && Math.Abs(InputManager.LeftThumbstickAngle(playerIndex) - MathHelper.ToRadians(270)) < arc) ||
                    (InputManager.IsGamePadButtonHeld(Buttons.DPadDown, playerIndex));
            }
            else
                return InputManager.IsKeyHeld(Keys.S);
        }

        public static bool PlayerUpHeld()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
            {
                float arc = thumbstickArc;
                if (PlayerAction1Held())
                    arc = thumbstickActionArc;

                return
                    (!InputManager.LeftThumbstickInDeadZoneY(playerIndex) && Math.Abs(InputManager.LeftThumbstickAngle(playerIndex) - MathHelper.ToRadians(90)) < arc) ||
                    (InputManager.IsGamePadButtonHeld(Buttons.DPadUp, playerIndex));
            }
            else
                return InputManager.IsKeyHeld(Keys.W);
        }

        public static bool PlayerLeftHeld()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
            {
                float arc = thumbstickArc;
                if (PlayerAction1Held())
                    arc = thumbstickActionArc;

                return
                    (!InputManager.LeftThumbstickInDeadZoneX(playerIndex) && Math.Abs(InputManager.LeftThumbstickAngle(playerIndex) - MathHelper.ToRadians(180)) < arc) ||
                    (InputManager.IsGamePadButtonHeld(Buttons.DPadLeft, playerIndex));
            }
            else
                return InputManager.IsKeyHeld(Keys.A);
        }

        public static bool PlayerRightHeld()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
            {
                float arc = thumbstickArc;
                if (PlayerAction1Held())
                    arc = thumbstickActionArc;

                // Right straddles the 0/2π seam, so it takes two comparisons. With an 80-degree
                // arc, an angle of 350 degrees passes because it is above 280, and 10 degrees
                // passes because it is below 80.
                return
                    (!InputManager.LeftThumbstickInDeadZoneX(playerIndex) && (InputManager.LeftThumbstickAngle(playerIndex) < arc || InputManager.LeftThumbstickAngle(playerIndex) > (MathHelper.TwoPi - arc))) ||
                    (InputManager.IsGamePadButtonHeld(Buttons.DPadRight, playerIndex));
            }
            else
                return InputManager.IsKeyHeld(Keys.D);
        }

        /// <summary>
        /// Picks the single dominant stick axis. For example, (0.3, -0.7) has the larger Y
        /// magnitude and a negative Y, so it gives Down. An equal magnitude on both axes, including
        /// a centred stick, falls through to None, as does keyboard mode.
        /// </summary>
        public static PlayerCrawler.PressedDir GetPlayerControllerFavouredDir()
        {
            if (!playerControlsActive)
                return PlayerCrawler.PressedDir.None;

            if (useController)
            {
                Vector2 thumbstick = InputManager.LeftThumbstick(playerIndex);

                if (Math.Abs(thumbstick.X) > Math.Abs(thumbstick.Y))
                {
                    // Zero counts as positive here, but this branch is only reached when |X|
                    // exceeds |Y|, so X cannot be zero.
                    if (thumbstick.X >= 0)
                        return PlayerCrawler.PressedDir.Right;
                    else
                        return PlayerCrawler.PressedDir.Left;
                }

                else if (Math.Abs(thumbstick.X) < Math.Abs(thumbstick.Y))
                {
                    // The stick's Y axis is positive for up, which is why a negative Y maps to
                    // Down.
                    if (thumbstick.Y >= 0)
                        return PlayerCrawler.PressedDir.Up;
                    else
                        return PlayerCrawler.PressedDir.Down;
                }
            }

            // Reached on an exact tie between axes, or whenever the keyboard is in use.
            return PlayerCrawler.PressedDir.None;
        }

        /// <summary>
        /// A one-frame edge. The thumbstick "pressed" state comes from InputManager, which decides
        /// when a held stick counts as pressed again.
        /// </summary>
        public static bool PlayerDownPressed()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return
                    (InputManager.LeftThumbstickDownPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadDown, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.S);
        }

        public static bool PlayerUpPressed()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return
                    (InputManager.LeftThumbstickUpPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadUp, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.W);
        }

        public static bool PlayerLeftPressed()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return
                    (InputManager.LeftThumbstickLeftPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadLeft, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.A);
        }

        public static bool PlayerRightPressed()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return
                    (InputManager.LeftThumbstickRightPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadRight, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.D);
        }

        /// <summary>
        /// Besides being an action, this also narrows the directional stick sectors in the four
        /// Held methods above.
        /// </summary>
        public static bool PlayerAction1Held()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.A, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.Space);
        }

        /// <summary>
        /// Reports only the frame on which A or Space comes up.
        /// </summary>
        public static bool PlayerAction1Released()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.A, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.Space);
        }

        public static bool PlayerAction2Held()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.X, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.Q);
        }

        public static bool PlayerAction3Held()
        {
            if (!playerControlsActive)
                return false;

            // The keyboard key LeftControl is shared with PlayerShowPathPressed/Released and with
            // CameraSpeedModifier, so one key press can answer all of them on the same frame.
            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.B, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.LeftControl);
        }

        /// <summary>
        /// Not gated by PlayerControlsActive, so the camera can be toggled while player controls
        /// are off.
        /// </summary>
        public static bool PlayerToggleCameraPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.RightShoulder, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.LeftShift);
        }

        /// <summary>
        /// Pressed and Released use the same button, so a caller can show the path for as long as
        /// it is held, between the two edges.
        /// </summary>
        public static bool PlayerShowPathPressed()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.Y, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.LeftControl);
        }

        public static bool PlayerShowPathReleased()
        {
            if (!playerControlsActive)
                return false;

            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.Y, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.LeftControl);
        }

        /// <summary>
        /// Only the controller gives an analogue value, taken from the left trigger. The keyboard
        /// always yields 0, the same as when controls are inactive.
        /// </summary>
        public static float GetPlayerSpeedModifier()
        {
            if (!playerControlsActive)
                return 0f;

            if (useController)
                return InputManager.LeftTrigger(playerIndex);
            else
                return 0f;
        }

        /// <summary>
        /// Writes into movement only when input is present, so the caller must reset it each frame
        /// or it keeps the last value. The stick's Y is negated because the stick reports up as
        /// positive while this output uses −1 for up, matching the arrow keys below.
        /// </summary>
        public static void GetCameraMovement(ref Vector2 movement)
        {
            if (useController)
            {
                // The threshold on squared length ignores stick drift below a length of about
                // 0.055.
                if (InputManager.LeftThumbstick(playerIndex).LengthSquared() > 0.003f)
                {
                    movement.X = InputManager.LeftThumbstick(playerIndex).X;
                    movement.Y = -InputManager.LeftThumbstick(playerIndex).Y;
                }
            }
            // Arrow keys are checked even in controller mode, after the stick, so they overwrite
            // the stick on that axis. Left wins over Right, and Up wins over Down.
            if (InputManager.IsKeyHeld(Keys.Left))
                movement.X = -1;
            else if (InputManager.IsKeyHeld(Keys.Right))
                movement.X = 1;

            if (InputManager.IsKeyHeld(Keys.Up))
                movement.Y = -1;
            else if (InputManager.IsKeyHeld(Keys.Down))
                movement.Y = 1;
        }

        /// <summary>
        /// Starts at 1, which is normal speed. The left trigger subtracts its own value and the
        /// right trigger adds three times its value. For example, a left trigger of 0.5 and a right
        /// trigger of 0.2 give 1 − 0.5 + 0.6 = 1.1, and a fully pressed left trigger alone gives 0.
        /// </summary>
        public static float CameraSpeedModifier()
        {
            float amount = 1f;

            if (useController)
            {
                // Trigger values of 0.05 or less are ignored, so a resting trigger does not change
                // speed.
                if (InputManager.LeftTrigger(playerIndex) > 0.05f)
                    amount -= InputManager.LeftTrigger(playerIndex);
                if (InputManager.RightTrigger(playerIndex) > 0.05f)
                    amount += InputManager.RightTrigger(playerIndex) * 3;
            }

            // Applies in controller mode too, adding on top of any trigger adjustment.
            if (InputManager.IsKeyHeld(Keys.LeftControl))
                amount += 3f;

            return amount;
        }

        /// <summary>
        /// Menu navigation is not gated by PlayerControlsActive and accepts both WASD and the arrow
        /// keys on the keyboard.
        /// </summary>
        public static bool IsUpPressed()
        {
            if (useController)
                return
                    (InputManager.LeftThumbstickUpPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadUp, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.W) ||
                    InputManager.WasKeyPressed(Keys.Up);
        }

        public static bool IsDownPressed()
        {
            if (useController)
                return
                    (InputManager.LeftThumbstickDownPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadDown, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.S) ||
                    InputManager.WasKeyPressed(Keys.Down);
        }

        public static bool IsLeftPressed()
        {
            if (useController)
                return
                    (InputManager.LeftThumbstickLeftPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadLeft, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.A) ||
                    InputManager.WasKeyPressed(Keys.Left);
        }

        public static bool IsRightPressed()
        {
            if (useController)
                return
                    (InputManager.LeftThumbstickRightPressed(playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.DPadRight, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.D) ||
                    InputManager.WasKeyPressed(Keys.Right);
        }

        /// <summary>
        /// Enter is shared with IsConfirmPressed and AnyPressed, so one key press can satisfy all
        /// three on the same frame.
        /// </summary>
        public static bool IsActionPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.A, playerIndex);
            else
                return
                    InputManager.WasKeyPressed(Keys.Space) ||
                    InputManager.WasKeyPressed(Keys.Enter);
        }

        /// <summary>
        /// On the keyboard, either Backspace or Delete cancels.
        /// </summary>
        public static bool IsCancelPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.B, playerIndex);
            else
                return
                    InputManager.WasKeyPressed(Keys.Back) ||
                    InputManager.WasKeyPressed(Keys.Delete);
        }

        public static bool IsActionReleased()
        {
            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.A, playerIndex);
            else
                return
                    InputManager.WasKeyReleased(Keys.Space) ||
                    InputManager.WasKeyReleased(Keys.Enter);
        }

        public static bool IsStartPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.Start, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.M);
        }

        /// <summary>
        /// The controller path accepts any face button, Start, Back, shoulder or trigger press. The
        /// keyboard path accepts only Space or Enter.
        /// </summary>
        public static bool AnyPressed()
        {
            if (useController)
                return
                    (InputManager.WasGamePadButtonPressed(Buttons.A, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.B, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.X, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.Y, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.Start, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.Back, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.RightShoulder, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.RightTrigger, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.LeftShoulder, playerIndex)) ||
                    (InputManager.WasGamePadButtonPressed(Buttons.LeftTrigger, playerIndex));
            else
                return
                    InputManager.WasKeyPressed(Keys.Space) ||
                    InputManager.WasKeyPressed(Keys.Enter);
        }

        /// <summary>
        /// Uses Start on the pad but Enter on the keyboard, so on the keyboard it overlaps with
        /// IsActionPressed.
        /// </summary>
        public static bool IsConfirmPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.Start, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.Enter);
        }

        public static bool IsConfirmReleased()
        {
            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.Start, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.Enter);
        }

        /// <summary>
        /// Reports the release edge of A or Space, not the press, so the page advances when the
        /// button comes up.
        /// </summary>
        public static bool IsNextPagePressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.A, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.Space);
        }

        /// <summary>
        /// On the controller this is the analogue left trigger. On the keyboard it is 1 only on the
        /// frame LeftControl is released, and 0 otherwise.
        /// </summary>
        public static float GetMenuSpeedUpValue()
        {
            if (useController)
                return InputManager.LeftTrigger(playerIndex);
            else
                return (InputManager.WasKeyReleased(Keys.LeftControl) ? 1 : 0);
        }

        /// <summary>
        /// Fires on release of either Back or B on the pad, or on release of Backspace on the
        /// keyboard.
        /// </summary>
        public static bool IsBackPressed()
        {
            if (useController)
                return
                    InputManager.WasGamePadButtonReleased(Buttons.Back, playerIndex) ||
                    InputManager.WasGamePadButtonReleased(Buttons.B, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.Back);
        }

        #endregion

        #region Thumbstick controls

        /// <summary>
        /// Has no effect in keyboard mode, so a repeat interval set while the keyboard is active is
        /// not applied to the stick.
        /// </summary>
        public static void SetThumbstickRepeatInterval(float interval)
        {
            if (useController)
                InputManager.SetLeftThumbstickRepeatInterval(playerIndex, interval);
        }

        #endregion

        #region Level editor controls

        /// <summary>
        /// Right shoulder
        /// </summary>
        public static bool LevelEditorModeNextPressed()
        {
            // Level-editor queries ignore PlayerControlsActive. Their keyboard W and Q also serve
            // as player up and menu up in other methods.
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.RightShoulder, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.W);
        }

        /// <summary>
        /// Left shoulder
        /// </summary>
        public static bool LevelEditorModePrevPressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.LeftShoulder, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.Q);
        }

        /// <summary>
        /// Right
        /// </summary>
        public static bool LevelEditorNextBrush1Pressed()
        {
            // The brush keys map to the number row: 1 and 2 for the first brush, 3 and 4 for the
            // second.
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.DPadRight, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.D2);
        }

        /// <summary>
        /// Left
        /// </summary>
        public static bool LevelEditorPrevBrush1Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.DPadLeft, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.D1);
        }

        /// <summary>
        /// Down
        /// </summary>
        public static bool LevelEditorNextBrush2Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.DPadDown, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.D4);
        }

        /// <summary>
        /// Up
        /// </summary>
        public static bool LevelEditorPrevBrush2Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.DPadUp, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.D3);
        }

        /// <summary>
        /// A
        /// </summary>
        public static bool LevelEditorAction1Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.A, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.Z);
        }

        /// <summary>
        /// B
        /// </summary>
        public static bool LevelEditorAction2Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.B, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.X);
        }

        /// <summary>
        /// X
        /// </summary>
        public static bool LevelEditorAction3Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.X, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.C);
        }

        /// <summary>
        /// Y
        /// </summary>
        public static bool LevelEditorAction4Pressed()
        {
            if (useController)
                return InputManager.WasGamePadButtonPressed(Buttons.Y, playerIndex);
            else
                return InputManager.WasKeyPressed(Keys.V);
        }

        /// <summary>
        /// LevelEditorAction1
        /// </summary>
        public static bool LevelEditorAction1Held()
        {
            // The Held variants use the same button and key as the matching Pressed methods, so a
            // caller can detect both the first frame and a continued hold.
            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.A, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.Z);
        }

        /// <summary>
        /// LevelEditorAction2
        /// </summary>
        public static bool LevelEditorAction2Held()
        {
            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.B, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.X);
        }

        /// <summary>
        /// LevelEditorAction3
        /// </summary>
        public static bool LevelEditorAction3Held()
        {
            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.X, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.C);
        }

        /// <summary>
        /// LevelEditorAction4
        /// </summary>
        public static bool LevelEditorAction4Held()
        {
            if (useController)
                return InputManager.IsGamePadButtonHeld(Buttons.Y, playerIndex);
            else
                return InputManager.IsKeyHeld(Keys.V);
        }

        /// <summary>
        /// A
        /// </summary>
        public static bool LevelEditorAction1Released()
        {
            if (useController)
                return InputManager.WasGamePadButtonReleased(Buttons.A, playerIndex);
            else
                return InputManager.WasKeyReleased(Keys.Z);
        }

        #endregion

        /// <summary>
        /// Scans pads 1 to 4 in order, so if several press Start on the same frame the lowest index
        /// wins. It returns −1 when none did, and ignores both useController and the keyboard.
        /// </summary>
        public static int GetFirstPlayerPressed()
        {
            for (int i = 1; i <= 4; i++)
                if (InputManager.WasGamePadButtonPressed(Buttons.Start, i))
                    return i;

            return -1;
        }
    }
}
