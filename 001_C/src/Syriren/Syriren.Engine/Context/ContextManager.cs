using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Helper;
using Syriren.System.Helper;

namespace Syriren.Engine.Context
{
    /// <summary>
    /// Runs the screens (contexts) and owns what is drawn over them: the drapes (two doors that slide in
    /// from the sides), the fade and the popup. Also the single door to the content.
    ///
    /// A context is named by a type name (full or assembly-qualified) or by the asset path of a scene.
    /// Switching is deferred to the next Tick: with a fade, the screen fades out to the colour, the switch
    /// is made, then it fades back in; without one, it waits for the drapes to stop moving. A plain
    /// switch closes every open context; a push keeps the current one (LoseFocus) under the new one, and
    /// PopContext closes the top one and gives the focus back to the one below (RegainFocus).
    /// </summary>
    public class ContextManager
    {
        /// <summary>
        /// Fades cycle FadedIn, FadingOut, FadedOut, FadingIn and back to FadedIn. A duration of
        /// zero or less jumps straight to the end state.
        /// </summary>
        public enum FadeState
        {
            FS_FadedIn = 0,
            FS_FadingOut,
            FS_FadedOut,
            FS_FadingIn,
        }

        private enum RequestType
        {
            Switch,
            Push,
            Pop,
            Exit,
        }

        /// <summary>
        /// At most one request waits at a time. Queue replaces it, and ProcessRequest carries it
        /// out.
        /// </summary>
        private class Request
        {
            public RequestType m_type;
            public string m_sContext;
            public bool m_bFade;
            public double m_fFadeDuration;
        }

        /// <summary>
        /// Reads an asset without keeping it: every call returns a new object.
        /// </summary>
        private class FreshContentManager : ContentManager
        {
            public FreshContentManager(IServiceProvider i_services, string i_sRootDirectory)
                : base(i_services, i_sRootDirectory)
            {
            }

            /// <summary>
            /// Reading through ReadAsset skips the cache that Load keeps, so every call returns a
            /// new object. With null, the manager keeps no record of disposables in the asset.
            /// </summary>
            public T ReadFresh<T>(string i_sAsset)
            {
                return ReadAsset<T>(i_sAsset, null);
            }
        }

        private const float CONTEXTMANAGER_DRAPE_SPEED = 400f;     // pixels per second
        /// <summary>
        /// A long frame counts as 0.05 s. For example, a 2 s loading frame cannot finish a 0.5 s
        /// fade in one step; the fade still takes at least 10 frames.
        /// </summary>
        private const float CONTEXTMANAGER_MAX_FRAME_TIME = 0.05f;   // longer frames (loading) do not skip a fade

        private static ContextManager ms_singleton;

        private Microsoft.Xna.Framework.Game m_game;
        private ContentManager m_globalContentManager;
        private FreshContentManager m_freshContentManager;
        private Dictionary<string, string> m_resolvedAssets = new Dictionary<string, string>();
        private Dictionary<string, string> m_contentIndex;
        private List<ContentManager> m_pakManager = new List<ContentManager>();

        private List<Context> m_contexts = new List<Context>();
        private Request m_pendingRequest;
        private bool m_bShouldExit = false;

        private FadeState m_fadeState = FadeState.FS_FadedIn;
        private float m_fFadeAlpha = 0f;
        private float m_fFadeSpeed = 1f;
        private Color m_fadeColor = Color.Black;

        private Texture2D m_drapeLeft;
        private Texture2D m_drapeRight;
        private int m_iDrapeCloseSound = -1;
        private int m_iDrapeOpenSound = -1;
        private float m_fDrapePos = 0f;
        private float m_fDrapeTarget = 0f;

        private Syriren.Engine.System.Popup.Popup m_popup = new Syriren.Engine.System.Popup.Popup();

        public ContextManager(Microsoft.Xna.Framework.Game i_game)
        {
            m_game = i_game;
            // The last manager constructed is the one Singleton returns.
            ms_singleton = this;
        }

        public static ContextManager Singleton()
        {
            return ms_singleton;
        }

        #region Properties
        /// <summary>
        /// True only inside the level editor.
        /// </summary>
        public bool EditorMode
        {
            get { return false; }
        }

        /// <summary>
        /// No switch waiting, not faded and the drapes at rest.
        /// </summary>
        public bool Ready
        {
            // The exact float comparison holds because UpdateDrapes clamps the position onto the
            // target.
            get { return m_pendingRequest == null && m_fadeState == FadeState.FS_FadedIn && m_fDrapePos == m_fDrapeTarget; }
        }

