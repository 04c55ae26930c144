/*
 * Base class for menu screens: a context with a state machine, player 0's controller, an optional
 * background and optional A/B prompts. Tick runs the state machine, then sends newly pressed input
 * to virtual handlers that subclasses override. Render draws the background and the prompts,
 * picking gamepad or keyboard art from the controller type. Subclasses must call the base Init,
 * Tick and Render, because Init sets the controller and starts the state machine that the other
 * two use.
 */
namespace Syriren.Game.Menu
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using Syriren.Engine.Context;
    using Syriren.Engine.Graphics;
    using Syriren.Engine.Controller;
    using Syriren.System.FSM;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Syriren.Engine.System;
    using Syriren.Engine.System.Localisation;
    using Syriren.Game.Controller;
    using Syriren.Engine.Audio;

    public class MenuBase : Context
    {
        #region Constants
        /// <summary>
        /// Flags, so A and B can be combined; Accept is only another name for A.
        /// </summary>
        [Flags]
        public enum Buttons
        {
            None = 0,
            A = 1,
            B = 2,
            Accept = A
        };
        #region Menu assets
        private const string MENUBASE_BUTTON_A = "Menu\\ButtonA";
        private const string MENUBASE_BUTTON_B = "Menu\\ButtonB";
        private const string MENUBASE_KEY_J = "Menu\\KeyJ";
        private const string MENUBASE_KEY_K = "Menu\\KeyK";
        #endregion
        #region Renderer relative constants
        private static Vector2 MENUBASE_BUTTON_A_POS = new Vector2(244.0f, 185.0f);
        private static Vector2 MENUBASE_BUTTON_B_POS = new Vector2(316.0f, 185.0f);
        private static readonly Vector2 MENUBASE_TEXT_OFFSET = new Vector2(1.0f, 12.0f);
        #endregion
        #endregion
        /// <summary>
        /// Bitmask of the prompts Render draws; subclasses can change it through ActiveButtons.
        /// </summary>
        private Buttons m_bActiveButtons;
        private Texture2D m_backgroundTxt;
        private Texture2D m_buttonATxt;
        private Texture2D m_buttonBTxt;
        private Texture2D m_keyJTxt;
        private Texture2D m_keyKTxt;
        /// <summary>
        /// Null until Init assigns player 0's controller; Tick and Render both use it, so Init must
        /// run first.
        /// </summary>
        protected PlayerController m_controller;

        protected FSM m_fsm = new FSM();

        public MenuBase(Buttons i_activeButtons, string i_sBackground)
            : base()
        {
            ContextManager l_contextManager = ContextManager.Singleton();

            m_bActiveButtons = i_activeButtons;

            // An empty path means no background; Render skips a null texture.
            if (i_sBackground != "")
            {
                m_backgroundTxt = l_contextManager.LoadContent<Texture2D>(i_sBackground);
            }

            // The prompt textures load only when the big file is not used or the loading screen
            // has finished; otherwise they stay null.
            if (!Constants.USEBIGFILE || LoadingScreen.Loaded)
            {
                m_buttonATxt = l_contextManager.LoadContent<Texture2D>(MENUBASE_BUTTON_A);
                m_keyJTxt = l_contextManager.LoadContent<Texture2D>(MENUBASE_KEY_J);
                m_buttonBTxt = l_contextManager.LoadContent<Texture2D>(MENUBASE_BUTTON_B);
                m_keyKTxt = l_contextManager.LoadContent<Texture2D>(MENUBASE_KEY_K);
            }
        }
        #region Accessor
        protected Buttons ActiveButtons
        {
            get
            {
                return m_bActiveButtons;
            }
            set
            {
                m_bActiveButtons = value;
            }
        }
        #endregion

        public override void Init()
        {
            base.Init();

            m_controller = GameInfo.Singleton.Players[0].m_controller;

            m_fsm.Init();
        }


        public override void Uninit()
        {
            base.Uninit();

            m_fsm.Uninit();
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            m_fsm.Tick(i_gameTime);

            // Up/down and left/right are separate chains, so up and left can both fire in one
            // tick. Accept and Cancel share the left/right chain, though, so a left or right press
            // suppresses them that tick, and a mouse accept is checked before a button accept.
            if (m_controller.JustPressedUp())
                PressedUp();
            else if (m_controller.JustPressedDown())
                PressedDown();

            if (m_controller.JustPressedLeft())
                PressedLeft();
            else if (m_controller.JustPressedRight())
                PressedRight();
            else if (m_controller.MouseAccept())
                Accept(true);
            else if (m_controller.Accept())
                Accept(false);
            else if (m_controller.Cancel())
                Cancel();
        }

        public override void Render()
        {
            base.Render();

            Renderer l_renderer = Renderer.Singleton;

            if (m_backgroundTxt != null)
            {
                l_renderer.DrawTexture(m_backgroundTxt, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);
            }

            // Joystick1 to Joystick4 inclusive use gamepad button art; any other input type uses
            // the J/K keyboard art.
            bool l_bUseControllerButtons = (m_controller.GetControllerType() >= Syriren.System.Input.InputManager.InputType.Joystick1 && m_controller.GetControllerType() <= Syriren.System.Input.InputManager.InputType.Joystick4);

            if ((m_bActiveButtons & Buttons.A) != 0)
            {
                // The label sits at the button position plus (1, 12), moved right by the icon
                // width; for example, a 16-pixel icon puts it at (261, 197).
                Vector2 l_position = MENUBASE_TEXT_OFFSET;

                if (l_bUseControllerButtons)
                {
                    l_renderer.DrawTexture(m_buttonATxt, Vector2.Zero, Vector2.Zero, MENUBASE_BUTTON_A_POS, Vector2.Zero, Color.White);
                    l_position.X += m_buttonATxt.Width;
                }
                else
                {
                    l_renderer.DrawTexture(m_keyJTxt, Vector2.Zero, Vector2.Zero, MENUBASE_BUTTON_A_POS, Vector2.Zero, Color.White);
                    l_position.X += m_keyJTxt.Width;
                }
                l_renderer.DrawText((int)FontData.FontType.FontType_Menu, MENUBASE_BUTTON_A_POS + l_position, LocManager.Singleton.GetString(40));
            }

            // Same layout as the A prompt, anchored at the B position.
            if ((m_bActiveButtons & Buttons.B) != 0)
            {
                Vector2 l_position = MENUBASE_TEXT_OFFSET;

                if (l_bUseControllerButtons)
                {
                    l_renderer.DrawTexture(m_buttonBTxt, Vector2.Zero, Vector2.Zero, MENUBASE_BUTTON_B_POS, Vector2.Zero, Color.White);
                    l_position.X += m_buttonBTxt.Width;
                }
                else
                {
                    l_renderer.DrawTexture(m_keyKTxt, Vector2.Zero, Vector2.Zero, MENUBASE_BUTTON_B_POS, Vector2.Zero, Color.White);
                    l_position.X += m_keyKTxt.Width;
                }
                l_renderer.DrawText((int)FontData.FontType.FontType_Menu, MENUBASE_BUTTON_B_POS + l_position, LocManager.Singleton.GetString(41));
            }
        }
        #region Interface
        /// <summary>
        /// These defaults are empty, so a subclass overrides only the inputs it uses.
        /// </summary>
        protected virtual void PressedUp()
        {
        }

        protected virtual void PressedDown()
        {
        }

        protected virtual void PressedLeft()
        {
        }

        protected virtual void PressedRight()
        {
        }

        /// <summary>
        /// i_bMouseClick is true when the accept came from the mouse, false for a button or key.
        /// </summary>
        protected virtual void Accept(bool i_bMouseClick)
        {
        }

        protected virtual void Cancel()
        {
        }
        #endregion
    }
}
