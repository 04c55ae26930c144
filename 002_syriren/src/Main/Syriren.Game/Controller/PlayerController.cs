/*
 * Translates one input device's state into game actions for a single player: movement vectors,
 * held and edge-triggered buttons, menu navigation and pause. Each query checks the stored
 * controller type. It reads keys and mouse buttons for Keyboard1, and pad buttons when the type's
 * integer value lies within PlayerIndex.One to PlayerIndex.Four, all through the InputManager
 * singleton. Several actions fall back on each other: ThrowBall and UseMagicA use Accept on pads,
 * UseMagicB uses Cancel, and PressedPause uses PressedStart. The type is set at construction and
 * can be replaced through SetController, after which every query follows the new device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.System.Input;

namespace Syriren.Game.Controller
{
    public class PlayerController : MainController
    {
        private InputManager.InputType m_iControllerType;

        public const int PLAYERCONTROLLER_SPEED_LEVELS = 3;
        /// <summary>
        /// Movement speed per paddle-speed level; the saved level runs from 1 to
        /// PLAYERCONTROLLER_SPEED_LEVELS and selects entry level - 1.
        /// </summary>
        private static readonly float[] PLAYERCONTROLLER_SPEED = { 60.0f, 80.0f, 100.0f };

        public PlayerController(InputManager.InputType i_iControllerType)
        {
            SetController(i_iControllerType);
        }

        public override InputManager.InputType GetControllerType()
        {
            return m_iControllerType;
        }

        /// <summary>
        /// Only the four joystick types are queried; keyboard, mouse and any other type always
        /// count as connected.
        /// </summary>
        public override bool Disconnected()
        {
            switch(m_iControllerType)
            {
                case InputManager.InputType.Joystick1:
                case InputManager.InputType.Joystick2:
                case InputManager.InputType.Joystick3:
                case InputManager.InputType.Joystick4:
                    return InputManager.Singleton.IsDisconnected((int)m_iControllerType);
            }

            return false;
        }

        /// <summary>
        /// Returns the type as a PlayerIndex when its value is 0 to 3, and PlayerIndex.One for
        /// anything else, so non-pad types still yield a usable index.
        /// </summary>
        public PlayerIndex GetPlayerIndex()
        {
            if ((int)m_iControllerType >= (int)PlayerIndex.One &&
     (int)m_iControllerType <= (int)PlayerIndex.Four)
                return (PlayerIndex)m_iControllerType;

            return PlayerIndex.One;
        }

        public override void SetController(InputManager.InputType i_iControllerType)
        {
            m_iControllerType = i_iControllerType;
        }

        /// <summary>
        /// Held state, not a fresh press, of the turbo input: N on Keyboard1 and X on a pad; other
        /// types never report turbo.
        /// </summary>
        public override bool TurboPressed()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyPressed(Keys.N);

            if ((int)m_iControllerType >= (int)PlayerIndex.One && 
                (int)m_iControllerType <= (int)PlayerIndex.Four )
                return InputManager.Singleton.IsButtonPressed((int)m_iControllerType, Buttons.X);

            return false;
        }

        /// <summary>
        /// Builds the movement vector from the device's direction, scales it for digital input,
        /// lets a deflected pad stick override it and, on request, falls back to the mouse delta;
        /// the result is multiplied by the saved speed.
        /// </summary>
        public override Vector2 GetDirection(bool i_bGetMouseDelta)
        {
            Vector2 move = InputManager.Singleton.GetDirection(m_iControllerType, true);

            // A saved level outside 1 to PLAYERCONTROLLER_SPEED_LEVELS indexes past the table and
            // throws.
            float speed = PLAYERCONTROLLER_SPEED[GameInfo.Singleton.Save.m_iPaddleSpeed - 1];

            switch (m_iControllerType)
            {
                case InputManager.InputType.Joystick1:
                case InputManager.InputType.Joystick2:
                case InputManager.InputType.Joystick3:
                case InputManager.InputType.Joystick4:
                case InputManager.InputType.Keyboard1:
                    // Factor 4 with turbo, 2 without, and the Mouse type is not scaled here.
                    // Example: Keyboard1, level 2, turbo held and direction (1, 0) end as 1 × 4 ×
                    // 80 = 320 on X.
                    move *= TurboPressed() ? 2.0f * 2.0f : 2.0f;
                    break;
            }

            if ((int)m_iControllerType >= (int)PlayerIndex.One &&
                (int)m_iControllerType <= (int)PlayerIndex.Four)
            {
                Vector2 left = InputManager.Singleton.GetThumbsticks((int)m_iControllerType).Left;

                // Below a stick length of 0.1 the stick counts as at rest and the earlier
                // direction stays. Above it the stick replaces that direction at the turbo factor
                // 4, whether or not turbo is held.
                if (left.Length() >= 0.1f)
                    move = left * 2.0f * 2.0f;
            }

            if(i_bGetMouseDelta)
            {
                if (m_iControllerType == InputManager.InputType.Keyboard1 || 
                    m_iControllerType == InputManager.InputType.Mouse)
                {
                    // The mouse delta is used only when no key or stick produced movement, so keys
                    // and sticks take priority over the mouse.
                    if (move == Vector2.Zero)
                    {
                        move = InputManager.Singleton.GetMouseDeltaPosition();
                        // Flipped so that moving the mouse up gives a positive Y, matching
                        // JustPressedUp, which reads a positive Y as up.
                        move.Y = -move.Y;
                    }
                }
            }

            return move * speed;
        }

        /// <summary>
        /// Keyboard1 throws on a fresh J press or a left click; other types use the pad's A through
        /// Accept.
        /// </summary>
        public override bool ThrowBall()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return (InputManager.Singleton.IsKeyJustPressed(Keys.J) || InputManager.Singleton.IsMouseLeftJustClicked());

            return Accept();
        }

        public override bool UseMagicA()
        {
            return ThrowBall();
        }

        /// <summary>
        /// Keyboard1 uses a fresh K press or a right click; other types defer to Cancel, so a pad
        /// uses B.
        /// </summary>
        public override bool UseMagicB()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyJustPressed(Keys.K) || InputManager.Singleton.IsMouseRightJustClicked();

            return Cancel();
        }

        /// <summary>
        /// Fires when the left button is released rather than pressed, for Keyboard1 and Mouse
        /// only; other types never report it.
        /// </summary>
        public override bool MouseAccept()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsMouseLeftJustReleased();
            else if (m_iControllerType == InputManager.InputType.Mouse)
                return InputManager.Singleton.IsMouseLeftJustReleased();
            return false;
        }

        /// <summary>
        /// Every type other than Keyboard1, including Mouse, goes to a pad-button query that uses
        /// the type's integer value as the pad index.
        /// </summary>
        public override bool Accept()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyJustPressed(Keys.J) || 
                       InputManager.Singleton.IsKeyJustPressed(Keys.Enter);

            return InputManager.Singleton.IsButtonJustPressed((int)m_iControllerType, Buttons.A);
        }

        /// <summary>
        /// Keyboard1 cancels with K, Escape or a release of the right mouse button.
        /// </summary>
        public override bool Cancel()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyJustPressed(Keys.K) || 
                       InputManager.Singleton.IsKeyJustPressed(Keys.Escape) ||
                       InputManager.Singleton.IsMouseRightJustReleased();

            return InputManager.Singleton.IsButtonJustPressed((int)m_iControllerType, Buttons.B);
        }

        /// <summary>
        /// Same inputs as TurboPressed (N or X), but true only on the frame they are first pressed.
        /// </summary>
        public bool PressedFilter()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyJustPressed(Keys.N);

            if ((int)m_iControllerType >= (int)PlayerIndex.One && 
                (int)m_iControllerType <= (int)PlayerIndex.Four )
                return InputManager.Singleton.IsButtonJustPressed((int)m_iControllerType, Buttons.X);

            return false;
        }

        /// <summary>
        /// The directions read the sign of the just-pressed vector: negative Y is down, positive Y
        /// up, negative X left and positive X right.
        /// </summary>
        public override bool JustPressedDown()
        {
            return InputManager.Singleton.GetDirectionJustPressed(m_iControllerType).Y < 0.0f;
        }

        public override bool JustPressedUp()
        {
            return InputManager.Singleton.GetDirectionJustPressed(m_iControllerType).Y > 0.0f;
        }

        public override bool JustPressedLeft()
        {
            return InputManager.Singleton.GetDirectionJustPressed(m_iControllerType).X < 0.0f;
        }

        public override bool JustPressedRight()
        {
            return InputManager.Singleton.GetDirectionJustPressed(m_iControllerType).X > 0.0f;
        }

        public bool PressedStart()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1)
                return InputManager.Singleton.IsKeyJustPressed(Keys.Enter);

            return InputManager.Singleton.IsButtonJustPressed((int)m_iControllerType, Buttons.Start);
        }

        /// <summary>
        /// On Keyboard1, Escape pauses as well as Start, which the keyboard maps to Enter.
        /// </summary>
        public bool PressedPause()
        {
            if (m_iControllerType == InputManager.InputType.Keyboard1 &&
                InputManager.Singleton.IsKeyJustPressed(Keys.Escape))
            {
                return true;
            }

            return PressedStart();
        }
    }
}