        /// <summary>
        /// Set once the fade of Exit is over: the game quits.
        /// </summary>
        public bool ShouldExit
        {
            get { return m_bShouldExit; }
        }

        public FadeState Fadestate
        {
            get { return m_fadeState; }
        }

        /// <summary>
        /// Width each drape covers from its side of the screen. Setting it makes the drapes slide there.
        /// </summary>
        public float DrapePos
        {
            get { return m_fDrapePos; }
            // Only the target changes. Reading DrapePos right after setting it still returns the
            // old position until the drapes arrive.
            set { m_fDrapeTarget = MathHelper.Clamp(value, 0f, GetDrapesClosedPos()); }
        }

        public ContentManager GlobalContentManager
        {
            get { return m_globalContentManager; }
            set
            {
                m_globalContentManager = value;
                // The caches below belong to the previous content manager, so they are dropped
                // with it.
                m_freshContentManager = null;
                m_resolvedAssets.Clear();
                m_contentIndex = null;
            }
        }

        public ContentManager ContentManager
        {
            get { return m_globalContentManager; }
        }

        public IServiceProvider Services
        {
            get { return m_game.Services; }
        }

        public List<ContentManager> PakManager
        {
            get { return m_pakManager; }
        }

        public Syriren.Engine.System.Popup.Popup Popup
        {
            get { return m_popup; }
        }
        #endregion

        #region Content
        /// <summary>
        /// Loads an asset by its path ('\' or '/' separated, without extension). Scenes and playfields are
        /// read anew on every call (they change while played); everything else is loaded once and shared.
        /// A path whose case differs from the file's is found too.
        /// </summary>
        public T LoadContent<T>(string i_sAsset)
        {
            string sAsset = ResolveAssetName(i_sAsset);

            // Scenes and playfields change while played, so each one is read fresh instead of
            // shared.
            if (typeof(T) == typeof(Scene2d) || typeof(T) == typeof(Syriren.Engine.Graphics.Playfield.Playfield))
            {
                if (m_freshContentManager == null)
                {
                    m_freshContentManager = new FreshContentManager(m_globalContentManager.ServiceProvider, m_globalContentManager.RootDirectory);
                }
                return m_freshContentManager.ReadFresh<T>(sAsset);
            }

            return m_globalContentManager.Load<T>(sAsset);
        }

        private string ResolveAssetName(string i_sAsset)
        {
            // Null becomes "", separators become '/', and a leading '/' is removed. The normalised
            // name is the cache key.
            string sAsset = (i_sAsset ?? "").Replace('\\', '/').TrimStart('/');

            string sResolved;
            if (m_resolvedAssets.TryGetValue(sAsset, out sResolved))
            {
                return sResolved;
            }

            sResolved = sAsset;
            string sRoot = GetContentRootPath();
            // The exact-case file is tried first; the index is read only when it is missing. A
            // name found neither way is kept unchanged, and the loader reports the failure. Misses
            // are cached too.
            if (!File.Exists(Path.Combine(sRoot, sAsset.Replace('/', Path.DirectorySeparatorChar) + ".xnb")))
            {
                string sFound;
                if (GetContentIndex().TryGetValue(sAsset.ToLowerInvariant(), out sFound))
                {
                    sResolved = sFound;
                }
            }

            m_resolvedAssets[sAsset] = sResolved;
            return sResolved;
        }

        /// <summary>
        /// Every asset under the content folder, by its lower-case name.
        /// </summary>
        private Dictionary<string, string> GetContentIndex()
        {
            if (m_contentIndex != null)
            {
                return m_contentIndex;
            }

            m_contentIndex = new Dictionary<string, string>();
            string sRoot = GetContentRootPath();
            if (Directory.Exists(sRoot))
            {
                foreach (string sFile in Directory.GetFiles(sRoot, "*.xnb", SearchOption.AllDirectories))
                {
                    // For example, <root>/Sprites/Hero.xnb gives "Sprites/Hero" under the key
                    // "sprites/hero". If two files differ only in case, the one found later wins.
                    string sName = sFile.Substring(sRoot.Length).TrimStart(Path.DirectorySeparatorChar);
                    sName = sName.Substring(0, sName.Length - 4).Replace(Path.DirectorySeparatorChar, '/');
                    m_contentIndex[sName.ToLowerInvariant()] = sName;
                }
            }
            return m_contentIndex;
        }

        private string GetContentRootPath()
        {
            // The trailing separator is trimmed so that Substring(sRoot.Length) leaves the
            // separator for TrimStart.
            return PathManager.ToAbsolutePath(m_globalContentManager.RootDirectory).TrimEnd(Path.DirectorySeparatorChar);
        }
        #endregion

