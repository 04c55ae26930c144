using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.System.Input;

namespace Syriren.Engine.Graphics
{
    /// <summary>
    /// Draws the whole game into a render target of the virtual screen size (Constants.GAME_SCREENSIZE),
    /// then shows it on the back buffer at an integer scale, centred, with black borders.
    /// </summary>
    public class Renderer
    {
        public enum Alignement
        {
            Left,
            Center,
            Right
        }

        // Settings of one SpriteBatch begin
        private struct BatchSettings
        {
            public Vector2 m_vTranslation;
            public SpriteSortMode m_sortMode;

            public BatchSettings(Vector2 i_vTranslation, SpriteSortMode i_sortMode)
            {
                m_vTranslation = i_vTranslation;
                m_sortMode = i_sortMode;
            }
        }

        // Shows the render target on the back buffer once the game has drawn its frame
        private class Presenter : DrawableGameComponent
        {
            private Renderer m_renderer;

            public Presenter(Microsoft.Xna.Framework.Game i_game, Renderer i_renderer)
                : base(i_game)
            {
                m_renderer = i_renderer;
                DrawOrder = int.MaxValue;
            }

            public override void Draw(GameTime i_gameTime)
            {
                m_renderer.Present();
            }
        }

        private const int RENDERER_CIRCLE_SEGMENTS = 24;

        private static Renderer ms_singleton;

        /// <summary>
        /// Scale asked on the command line (-scale=N); 0 means the largest scale that fits.
        /// </summary>
        public static float ForcedScale;

        private Microsoft.Xna.Framework.Game m_game;
        private GraphicsDeviceManager m_graphicsMgr;
        private SpriteBatch m_spriteBatch;
        private RenderTarget2D m_renderTarget;
        private Texture2D m_whiteTexture;
        private FontManager m_fontManager = new FontManager();
        private AnimatedObject2d m_cursor;

        private List<BatchSettings> m_batchStack = new List<BatchSettings>();
        private bool m_bBatchOpened;
        private bool m_bFrameStarted;

        private bool m_bFullscreen;
        private bool m_bMouseVisible;
        private bool m_bHasNoMouse;
        private Color m_clearColor = Color.Black;
        private Vector2 m_vOffset = Vector2.Zero;

        #region Accessors

        public static Renderer Singleton
        {
            get { return ms_singleton; }
        }

        public GraphicsDeviceManager GraphicsMgr
        {
            get { return m_graphicsMgr; }
        }

        public FontManager Fontmanager
        {
            get { return m_fontManager; }
        }

        public Vector2 ScreenSize
        {
            get { return Constants.GAME_SCREENSIZE; }
        }

        /// <summary>
        /// Added to the position of everything drawn, on top of the translation given to Begin.
        /// </summary>
        public Vector2 Offset
        {
            get { return m_vOffset; }
            set { m_vOffset = value; }
        }

        public Color ClearColor
        {
            get { return m_clearColor; }
            set { m_clearColor = value; }
        }

        /// <summary>
        /// Shows the cursor animation at the mouse position (unless the player plays without mouse).
        /// </summary>
        public bool IsMouseVisible
        {
            get { return m_bMouseVisible; }
            set { m_bMouseVisible = value; }
        }

        public bool HasNoMouse
        {
            get { return m_bHasNoMouse; }
            set { m_bHasNoMouse = value; }
        }

        public bool Fullscreen
        {
            get { return m_bFullscreen; }
            set
            {
                m_bFullscreen = value;
                SetBackBuffer();
            }
        }

        #endregion

        private Renderer(Microsoft.Xna.Framework.Game i_game, bool i_bWindowed)
        {
            m_game = i_game;
            m_graphicsMgr = new GraphicsDeviceManager(i_game);
            m_bFullscreen = !i_bWindowed;
            SetBackBuffer();

            i_game.Components.Add(new Presenter(i_game, this));
        }

        /// <summary>
        /// Called from the game's constructor: creates the GraphicsDeviceManager.
        /// </summary>
        public static Renderer CreateSingleton(Microsoft.Xna.Framework.Game i_game, bool i_bWindowed)
        {
            ms_singleton = new Renderer(i_game, i_bWindowed);
            return ms_singleton;
        }

