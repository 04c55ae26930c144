/*
 * Shows a paged "how to play" slideshow. Init loads one texture per entry in
 * HOWTOPLAY_SLIDES_CONTROLLER, taking each slide from one of two localised folders depending on
 * whether a joystick is in use. Render then draws the slide at m_iCurrentSlide. Left/right presses
 * and mouse clicks on two small arrow zones change the current slide, wrapping past either end.
 * Init must run before Render, because Render indexes m_slides. Mouse visibility is switched on in
 * Init and off in Uninit, and Cancel returns to HelpAndOptions.
 */
using System;
using System.Linq;
using System.Text;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Graphics;
using Syriren.Engine;
using Microsoft.Xna.Framework;
using Syriren.Engine.System.Localisation;
using Syriren.System.Input;
using Syriren.Game.Menu.Control;
using Syriren.Engine.System.Popup;
using Microsoft.Xna.Framework.Graphics;

namespace Syriren.Game.Menu
{
    public class HowToPlay : MenuBase
    {
        /// <summary>
        /// One texture per slide, filled by Init and indexed by m_iCurrentSlide, which MoveLeft and
        /// MoveRight keep within 0..Length-1.
        /// </summary>
        private Texture2D[] m_slides;
        private int m_iCurrentSlide;

        /// <summary>
        /// The array length sets the slide count (20). A true entry marks a slide that has a
        /// separate keyboard version, which is loaded instead when no joystick is in use.
        /// </summary>
        private static readonly bool[] HOWTOPLAY_SLIDES_CONTROLLER = new bool[] { false, false, false, // 01-03

            true, // 04

            true, // 05

            true, // 06

            true, // 07

            false, false, false, // 08-10

            true, // 11

            false, false, false, false, false, false, false, false, false }; // 12-20

        /// <summary>
        /// Hit zones are compared directly with the mouse position. For example, the left zone
        /// spans x 168..175 and y 48..57, since Rectangle.Contains excludes the right and bottom
        /// edges.
        /// </summary>
        private static readonly Rectangle HOWTOPLAY_LEFT_ARROW_ZONE = new Rectangle(168, 48, 8, 10);
        private static readonly Rectangle HOWTOPLAY_RIGHT_ARROW_ZONE = new Rectangle(206, 48, 8, 10);


        public HowToPlay() : base(Buttons.B, "")
        {
        }

        public override void Init()
        {
            base.Init();

            m_slides = new Texture2D[HOWTOPLAY_SLIDES_CONTROLLER.Length];
            // Relies on Joystick1..Joystick4 being a contiguous range in InputType; any other
            // input type counts as keyboard.
            bool l_bUsesController = m_controller.GetControllerType() >= InputManager.InputType.Joystick1 && m_controller.GetControllerType() <= InputManager.InputType.Joystick4;
            for (int i = 0; i < HOWTOPLAY_SLIDES_CONTROLLER.Length; i++)
            {
                if (l_bUsesController == false && HOWTOPLAY_SLIDES_CONTROLLER[i] == true)
                {
                    // File names are the 1-based slide number padded to two digits, so slide index
                    // 3 with folder P loads "P\04".
                    m_slides[i] = ContextManager.Singleton().LoadContent<Texture2D>(string.Format("{0}\\{1:D2}", LocManager.Singleton.GetString((uint)LocManager.TextIDs.PATH_HOWTOPLAY_2DSCREENS_KB), i + 1));
                }
                else
                {
                    m_slides[i] = ContextManager.Singleton().LoadContent<Texture2D>(string.Format("{0}\\{1:D2}", LocManager.Singleton.GetString((uint)LocManager.TextIDs.PATH_HOWTOPLAY_2DSCREENS), i + 1));
                }
            }
            Renderer.Singleton.IsMouseVisible = true;
            m_iCurrentSlide = 0;
        }

        public override void Uninit()
        {
            base.Uninit();
            Renderer.Singleton.IsMouseVisible = false;
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            // Only mouse clicks are handled here. A click counts on release, so one click moves
            // exactly one slide.
            if (Renderer.Singleton.IsMouseVisible)
            {
                if (InputManager.Singleton.IsMouseLeftJustReleased())
                {
                    Vector2 l_mousePos = InputManager.Singleton.GetMousePosition();
                    if (HOWTOPLAY_LEFT_ARROW_ZONE.Contains((int)l_mousePos.X, (int)l_mousePos.Y))
                    {
                        MoveLeft();
                    }
                    else if (HOWTOPLAY_RIGHT_ARROW_ZONE.Contains((int)l_mousePos.X, (int)l_mousePos.Y))
                    {
                        MoveRight();
                    }
                }
            }
        }

        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            // The slide is drawn before base.Render so anything the base menu draws appears over
            // it.
            renderer.DrawTexture(m_slides[m_iCurrentSlide], Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);

            base.Render();
        }

        protected override void Cancel()
        {
            base.Cancel();

            ContextManager.Singleton().SwitchToContext(typeof(HelpAndOptions).AssemblyQualifiedName, 1.0, Color.Black);
        }

        protected override void PressedLeft()
        {
            base.PressedLeft();

            MoveLeft();
        }

        private void MoveLeft()
        {
            // Stepping left from slide 0 wraps to the last slide (index 19).
            m_iCurrentSlide--;
            if (m_iCurrentSlide < 0)
            {
                m_iCurrentSlide = m_slides.Length - 1;
            }
        }

        protected override void PressedRight()
        {
            base.PressedRight();

            MoveRight();
        }

        private void MoveRight()
        {
            // Stepping right from the last slide wraps back to 0.
            m_iCurrentSlide++;
            if (m_iCurrentSlide >= m_slides.Length)
            {
                m_iCurrentSlide = 0;
            }
        }
    }
}