        #region Lifecycle
        public void Init()
        {
            m_contexts.Clear();
            m_pendingRequest = null;
            m_bShouldExit = false;
            m_fadeState = FadeState.FS_FadedIn;
            m_fFadeAlpha = 0f;
        }

        public void Tick(GameTime i_gameTime)
        {
            // Drapes and fade advance before the request is checked. A switch therefore happens on
            // the same frame the fade reaches FadedOut or the drapes stop.
            float fElapsed = Math.Min((float)i_gameTime.ElapsedGameTime.TotalSeconds, CONTEXTMANAGER_MAX_FRAME_TIME);

            UpdateDrapes(fElapsed);
            UpdateFade(fElapsed);
            ProcessRequest();

            // the popup is modal: the context waits for the answer
            if (m_popup.Visible)
            {
                // The popup receives the real, uncapped time.
                m_popup.Tick(i_gameTime);
            }
            else
            {
                Context context = GetActiveContext();
                if (context != null)
                {
                    context.Tick(i_gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the active context, the drapes, what the context draws over them, the fade and the popup.
        /// Only the top context is drawn: a pushed context is a full screen of its own.
        /// </summary>
        public void Render()
        {
            Renderer renderer = Renderer.Singleton;
            Rectangle screen = new Rectangle(0, 0, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y);
            Context context = GetActiveContext();

            if (context != null)
            {
                Color clearColor = context.ClearColor;
                // A fully transparent clear colour draws no box.
                if (clearColor.A > 0)
                {
                    renderer.DrawBox(screen, clearColor);
                }
                context.Render();
            }

            RenderDrapes(renderer);

            if (context != null)
            {
                context.RenderOverDrapes();
            }

            if (m_fFadeAlpha > 0f)
            {
                renderer.DrawBox(screen, m_fadeColor * m_fFadeAlpha);
            }

            m_popup.Render();
        }
        #endregion

        #region Contexts
        public void SwitchToContext(string i_sContext)
        {
            Queue(RequestType.Switch, i_sContext, false, 0.0, Color.Black);
        }

        public void SwitchToContext(string i_sContext, bool i_bPush)
        {
            Queue(i_bPush ? RequestType.Push : RequestType.Switch, i_sContext, false, 0.0, Color.Black);
        }

        public void SwitchToContext(string i_sContext, double i_fFadeDuration, Color i_color)
        {
            Queue(RequestType.Switch, i_sContext, true, i_fFadeDuration, i_color);
        }

        public void SwitchToContext(string i_sContext, double i_fFadeDuration, Color i_color, bool i_bPush)
        {
            Queue(i_bPush ? RequestType.Push : RequestType.Switch, i_sContext, true, i_fFadeDuration, i_color);
        }

        /// <summary>
        /// Closes the top context and returns to the one it was pushed over.
        /// </summary>
        public void PopContext(double i_fFadeDuration, Color i_color)
        {
            Queue(RequestType.Pop, "", true, i_fFadeDuration, i_color);
        }

        /// <summary>
        /// Fades out, then ShouldExit becomes true.
        /// </summary>
        public void Exit(double i_fFadeDuration, Color i_color)
        {
            Queue(RequestType.Exit, "", true, i_fFadeDuration, i_color);
        }

        private Context GetActiveContext()
        {
            return m_contexts.Count > 0 ? m_contexts[m_contexts.Count - 1] : null;
        }

        /// <summary>
        /// A new request replaces one still waiting (callers repeat theirs every frame); a fade already
        /// under way goes on from where it is.
        /// </summary>
        private void Queue(RequestType i_type, string i_sContext, bool i_bFade, double i_fFadeDuration, Color i_color)
        {
            Request request = new Request();
            request.m_type = i_type;
            request.m_sContext = i_sContext;
            request.m_bFade = i_bFade;
            request.m_fFadeDuration = i_fFadeDuration;
            // An earlier request still waiting is dropped.
            m_pendingRequest = request;

            if (i_bFade)
            {
                // The fade-out starts now, and the switch waits for FadedOut.
                RequestFadeOut(i_fFadeDuration, i_color);
            }
        }

        private void ProcessRequest()
        {
            Request request = m_pendingRequest;
            if (request == null)
            {
                return;
            }

            // A faded request waits for FadedOut. An unfaded one waits for the drapes to stop.
            if (request.m_bFade ? m_fadeState != FadeState.FS_FadedOut : m_fDrapePos != m_fDrapeTarget)
            {
                return;
            }

            // Cleared before handling, so a request made by the new context's Init or Load is
            // kept.
            m_pendingRequest = null;

            switch (request.m_type)
            {
                case RequestType.Exit:
                    // No fade-in follows Exit; the screen stays covered.
                    m_bShouldExit = true;
                    return;

                case RequestType.Switch:
                    // Old contexts are closed before the new one loads, so their scenes and links
                    // are gone first.
                    CloseAllContexts();
                    OpenContext(request.m_sContext);
                    break;

                case RequestType.Push:
                    {
                        Context context = GetActiveContext();
                        if (context != null)
                        {
                            context.LoseFocus();
                        }
                        OpenContext(request.m_sContext);
                    }
                    break;

                case RequestType.Pop:
                    PopActiveContext();
                    break;
            }

            // unless the new context already asked for another faded switch
            if (request.m_bFade && (m_pendingRequest == null || !m_pendingRequest.m_bFade))
            {
                // The fade-in uses the same duration as the fade-out.
                RequestFadeIn(request.m_fFadeDuration);
            }
        }

        private void OpenContext(string i_sContext)
        {
            Context context;
            // A name that resolves to a type is instantiated. Anything else is read as a scene
            // asset.
            Type type = Helpers.GetType(i_sContext);

            if (type != null)
            {
                context = (Context)Activator.CreateInstance(type);
            }
            else
            {
                context = LoadContent<Scene2d>(i_sContext);
            }

            // Added before Init and Load, so the new context is already the active one during
            // them.
            m_contexts.Add(context);
            context.Init();
            context.Load();
        }

        private void CloseAllContexts()
        {
            // Closed in reverse order of opening, top first.
            for (int i = m_contexts.Count - 1; i >= 0; --i)
            {
                m_contexts[i].Uninit();
            }
            m_contexts.Clear();

            Scene2d.FlushOpenScenes();
            SyrirenObject.UnlinkAll();
        }

        private void PopActiveContext()
        {
            // the bottom context stays: there is nothing to return to
            if (m_contexts.Count < 2)
            {
                return;
            }

            Context context = m_contexts[m_contexts.Count - 1];
            context.Uninit();
            m_contexts.RemoveAt(m_contexts.Count - 1);

            Scene2d scene = context as Scene2d;
            if (scene != null)
            {
                SyrirenObject.UnlinkScene(scene);
            }

            // There were at least two contexts, so one is always left here.
            GetActiveContext().RegainFocus();
        }
        #endregion

        #region Fade
        /// <summary>
        /// Fades the screen out to i_color over i_fFadeDuration seconds (Fadestate: FadingOut, then FadedOut).
        /// </summary>
        public void RequestFadeOut(double i_fFadeDuration, Color i_color)
        {
            m_fadeColor = i_color;
            // The colour changes even when already faded out, so the covered screen shows the new
            // colour.
            if (m_fadeState == FadeState.FS_FadedOut)
            {
                return;
            }

            if (i_fFadeDuration <= 0.0)
            {
                m_fFadeAlpha = 1f;
                m_fadeState = FadeState.FS_FadedOut;
                return;
            }

            // For example, 0.5 s gives an alpha change of 2 per second.
            m_fFadeSpeed = (float)(1.0 / i_fFadeDuration);
            m_fadeState = FadeState.FS_FadingOut;
        }

        /// <summary>
        /// Fades the screen back in over i_fFadeDuration seconds (Fadestate: FadingIn, then FadedIn).
        /// </summary>
        public void RequestFadeIn(double i_fFadeDuration)
        {
            if (m_fadeState == FadeState.FS_FadedIn)
            {
                return;
            }

            if (i_fFadeDuration <= 0.0)
            {
                m_fFadeAlpha = 0f;
                m_fadeState = FadeState.FS_FadedIn;
                return;
            }

            m_fFadeSpeed = (float)(1.0 / i_fFadeDuration);
            m_fadeState = FadeState.FS_FadingIn;
        }

        private void UpdateFade(float i_fElapsed)
        {
            switch (m_fadeState)
            {
                case FadeState.FS_FadingOut:
                    m_fFadeAlpha += m_fFadeSpeed * i_fElapsed;
                    if (m_fFadeAlpha >= 1f)
                    {
                        m_fFadeAlpha = 1f;
                        m_fadeState = FadeState.FS_FadedOut;
                    }
                    break;

                case FadeState.FS_FadingIn:
                    m_fFadeAlpha -= m_fFadeSpeed * i_fElapsed;
                    if (m_fFadeAlpha <= 0f)
                    {
                        m_fFadeAlpha = 0f;
                        m_fadeState = FadeState.FS_FadedIn;
                    }
                    break;
            }
        }
        #endregion

        #region Drapes
        /// <summary>
        /// The two door textures, and the sounds (indices into the sound list) played when the doors shut
        /// and when they start to open again.
        /// </summary>
        public void LoadDrapes(string i_sLeft, string i_sRight, int i_iCloseSound, int i_iOpenSound)
        {
            m_drapeLeft = LoadContent<Texture2D>(i_sLeft);
            m_drapeRight = LoadContent<Texture2D>(i_sRight);
            m_iDrapeCloseSound = i_iCloseSound;
            m_iDrapeOpenSound = i_iOpenSound;
        }

        /// <summary>
        /// Puts the drapes at i_pos at once.
        /// </summary>
        public void QuickSetDrapePos(int i_pos)
        {
            // Clamped to 0..half the screen width, where the two doors meet.
            m_fDrapePos = MathHelper.Clamp(i_pos, 0f, GetDrapesClosedPos());
            m_fDrapeTarget = m_fDrapePos;
        }

        /// <summary>
        /// Slides the drapes shut (they meet in the middle of the screen).
        /// </summary>
        public void CloseDrapes()
        {
            m_fDrapeTarget = GetDrapesClosedPos();
        }

        private float GetDrapesClosedPos()
        {
            return Constants.GAME_SCREENSIZE.X * 0.5f;
        }

        private void UpdateDrapes(float i_fElapsed)
        {
            if (m_fDrapePos == m_fDrapeTarget)
            {
                return;
            }

            float fClosed = GetDrapesClosedPos();
            float fStep = CONTEXTMANAGER_DRAPE_SPEED * i_fElapsed;

            // The close sound plays once, on the frame the drapes reach the closed position; after
            // that, position equals target and nothing runs. The open sound plays once, on the
            // first frame away from closed.
            if (m_fDrapePos < m_fDrapeTarget)
            {
                m_fDrapePos = Math.Min(m_fDrapePos + fStep, m_fDrapeTarget);
                if (m_fDrapePos >= fClosed)
                {
                    PlayDrapeSound(m_iDrapeCloseSound);
                }
            }
            else
            {
                if (m_fDrapePos >= fClosed)
                {
                    PlayDrapeSound(m_iDrapeOpenSound);
                }
                m_fDrapePos = Math.Max(m_fDrapePos - fStep, m_fDrapeTarget);
            }
        }

        private void PlayDrapeSound(int i_iSound)
        {
            if (i_iSound >= 0 && AudioManager.Singleton != null)
            {
                AudioManager.Singleton.PlaySound(i_iSound);
            }
        }

        /// <summary>
        /// The left door's inner edge is at DrapePos, the right door's at the screen width minus DrapePos;
        /// whatever a door texture does not cover between its edge of the screen and the door is black.
        /// </summary>
        private void RenderDrapes(Renderer i_renderer)
        {
            int pos = (int)Math.Round(m_fDrapePos);
            if (pos <= 0)
            {
                return;
            }

            int screenWidth = (int)Constants.GAME_SCREENSIZE.X;
            int screenHeight = (int)Constants.GAME_SCREENSIZE.Y;

            int leftX = pos;
            if (m_drapeLeft != null)
            {
                // The texture's right edge sits at pos. For example, with pos 300 and a 400-wide
                // texture, it is drawn at x = -100.
                leftX = pos - m_drapeLeft.Width;
                i_renderer.DrawTexture(m_drapeLeft, Vector2.Zero, Vector2.Zero, new Vector2(leftX, 0), Vector2.Zero, Color.White);
            }
            if (leftX > 0)
            {
                i_renderer.DrawBox(new Rectangle(0, 0, leftX, screenHeight), Color.Black);
            }

            int rightX = screenWidth - pos;
            // Without a right texture, rightEnd stays at the door edge and the black box covers
            // the whole right door.
            int rightEnd = screenWidth - pos;
            if (m_drapeRight != null)
            {
                i_renderer.DrawTexture(m_drapeRight, Vector2.Zero, Vector2.Zero, new Vector2(rightX, 0), Vector2.Zero, Color.White);
                rightEnd = rightX + m_drapeRight.Width;
            }
            if (rightEnd < screenWidth)
            {
                i_renderer.DrawBox(new Rectangle(rightEnd, 0, screenWidth - rightEnd, screenHeight), Color.Black);
            }
        }
        #endregion
    }
}
