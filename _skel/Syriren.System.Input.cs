using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.System.Input
{
    public class InputManager
    {
        public enum InputType
        {
            Joystick1 = 0, Joystick2 = 1, Joystick3 = 2, Joystick4 = 3,   // == PlayerIndex.One..Four (PlayerController casts)
            Keyboard1, Mouse, None,
            // VARIANT spellings
            Keyboard = Keyboard1, KeyboardMouse = Keyboard1, Gamepad1 = Joystick1,
            Controller1 = Joystick1, Controller2 = Joystick2, Controller3 = Joystick3, Controller4 = Joystick4,
            Unknown = None, Console, Touch, XBox360, RAZER,
        }
        public InputManager(Microsoft.Xna.Framework.Game i_game) { }
        public static InputManager Singleton { get { return null; } }
        public bool AllowRumble { get; set; }
        public void Tick(GameTime i_gameTime) { }
        public bool IsKeyJustPressed(Keys i_key) { return false; }
        public bool IsKeyPressed(Keys i_key) { return false; }
        public bool IsButtonJustPressed(int i_player, Buttons i_button) { return false; }
        public bool IsButtonPressed(int i_player, Buttons i_button) { return false; }
        public bool IsDisconnected(int i_player) { return false; }
        public bool HasPluggedInController() { return false; }
        public bool SomeonePressedSomething() { return false; }
        public bool IsMouseLeftClicked() { return false; }
        public bool IsMouseLeftJustClicked() { return false; }
        public bool IsMouseLeftJustReleased() { return false; }
        public bool IsMouseRightJustClicked() { return false; }
        public bool IsMouseRightJustReleased() { return false; }
        public Vector2 GetMousePosition() { return Vector2.Zero; }
        public Vector2 GetMouseDeltaPosition() { return Vector2.Zero; }
        public Vector2 GetDirection(InputType i_type, bool i_b) { return Vector2.Zero; }
        public Vector2 GetDirectionJustPressed(InputType i_type) { return Vector2.Zero; }
        public GamePadThumbSticks GetThumbsticks(int i_player) { return new GamePadThumbSticks(); }
        public void SetRumble(InputType i_type, float i_fStrength, float i_fDuration) { }
    }
}
