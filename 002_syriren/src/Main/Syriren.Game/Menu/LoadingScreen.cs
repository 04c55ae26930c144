/*
 * Shows a loading screen while a background thread loads a fixed list of content files, then
 * switches to the main menu. StartLoad resets the static state and starts LoadFiles on a new
 * thread. That thread advances ms_iLoadingFile after each file, and Tick reads the count to slide
 * the animation from its start position to its end position. When the thread has stopped, or no
 * thread exists, Tick switches to MainMenu. Because the state is static, a visit after loading has
 * finished starts no new thread and goes straight on to the menu.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Scene;
using Syriren.Engine.System;
using Syriren.Engine.System.Achievements;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Data;

namespace Syriren.Game.Menu
{
    public class LoadingScreen : MenuBase
    {
        private AnimatedObject2d m_loadingAnim = new AnimatedObject2d();

        private const string LOADINGSCREEN_ANIM = "Global\\Loading\\Loading";

        private static readonly Vector2 LOADINGSCREEN_LOADING_TEXT_POS = new Vector2(300.0f, 190.0f);
        private static readonly Vector2 LOADINGSCREEN_ANIM_START_POS = new Vector2(60.0f, 190.0f);
        private static readonly Vector2 LOADINGSCREEN_ANIM_END_POS = new Vector2(290.0f, 190.0f);

        /// <summary>
        /// Number of files loaded so far; the loader thread writes it and Tick reads it to show
        /// progress.
        /// </summary>
        private static int ms_iLoadingFile = 0;

        private static Thread ms_loadingThread = null;
        private static bool ms_bLoaded = false;

        public LoadingScreen() : base(Buttons.None, "")
        {
        }

        public static bool Loaded { get { return ms_bLoaded; } }

        public override void Init()
        {
            base.Init();

            m_loadingAnim.AnimationSetPath = LOADINGSCREEN_ANIM;
            m_loadingAnim.AlignScreen = true;

            // With no files to load there is no progress to show, so the animation starts at its
            // end position.
            if (LoadingHeader.Files.Length > 0)
            {
                m_loadingAnim.SetPosition(LOADINGSCREEN_ANIM_START_POS);
            }
            else
            {
                m_loadingAnim.SetPosition(LOADINGSCREEN_ANIM_END_POS);
            }

            // A new load starts only when nothing has been loaded and no thread exists, so only
            // one load runs at a time.
            if (!ms_bLoaded && ms_loadingThread == null)
                StartLoad();
        }

        public override void Uninit()
        {
            base.Uninit();

            // Each Uninit call must change Scene2d.Active, or this loop does not end.
            while (Scene2d.Active != null)
                Scene2d.Active.Uninit();
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);
            m_loadingAnim.Tick(i_gameTime);

            if (LoadingHeader.Files.Length > 0)
            {
                // Step per file along the line. For example, 10 files give (290 − 60) / 10 = 23
                // pixels in X, so after 4 files X is 60 + 92 = 152.
                Vector2 shift = (LOADINGSCREEN_ANIM_END_POS - LOADINGSCREEN_ANIM_START_POS) / LoadingHeader.Files.Length;
                shift *= ms_iLoadingFile;

                m_loadingAnim.SetPosition(LOADINGSCREEN_ANIM_START_POS + shift);
            }

            // Clearing the reference lets Init start a new load later if ms_bLoaded is still
            // false.
            if (ms_loadingThread == null || ms_loadingThread.ThreadState == ThreadState.Stopped)
            {
                ms_loadingThread = null;
                ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1, Color.Black);
            }
        }

        public override void Render()
        {
            base.Render();

            // The full-screen black box is drawn first so that the animation and text appear on
            // top of it.
            Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y), Color.Black);

            m_loadingAnim.Render();
            Renderer.Singleton.DrawText((int)FontData.FontType.FontType_Default, LOADINGSCREEN_LOADING_TEXT_POS, LocManager.Singleton.GetString(194), Color.White);
        }

        public static void StartLoad()
        {
            ms_bLoaded = false;
            ms_iLoadingFile = 0;
            ms_loadingThread = new Thread(new ThreadStart(LoadFiles));
            ms_loadingThread.Start();
        }

        /// <summary>
        /// Runs on the loader thread. ms_bLoaded is set only after every file, the optional pak and
        /// achievement setup and the cursor path are done, so Loaded turning true means all of that
        /// work has finished.
        /// </summary>
        private static void LoadFiles()
        {
            ms_iLoadingFile = 0;
            while (ms_iLoadingFile < LoadingHeader.Files.Length)
            {
                ContextManager.Singleton().LoadContent<object>(LoadingHeader.Files[ms_iLoadingFile]);
                ms_iLoadingFile++;
            }

            if (Constants.USEBIGFILE)
            {
                ContextManager.Singleton().PakManager.Add(new EasyPak.PakContentManager(ContextManager.Singleton().Services, "Content/content.pak"));
            }


            if (Constants.USEBIGFILE)
                AchievementManager.Singleton.Init(278);

            Renderer.Singleton.SetCursorPath("2d\\Animations\\HUD\\Cursor\\Cursor");
            ms_bLoaded = true;
        }
    }
}
