using Microsoft.Xna.Framework;

using Syriren.Engine.Controller;
using Syriren.Engine.Graphics;

namespace Syriren.Engine.Scene.HUD
{
    /// <summary>
    /// Base of a scene's HUD (Scene2d.HUDType names the class). It lives with the scene: the scene
    /// forwards its lifecycle and draws it over the playfield; while it is Paused the scene's
    /// playfield stops ticking. It takes part in messaging like the scene's objects.
    /// </summary>
    public class GameHUD : SyrirenObject
    {
        protected const int HUDFONT = 0;
        private const string GAMEHUD_PAUSE_TEXT = "PAUSE";

        protected bool m_bPaused;
        private bool m_bInitialized;
        private BaseController m_pauseOwner;

        #region Accessors
        public virtual bool Paused
        {
            get { return m_bPaused; }
            set { m_bPaused = value; }
        }

        /// <summary>The controller that paused the game; it is the one that may resume it.</summary>
        public BaseController PauseOwner
        {
            get { return m_pauseOwner; }
            set { m_pauseOwner = value; }
        }

        public bool Initialized
        {
            get { return m_bInitialized; }
        }

        /// <summary>Width in pixels of the HUD strip beside the playfield (the camera keeps clear of it).</summary>
        public virtual int Width
        {
            get { return 0; }
        }

        /// <summary>Whether the HUD strip is on the right of the playfield.</summary>
        public virtual bool OnRightSide
        {
            get { return true; }
        }
        #endregion

        #region Lifecycle
        public virtual void Init()
        {
            m_bInitialized = true;
            m_bPaused = false;
            m_pauseOwner = null;
        }

        public virtual void Load()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void Tick(GameTime i_gameTime)
        {
        }

        public virtual void RegainFocus()
        {
        }

        public virtual void LoseFocus()
        {
        }

        public virtual void Uninit()
        {
            m_bInitialized = false;
        }
        #endregion

        #region Render
        public virtual void Render()
        {
        }

        /// <summary>Drawn by the context manager over the drapes.</summary>
        public virtual void RenderOverDrapes()
        {
        }

        /// <summary>
        /// The pause overlay: the screen dimmed with black at i_fDimScreen opacity (0..1) and the
        /// pause text centred on i_vPos in font i_fontType.
        /// </summary>
        protected virtual void RenderPause(int i_fontType, Vector2 i_vPos, float i_fDimScreen)
        {
            Renderer renderer = Renderer.Singleton;

            Vector2 offset = renderer.Offset;
            Rectangle screen = new Rectangle((int)-offset.X, (int)-offset.Y, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y);
            renderer.DrawBox(screen, Color.Black * MathHelper.Clamp(i_fDimScreen, 0.0f, 1.0f));

            Vector2 textSize = renderer.MeasureString(i_fontType, GAMEHUD_PAUSE_TEXT);
            Vector2 textPos = new Vector2((int)(i_vPos.X - textSize.X * 0.5f), (int)(i_vPos.Y - textSize.Y * 0.5f));
            renderer.DrawText(i_fontType, textPos, GAMEHUD_PAUSE_TEXT, Color.White);
        }
        #endregion
    }
}
