/*
 * Input is read once per frame. Tick copies each current keyboard, mouse and pad state into its
 * previous slot before sampling new ones, so every "Just" query compares this Tick with the one
 * before; Tick must therefore run before any query in a frame. The mouse position is converted
 * through the renderer into virtual-screen coordinates when a renderer exists. Pad vibration is
 * timed: SetRumble starts a countdown that Tick decreases by the elapsed time until it stops the
 * pad. The constructor registers the instance as Singleton, so the last one created is the one
 * everyone uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Graphics;

namespace Syriren.System.Input
{
    /// <summary>
    /// Raw input of the keyboard, the mouse (in virtual screen coordinates) and four game pads,
    /// sampled once per Tick. Directions have +X right and +Y up.
    /// </summary>
    public class InputManager
    {
        public enum InputType
        {
            Joystick1 = 0,  // == PlayerIndex.One..Four: callers cast these to PlayerIndex and to a pad index
            Joystick2 = 1,
            Joystick3 = 2,
            Joystick4 = 3,
            Keyboard1 = 4,
            Mouse = Keyboard1,  // the keyboard-and-mouse player that Enter or a click at the title starts
            Touch = 5,
            Console,
            RAZER,
            Unknown,
            None,
            Keyboard,           // a keyboard without the pointer
        }

        private const int INPUTMANAGER_PAD_COUNT = 4;
        private const float INPUTMANAGER_STICK_THRESHOLD = 0.5f;

        /// <summary>
        /// Every value of the Buttons enum, used by SomeonePressedSomething to check each button of
        /// each pad.
        /// </summary>
        private static readonly Buttons[] INPUTMANAGER_ALL_BUTTONS = (Buttons[])Enum.GetValues(typeof(Buttons));

        /// <summary>
        /// Set by the constructor; any further instance replaces it.
        /// </summary>
        private static InputManager ms_singleton;

        private KeyboardState m_keyboard;
        private KeyboardState m_previousKeyboard;
        private MouseState m_mouse;
        private MouseState m_previousMouse;
        private Vector2 m_vMousePos;
        private Vector2 m_vPreviousMousePos;
        private GamePadState[] m_pads = new GamePadState[INPUTMANAGER_PAD_COUNT];
        private GamePadState[] m_previousPads = new GamePadState[INPUTMANAGER_PAD_COUNT];
        /// <summary>
        /// Seconds of vibration left for each pad; 0 means the pad is not vibrating, which lets
        /// StopRumble skip needless SetVibration calls.
        /// </summary>
        private float[] m_fRumbleTimers = new float[INPUTMANAGER_PAD_COUNT];
        private bool m_bAllowRumble = true;
        /// <summary>
        /// Stays false until the first Tick has sampled the mouse.
        /// </summary>
        private bool m_bSampled;

        public InputManager(Microsoft.Xna.Framework.Game i_game)
        {
            ms_singleton = this;
        }

        public static InputManager Singleton
        {
            get { return ms_singleton; }
        }

        /// <summary>
        /// Pads vibrate only when allowed (option of the game); forbidding stops them.
        /// </summary>
        public bool AllowRumble
        {
            get { return m_bAllowRumble; }
            set
            {
                m_bAllowRumble = value;
                if (!m_bAllowRumble)
                {
                    // Every pad is stopped at once, including pads that still have time left on
                    // their timers.
                    for (int i = 0; i < INPUTMANAGER_PAD_COUNT; ++i)
                    {
                        StopRumble(i);
                    }
                }
            }
        }

        public void Tick(GameTime i_gameTime)
        {
            m_previousKeyboard = m_keyboard;
            m_keyboard = Keyboard.GetState();

            m_previousMouse = m_mouse;
            m_mouse = Mouse.GetState();

            m_vPreviousMousePos = m_vMousePos;
            m_vMousePos = new Vector2(m_mouse.X, m_mouse.Y);
            // Without a renderer, the position stays in raw window pixels.
            if (Renderer.Singleton != null)
            {
                m_vMousePos = Renderer.Singleton.ScreenToVirtual(m_vMousePos);
            }

            for (int i = 0; i < INPUTMANAGER_PAD_COUNT; ++i)
            {
                m_previousPads[i] = m_pads[i];
                m_pads[i] = GamePad.GetState(i);
            }

            // Without this, the first GetMouseDeltaPosition would report the whole position,
            // measured from (0,0), as a single jump.
            if (!m_bSampled)
            {
                // First sample: nothing has moved yet
                m_vPreviousMousePos = m_vMousePos;
                m_bSampled = true;
            }

            // Example: a 0.3 s rumble at 60 ticks per second loses about 0.0167 each Tick and
            // stops after roughly 18 ticks.
            float fElapsed = (float)i_gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < INPUTMANAGER_PAD_COUNT; ++i)
            {
                if (m_fRumbleTimers[i] > 0.0f)
                {
                    m_fRumbleTimers[i] -= fElapsed;
                    if (m_fRumbleTimers[i] <= 0.0f)
                    {
                        StopRumble(i);
                    }
                }
            }
        }

        #region Keyboard

        public bool IsKeyPressed(Keys i_key)
        {
            return m_keyboard.IsKeyDown(i_key);
        }

        public bool IsKeyJustPressed(Keys i_key)
        {
            // This is true only on the Tick where the key goes from up to down; holding the key
            // gives false afterwards.
            return m_keyboard.IsKeyDown(i_key) && m_previousKeyboard.IsKeyUp(i_key);
        }

        #endregion

        #region Game pads

        /// <summary>
        /// Valid pad indexes are 0 to 3, the same as Joystick1 to Joystick4.
        /// </summary>
        private static bool IsPad(int i_iPad)
        {
            return i_iPad >= 0 && i_iPad < INPUTMANAGER_PAD_COUNT;
        }

        public bool IsButtonPressed(int i_iPad, Buttons i_button)
        {
            return IsPad(i_iPad) && m_pads[i_iPad].IsButtonDown(i_button);
        }

        public bool IsButtonJustPressed(int i_iPad, Buttons i_button)
        {
            return IsPad(i_iPad) && m_pads[i_iPad].IsButtonDown(i_button) && m_previousPads[i_iPad].IsButtonUp(i_button);
        }

        public bool IsDisconnected(int i_iPad)
        {
            // An index that is not a pad counts as disconnected.
            return !IsPad(i_iPad) || !m_pads[i_iPad].IsConnected;
        }

        public bool HasPluggedInController()
        {
            for (int i = 0; i < INPUTMANAGER_PAD_COUNT; ++i)
            {
                if (m_pads[i].IsConnected)
                    return true;
            }

            return false;
        }

        public GamePadThumbSticks GetThumbsticks(int i_iPad)
        {
            // A non-pad index gives zeroed sticks rather than failing.
            if (!IsPad(i_iPad))
                return new GamePadThumbSticks();

            return m_pads[i_iPad].ThumbSticks;
        }

        /// <summary>
        /// Vibrates the pad of that input (pads only) for i_fDuration seconds.
        /// </summary>
        public void SetRumble(InputType i_type, float i_fStrength, float i_fDuration)
        {
            // The cast relies on Joystick1 to Joystick4 being 0 to 3; Keyboard1, Touch and the
            // later values fail IsPad, so no rumble happens.
            int iPad = (int)i_type;

            if (!m_bAllowRumble || !IsPad(iPad))
                return;

            GamePad.SetVibration(iPad, i_fStrength, i_fStrength);
            // A new call replaces whatever time was left; Tick counts this value down.
            m_fRumbleTimers[iPad] = i_fDuration;
        }

        private void StopRumble(int i_iPad)
        {
            // A pad that is already stopped is skipped, which is why AllowRumble can stop all four
            // pads cheaply.
            if (m_fRumbleTimers[i_iPad] != 0.0f)
            {
                m_fRumbleTimers[i_iPad] = 0.0f;
                GamePad.SetVibration(i_iPad, 0.0f, 0.0f);
            }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Mouse position on the virtual screen.
        /// </summary>
        public Vector2 GetMousePosition()
        {
            return m_vMousePos;
        }

        /// <summary>
        /// Mouse move since the previous Tick, in virtual pixels.
        /// </summary>
        public Vector2 GetMouseDeltaPosition()
        {
            // This is zero on the first Tick because of the seeding in Tick.
            return m_vMousePos - m_vPreviousMousePos;
        }

        public bool IsMouseLeftClicked()
        {
            return m_mouse.LeftButton == ButtonState.Pressed;
        }

        public bool IsMouseLeftJustClicked()
        {
            return m_mouse.LeftButton == ButtonState.Pressed && m_previousMouse.LeftButton == ButtonState.Released;
        }

        public bool IsMouseLeftJustReleased()
        {
            return m_mouse.LeftButton == ButtonState.Released && m_previousMouse.LeftButton == ButtonState.Pressed;
        }

        public bool IsMouseRightJustClicked()
        {
            return m_mouse.RightButton == ButtonState.Pressed && m_previousMouse.RightButton == ButtonState.Released;
        }

        public bool IsMouseRightJustReleased()
        {
            return m_mouse.RightButton == ButtonState.Released && m_previousMouse.RightButton == ButtonState.Pressed;
        }

        #endregion

        #region Directions

        private static Vector2 GetKeyboardDirection(KeyboardState i_state)
        {
            Vector2 direction = Vector2.Zero;

            // Opposite keys cancel: Left and Right together give X = 0, and an arrow key plus its
            // WASD twin still gives only 1.
            if (i_state.IsKeyDown(Keys.Left) || i_state.IsKeyDown(Keys.A))
                direction.X -= 1.0f;
            if (i_state.IsKeyDown(Keys.Right) || i_state.IsKeyDown(Keys.D))
                direction.X += 1.0f;
            if (i_state.IsKeyDown(Keys.Up) || i_state.IsKeyDown(Keys.W))
                direction.Y += 1.0f;
            if (i_state.IsKeyDown(Keys.Down) || i_state.IsKeyDown(Keys.S))
                direction.Y -= 1.0f;

            return direction;
        }

        private static Vector2 GetDPadDirection(GamePadState i_state)
        {
            Vector2 direction = Vector2.Zero;

            if (i_state.DPad.Left == ButtonState.Pressed)
                direction.X -= 1.0f;
            if (i_state.DPad.Right == ButtonState.Pressed)
                direction.X += 1.0f;
            if (i_state.DPad.Up == ButtonState.Pressed)
                direction.Y += 1.0f;
            if (i_state.DPad.Down == ButtonState.Pressed)
                direction.Y -= 1.0f;

            return direction;
        }

        // DPad, else the left stick pushed past the threshold, as -1, 0 or 1 on each axis
        private static Vector2 GetPadDirection(GamePadState i_state)
        {
            Vector2 direction = GetDPadDirection(i_state);
            if (direction != Vector2.Zero)
                return direction;

            Vector2 stick = i_state.ThumbSticks.Left;

            // Example: a stick X of 0.7 gives 1, -0.6 gives -1 and 0.3 gives 0, so a slight tilt
            // is not a press.
            if (Math.Abs(stick.X) >= INPUTMANAGER_STICK_THRESHOLD)
                direction.X = Math.Sign(stick.X);
            if (Math.Abs(stick.Y) >= INPUTMANAGER_STICK_THRESHOLD)
                direction.Y = Math.Sign(stick.Y);

            return direction;
        }

        /// <summary>
        /// Direction held on the keyboard (arrows and WASD) or on a pad (DPad, else the left stick).
        /// i_bNormalize makes diagonals unit length.
        /// </summary>
        public Vector2 GetDirection(InputType i_type, bool i_bNormalize)
        {
            Vector2 direction = Vector2.Zero;

            // Mouse equals Keyboard1, so it also reads the keyboard; InputType.Keyboard, Touch and
            // the other values match neither branch and return zero.
            if (i_type == InputType.Keyboard1)
            {
                direction = GetKeyboardDirection(m_keyboard);
            }
            else if (IsPad((int)i_type))
            {
                direction = GetDPadDirection(m_pads[(int)i_type]);
                if (direction == Vector2.Zero)
                {
                    // Here the raw analog stick is used with no threshold, unlike GetPadDirection,
                    // so partial tilts give fractional values.
                    direction = m_pads[(int)i_type].ThumbSticks.Left;
                }
            }

            // Only vectors longer than 1 are shortened. For example, a keyboard diagonal (1,1) of
            // length about 1.414 becomes about (0.707,0.707), while a half-tilted stick keeps its
            // smaller length.
            if (i_bNormalize && direction.LengthSquared() > 1.0f)
            {
                direction.Normalize();
            }

            return direction;
        }

        /// <summary>
        /// Directions pressed this Tick only, as -1, 0 or 1 on each axis.
        /// </summary>
        public Vector2 GetDirectionJustPressed(InputType i_type)
        {
            Vector2 now;
            Vector2 before;

            if (i_type == InputType.Keyboard1)
            {
                now = GetKeyboardDirection(m_keyboard);
                before = GetKeyboardDirection(m_previousKeyboard);
            }
            else if (IsPad((int)i_type))
            {
                now = GetPadDirection(m_pads[(int)i_type]);
                before = GetPadDirection(m_previousPads[(int)i_type]);
            }
            else
            {
                return Vector2.Zero;
            }

            // Each axis reports its current value only when it changed. For example, holding Right
            // and then adding Up goes from (1,0) to (1,1) and gives (0,1); releasing gives 0, and
            // switching straight from -1 to 1 gives 1.
            return new Vector2(now.X != before.X ? now.X : 0.0f,
                               now.Y != before.Y ? now.Y : 0.0f);
        }

        #endregion

        /// <summary>
        /// A key, a mouse button or a pad button went down this Tick.
        /// </summary>
        public bool SomeonePressedSomething()
        {
            // Each key held now counts only if it was up on the previous Tick.
            foreach (Keys key in m_keyboard.GetPressedKeys())
            {
                if (m_previousKeyboard.IsKeyUp(key))
                    return true;
            }

            if (IsMouseLeftJustClicked() || IsMouseRightJustClicked() ||
                (m_mouse.MiddleButton == ButtonState.Pressed && m_previousMouse.MiddleButton == ButtonState.Released))
            {
                return true;
            }

            // Scans all four pads against every Buttons value, stopping at the first new press.
            for (int i = 0; i < INPUTMANAGER_PAD_COUNT; ++i)
            {
                foreach (Buttons button in INPUTMANAGER_ALL_BUTTONS)
                {
                    if (IsButtonJustPressed(i, button))
                        return true;
                }
            }

            return false;
        }
    }
}
