using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Save;
using Syriren.System.Input;

namespace Syriren.Game.Menu
{
    /// <summary>
    /// First screen of the game: the studio logo fades in and stays a moment, then the game goes on to the
    /// title (MainMenu), or to the LoadingScreen when the content comes from the big file.
    /// No player is bound yet, so Accept is read straight from the InputManager to skip it.
    /// </summary>
    public class LogoScreen : Context
    {
        private const string LOGOSCREEN_LOGO = "Menu\\Logo\\Logo";
        private const float LOGOSCREEN_FADE_IN_DURATION = 0.5f;
        private const float LOGOSCREEN_DURATION = 2.0f;
        private const double LOGOSCREEN_FADE_OUT_DURATION = 1.0;
        private const int LOGOSCREEN_NB_GAMEPADS = 4;

        private Texture2D m_logoTxt;
        private float m_fTimer;
        private bool m_bDone;
        private bool m_bSwitching;

        public LogoScreen()
        {
        }

        public override void Init()
        {
            base.Init();
            ContextManager contextManager = ContextManager.Singleton();
            m_logoTxt = contextManager.LoadContent<Texture2D>(LOGOSCREEN_LOGO);
            contextManager.QuickSetDrapePos(0);

            m_fTimer = 0f;
            m_bDone = false;
            m_bSwitching = false;
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            if (m_bSwitching)
            {
                return;
            }

            m_fTimer += (float)i_gameTime.ElapsedGameTime.TotalSeconds;
            if (m_fTimer >= LOGOSCREEN_DURATION || SomeoneAccepted())
            {
                m_bDone = true;
            }

            // The save system starts reading the disk at boot; the title needs it done
            if (m_bDone && SaveSystemBase.Singleton.Ready)
            {
                m_bSwitching = true;
                if (Constants.USEBIGFILE)
                {
                    ContextManager.Singleton().SwitchToContext(typeof(LoadingScreen).AssemblyQualifiedName, LOGOSCREEN_FADE_OUT_DURATION, Color.Black);
                }
                else
                {
                    ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, LOGOSCREEN_FADE_OUT_DURATION, Color.Black);
                }
            }
        }

        public override void Render()
        {
            base.Render();

            float l_fAlpha = MathHelper.Clamp(m_fTimer / LOGOSCREEN_FADE_IN_DURATION, 0f, 1f);
            Vector2 l_pos = (Constants.GAME_SCREENSIZE - new Vector2(m_logoTxt.Width, m_logoTxt.Height)) / 2f;
            l_pos = new Vector2((int)l_pos.X, (int)l_pos.Y);

            Renderer.Singleton.DrawTexture(m_logoTxt, Vector2.Zero, Vector2.Zero, l_pos, Vector2.Zero, Color.White * l_fAlpha);
        }

        private bool SomeoneAccepted()
        {
            InputManager l_input = InputManager.Singleton;

            if (l_input.IsKeyJustPressed(Keys.Enter) || l_input.IsKeyJustPressed(Keys.J) || l_input.IsMouseLeftJustClicked())
            {
                return true;
            }

            for (int i = 0; i < LOGOSCREEN_NB_GAMEPADS; i++)
            {
                if (l_input.IsButtonJustPressed(i, Buttons.A) || l_input.IsButtonJustPressed(i, Buttons.Start))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