        /// <summary>
        /// Called once the graphics device exists.
        /// </summary>
        public void Init()
        {
            GraphicsDevice device = m_graphicsMgr.GraphicsDevice;

            m_spriteBatch = new SpriteBatch(device);

            m_whiteTexture = new Texture2D(device, 1, 1);
            m_whiteTexture.SetData(new Color[] { Color.White });

            m_renderTarget = new RenderTarget2D(device, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y,
                false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        public void Tick(GameTime i_gameTime)
        {
            if (m_cursor != null)
            {
                m_cursor.Tick(i_gameTime);
            }
        }

        /// <summary>
        /// Applies the fullscreen or windowed mode: fullscreen covers the display, a window is the
        /// virtual screen times the scale.
        /// </summary>
        public void SetBackBuffer()
        {
            DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;

            if (m_bFullscreen)
            {
                m_graphicsMgr.HardwareModeSwitch = false;
                m_graphicsMgr.PreferredBackBufferWidth = display.Width;
                m_graphicsMgr.PreferredBackBufferHeight = display.Height;
            }
            else
            {
                int scale = (int)ForcedScale;
                if (scale < 1)
                {
                    // Largest scale whose window still leaves room for the window borders
                    scale = Math.Max(1, Math.Min((display.Width - 1) / (int)Constants.GAME_SCREENSIZE.X,
                                                 (display.Height - 1) / (int)Constants.GAME_SCREENSIZE.Y));
                }

                m_graphicsMgr.PreferredBackBufferWidth = (int)Constants.GAME_SCREENSIZE.X * scale;
                m_graphicsMgr.PreferredBackBufferHeight = (int)Constants.GAME_SCREENSIZE.Y * scale;
            }

            m_graphicsMgr.IsFullScreen = m_bFullscreen;

            if (m_graphicsMgr.GraphicsDevice != null)
            {
                m_graphicsMgr.ApplyChanges();
            }
        }

        public void SetCursorPath(string i_sPath)
        {
            m_cursor = new AnimatedObject2d();
            m_cursor.AnimationSetPath = i_sPath;
        }

        public void LoadFonts(string[] i_fonts)
        {
            m_fontManager.LoadFonts(i_fonts);
        }

        #region Screen

        // Where the virtual screen lands on the back buffer
        private Rectangle GetScreenRectangle()
        {
            PresentationParameters parameters = m_graphicsMgr.GraphicsDevice.PresentationParameters;
            int width = (int)Constants.GAME_SCREENSIZE.X;
            int height = (int)Constants.GAME_SCREENSIZE.Y;

            int scale = Math.Max(1, Math.Min(parameters.BackBufferWidth / width, parameters.BackBufferHeight / height));
            if (ForcedScale >= 1)
            {
                scale = Math.Min(scale, (int)ForcedScale);
            }

            return new Rectangle((parameters.BackBufferWidth - width * scale) / 2,
                                 (parameters.BackBufferHeight - height * scale) / 2,
                                 width * scale, height * scale);
        }

        /// <summary>
        /// Converts a position in the window (back buffer pixels) to the virtual screen.
        /// </summary>
        public Vector2 ScreenToVirtual(Vector2 i_vWindowPos)
        {
            if (m_graphicsMgr.GraphicsDevice == null)
                return i_vWindowPos;

            Rectangle screen = GetScreenRectangle();
            float scale = screen.Width / Constants.GAME_SCREENSIZE.X;

            return new Vector2((i_vWindowPos.X - screen.X) / scale, (i_vWindowPos.Y - screen.Y) / scale);
        }

        // End of the frame: cursor on top, then the render target on the back buffer
        private void Present()
        {
            if (!m_bFrameStarted)
                return;

            m_bFrameStarted = false;
            CloseBatch();
            m_batchStack.Clear();

            if (m_cursor != null && m_bMouseVisible && !m_bHasNoMouse && InputManager.Singleton != null)
            {
                m_vOffset = Vector2.Zero;
                OpenBatch(new BatchSettings(Vector2.Zero, SpriteSortMode.Deferred));
                m_cursor.SetPosition(InputManager.Singleton.GetMousePosition());
                m_cursor.Render();
                CloseBatch();
            }

            GraphicsDevice device = m_graphicsMgr.GraphicsDevice;
            device.SetRenderTarget(null);
            device.Clear(Color.Black);

            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone);
            m_spriteBatch.Draw(m_renderTarget, GetScreenRectangle(), Color.White);
            m_spriteBatch.End();
        }

        #endregion

        #region Batches

        /// <summary>
        /// Begins drawing. A new frame (i_bNewFrame) targets the virtual screen and clears it with ClearColor.
        /// Every Begin closes the batch in progress; its End reopens the batch it interrupted.
        /// </summary>
        public void Begin(bool i_bNewFrame, Vector2 i_vTranslation)
        {
            Begin(i_bNewFrame, i_vTranslation, SpriteSortMode.Deferred);
        }

        public void Begin(bool i_bNewFrame, Vector2 i_vTranslation, SpriteSortMode i_sortMode)
        {
            CloseBatch();

            if (i_bNewFrame)
            {
                GraphicsDevice device = m_graphicsMgr.GraphicsDevice;
                device.SetRenderTarget(m_renderTarget);
                device.Clear(m_clearColor);

                m_batchStack.Clear();
                m_vOffset = Vector2.Zero;
                m_bFrameStarted = true;
            }

            BatchSettings settings = new BatchSettings(i_vTranslation, i_sortMode);
            m_batchStack.Add(settings);
            OpenBatch(settings);
        }

        public void End()
        {
            CloseBatch();

            if (m_batchStack.Count > 0)
            {
                m_batchStack.RemoveAt(m_batchStack.Count - 1);

                if (m_batchStack.Count > 0)
                {
                    OpenBatch(m_batchStack[m_batchStack.Count - 1]);
                }
            }
        }

        private void OpenBatch(BatchSettings i_settings)
        {
            m_spriteBatch.Begin(i_settings.m_sortMode, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone, null,
                Matrix.CreateTranslation(i_settings.m_vTranslation.X, i_settings.m_vTranslation.Y, 0));
            m_bBatchOpened = true;
        }

        private void CloseBatch()
        {
            if (m_bBatchOpened)
            {
                m_spriteBatch.End();
                m_bBatchOpened = false;
            }
        }

        // Drawing between an End and the next Begin goes into a batch like the last one begun
        private void EnsureBatch()
        {
            if (!m_bBatchOpened)
            {
                if (m_batchStack.Count > 0)
                    OpenBatch(m_batchStack[m_batchStack.Count - 1]);
                else
                    OpenBatch(new BatchSettings(Vector2.Zero, SpriteSortMode.Deferred));
            }
        }

        #endregion

        #region Textures

        // Source rectangle: a zero source size means the texture from i_vSrc to its end
        private static Rectangle GetSourceRectangle(Texture2D i_texture, Vector2 i_vSrc, Vector2 i_vSrcSize)
        {
            if (i_vSrcSize == Vector2.Zero)
            {
                return new Rectangle((int)i_vSrc.X, (int)i_vSrc.Y, i_texture.Width - (int)i_vSrc.X, i_texture.Height - (int)i_vSrc.Y);
            }

            return new Rectangle((int)i_vSrc.X, (int)i_vSrc.Y, (int)i_vSrcSize.X, (int)i_vSrcSize.Y);
        }

        // Scale from the source to the size drawn: a zero size means the source's own size
        private static Vector2 GetScale(Rectangle i_source, Vector2 i_vSize)
        {
            if (i_vSize == Vector2.Zero || i_source.Width == 0 || i_source.Height == 0)
                return Vector2.One;

            return new Vector2(i_vSize.X / i_source.Width, i_vSize.Y / i_source.Height);
        }

        public void DrawTexture(Texture2D i_texture, Vector2 i_vSrc, Vector2 i_vSrcSize, Vector2 i_vPos, Vector2 i_vSize, Color i_color)
        {
            DrawTexture(i_texture, i_vSrc, i_vSrcSize, i_vPos, i_vSize, 0.0f, Vector2.Zero, SpriteEffects.None, i_color, 0.0f);
        }

        public void DrawTexture(Texture2D i_texture, Vector2 i_vSrc, Vector2 i_vSrcSize, Vector2 i_vPos, Vector2 i_vSize,
            float i_fRotation, Vector2 i_vOrigin, SpriteEffects i_effects, Color i_color, float i_fDepth)
        {
            EnsureBatch();

            Rectangle source = GetSourceRectangle(i_texture, i_vSrc, i_vSrcSize);
            m_spriteBatch.Draw(i_texture, i_vPos + m_vOffset, source, i_color, i_fRotation, i_vOrigin,
                GetScale(source, i_vSize), i_effects, i_fDepth);
        }

        #endregion

        #region Shapes

        /// <summary>
        /// Filled rectangle.
        /// </summary>
        public void DrawBox(Rectangle i_rect, Color i_color)
        {
            EnsureBatch();

            m_spriteBatch.Draw(m_whiteTexture, new Vector2(i_rect.X, i_rect.Y) + m_vOffset, null, i_color, 0.0f, Vector2.Zero,
                new Vector2(i_rect.Width, i_rect.Height), SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Outline of a rectangle, 1 pixel wide, inside the rectangle.
        /// </summary>
        public void DrawRectangle(Rectangle i_rect, Color i_color)
        {
            DrawBox(new Rectangle(i_rect.X, i_rect.Y, i_rect.Width, 1), i_color);
            DrawBox(new Rectangle(i_rect.X, i_rect.Bottom - 1, i_rect.Width, 1), i_color);
            DrawBox(new Rectangle(i_rect.X, i_rect.Y + 1, 1, i_rect.Height - 2), i_color);
            DrawBox(new Rectangle(i_rect.Right - 1, i_rect.Y + 1, 1, i_rect.Height - 2), i_color);
        }

        public void DrawLine(Vector2 i_vFrom, Vector2 i_vTo, Color i_color)
        {
            EnsureBatch();

            Vector2 delta = i_vTo - i_vFrom;
            float fAngle = (float)Math.Atan2(delta.Y, delta.X);

            m_spriteBatch.Draw(m_whiteTexture, i_vFrom + m_vOffset, null, i_color, fAngle, Vector2.Zero,
                new Vector2(delta.Length(), 1.0f), SpriteEffects.None, 0.0f);
        }

        public void DrawCircle(Vector2 i_vCenter, float i_fRadius, Color i_color)
        {
            Vector2 previous = i_vCenter + new Vector2(i_fRadius, 0.0f);

            for (int i = 1; i <= RENDERER_CIRCLE_SEGMENTS; ++i)
            {
                float fAngle = MathHelper.TwoPi * i / RENDERER_CIRCLE_SEGMENTS;
                Vector2 next = i_vCenter + new Vector2((float)Math.Cos(fAngle), (float)Math.Sin(fAngle)) * i_fRadius;

                DrawLine(previous, next, i_color);
                previous = next;
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Draws with a MonoGame SpriteFont (used by the fonts of the font list), at whole virtual pixels:
        /// point sampling would drop glyph columns at a fractional position.
        /// </summary>
        public void DrawString(SpriteFont i_font, string i_sText, Vector2 i_vPos, Color i_color, float i_fScale, float i_fDepth)
        {
            EnsureBatch();

            m_spriteBatch.DrawString(i_font, i_sText, Vector2.Floor(i_vPos + m_vOffset), i_color, 0.0f, Vector2.Zero, i_fScale, SpriteEffects.None, i_fDepth);
        }

        /// <summary>
        /// Text in the default font (the first of the font list).
        /// </summary>
        public void DrawText(Vector2 i_vPos, string i_sText)
        {
            DrawText(0, i_vPos, i_sText, Color.White);
        }

        public void DrawText(Vector2 i_vPos, string i_sText, Color i_color)
        {
            DrawText(0, i_vPos, i_sText, i_color);
        }

        public void DrawText(int i_iFont, Vector2 i_vPos, string i_sText)
        {
            DrawText(i_iFont, i_vPos, i_sText, Color.White);
        }

        public void DrawText(int i_iFont, Vector2 i_vPos, string i_sText, Color i_color)
        {
            FontInfo font = m_fontManager.GetFontInfo(i_iFont);

            if (font != null)
            {
                font.DrawText(i_vPos, i_sText, i_color, 1.0f, 0.0f);
            }
        }

        /// <summary>
        /// Text left of (Right), centred on (Center) or right of (Left) the position.
        /// </summary>
        public void DrawTextAligned(int i_iFont, Vector2 i_vPos, string i_sText, Color i_color, Alignement i_alignement)
        {
            Vector2 pos = i_vPos;

            switch (i_alignement)
            {
                case Alignement.Center:
                    pos.X -= (int)(MeasureString(i_iFont, i_sText).X / 2);
                    break;
                case Alignement.Right:
                    pos.X -= (int)MeasureString(i_iFont, i_sText).X;
                    break;
            }

            DrawText(i_iFont, pos, i_sText, i_color);
        }

        public Vector2 MeasureString(int i_iFont, string i_sText)
        {
            FontInfo font = m_fontManager.GetFontInfo(i_iFont);

            if (font != null)
            {
                return font.MeasureString(i_sText);
            }

            return Vector2.Zero;
        }

        #endregion
    }
}
