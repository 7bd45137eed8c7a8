// Stand-in for an Xbox 360 game pad on machines that have none: an SDL virtual game controller,
// attached in the game's process, whose buttons, stick and triggers follow the keyboard each frame.
// MonoGame reads it as the game pad of player one.
//
//   D-pad      W A S D        A      Space        Start  Enter       Left shoulder   Z
//   Left stick I J K L        B      Backspace    Back   Escape      Right shoulder  C
//                             X      Q                               Left trigger    1
//                             Y      E                               Right trigger   2
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GamePadStandIn
{
    public class KeyboardGamePad : GameComponent
    {
        // SDL's game controller buttons and axes, in SDL's order.
        static readonly Keys[] ButtonKeys =
        {
            Keys.Space, Keys.Back, Keys.Q, Keys.E,          // A, B, X, Y
            Keys.Escape, Keys.None, Keys.Enter,             // Back, Guide, Start
            Keys.None, Keys.None, Keys.Z, Keys.C,           // sticks, shoulders
            Keys.W, Keys.S, Keys.A, Keys.D,                 // d-pad up, down, left, right
        };
        const int LeftX = 0, LeftY = 1, TriggerLeft = 4, TriggerRight = 5, AxisCount = 6;

        public KeyboardGamePad(Game game) : base(game)
        {
            int device = SDL_JoystickAttachVirtual(1, AxisCount, ButtonKeys.Length, 0);
            if (device >= 0)
                joystick = SDL_JoystickOpen(device);
        }

        public override void Update(GameTime gameTime)
        {
            if (joystick == IntPtr.Zero)
                return;
            KeyboardState keyboard = Keyboard.GetState();
            for (int i = 0; i < ButtonKeys.Length; i++)
                SDL_JoystickSetVirtualButton(joystick, i, (byte)(ButtonKeys[i] != Keys.None && keyboard.IsKeyDown(ButtonKeys[i]) ? 1 : 0));
            SDL_JoystickSetVirtualAxis(joystick, LeftX, Axis(keyboard, Keys.J, Keys.L));
            SDL_JoystickSetVirtualAxis(joystick, LeftY, Axis(keyboard, Keys.I, Keys.K));
            SDL_JoystickSetVirtualAxis(joystick, TriggerLeft, (short)(keyboard.IsKeyDown(Keys.D1) ? short.MaxValue : 0));
            SDL_JoystickSetVirtualAxis(joystick, TriggerRight, (short)(keyboard.IsKeyDown(Keys.D2) ? short.MaxValue : 0));
        }

        static short Axis(KeyboardState keyboard, Keys negative, Keys positive)
        {
            return (short)((keyboard.IsKeyDown(negative) ? short.MinValue : 0) + (keyboard.IsKeyDown(positive) ? short.MaxValue : 0));
        }

        readonly IntPtr joystick;

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    }
}
