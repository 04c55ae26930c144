/*
 * Shows an ending as a sequence of full-screen page images with localised text. A state machine
 * alternates between showing a page and fading to the next one. The static Ending value, which
 * must be set before this context initialises, selects the pages, the music and whether an
 * achievement unlocks. Pages advance when their dialog finishes, when a timer runs out, or on
 * Accept. After the last page it switches to the main menu for Crown, or to the congratulations or
 * credits screen for Normal.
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
    using Syriren.Engine.DialogSystem;
    using Syriren.Engine.Audio;
    using Syriren.Engine.System;
    using Syriren.Engine.System.Achievements;
    using Syriren.Game.Data;
    using Syriren.Engine.System.Localisation;

    public class Endings : MenuBase
    {
        #region Constants / Enums / Structs
        /// <summary>
        /// Both fields are ids passed to LocManager.GetString: the texture id yields the image
        /// asset name and the text id yields the dialog text. A text id of -1 means the page has no
        /// text. The constructor takes the texture first, the reverse of the field order.
        /// </summary>
        private struct EndingPageInfo
        {
            public int PageText;
            public int PageTexturePath;
            public EndingPageInfo(int i_iPageTexture, int i_iPageText)
            {
                PageText = i_iPageText;
                PageTexturePath = i_iPageTexture;
            }
        }
        /// <summary>
        /// Values index ENDING_MUSIC and ENDING_PAGE, so both arrays must keep this order.
        /// </summary>
        public enum EndingType
        {
            Normal,
            Crown,
            Count
        }

        // Music path
        private static readonly string[] ENDING_MUSIC = new string[]{ "Audio\\Music\\BGM_EndImages",         // Normal
                                                                      "Audio\\Music\\BGM_EvilEnding"};      // Crown

        // Renderer relative constants
        private static readonly Vector2 ENDINGS_DIALOG_POS = new Vector2(42.0f, 168.0f);
        private static readonly Vector2 ENDINGS_DIALOG_SIZE = new Vector2(300.0f, 30.0f);
        private static readonly Vector2 ENDINGS_DIALOG_LINE_OFFSET = new Vector2(0.0f, 12.0f);

        /// <summary>
        /// Seconds a textless page stays on screen before it advances on its own; it is used only
        /// when PageText is -1.
        /// </summary>
        private const float ENDINGS_PAGE_DURATION = 10.0f;
        /// <summary>
        /// Seconds the dialog waits before it moves to its next text block by itself.
        /// </summary>
        private const float ENDING_DIALOG_DELAY_BETWEEN_BLOCKS = 2.0f;

        /// <summary>
        /// One row per EndingType, each with two pages. The Crown row's second page has text -1, so
        /// that page advances on the 10-second timer.
        /// </summary>
        private static readonly EndingPageInfo[][] ENDING_PAGE = new EndingPageInfo[][]{new EndingPageInfo[]{ new EndingPageInfo(265,               186),     // Normal ending
                                                                                                              new EndingPageInfo(266,               187)},
                                                                                        new EndingPageInfo[]{ new EndingPageInfo(267,               188),     // Crown ending        
                                                                                                              new EndingPageInfo(268,               -1)}};
        #endregion
        #region Members
        /// <summary>
        /// Index into the current ending's page row; only StateChangePage increments it, and only
        /// while the screen is faded out.
        /// </summary>
        int m_iCurrentScreen;
        Texture2D m_page;
        private Vector2 m_vPagePos = Vector2.Zero;

        Dialog m_dialog = new Dialog();

        float m_fLocalTimer;

        /// <summary>
        /// True only between StateShowPage's Enter and Exit, so Accept does nothing during a page
        /// fade.
        /// </summary>
        private bool m_bAllowPageSwap;

        /// <summary>
        /// Static so the value chosen before this context is created is still there when Init runs;
        /// the getter is private and the setter public.
        /// </summary>
        private static EndingType ms_ending = EndingType.Normal;
        #endregion
        #region Accessors
        public static EndingType Ending { private get { return ms_ending; } set { ms_ending = value; } }
        #endregion
        #region Public
        /// <summary>
        /// No active buttons and no background path, so MenuBase draws neither prompts nor a
        /// background for this screen.
        /// </summary>
        public Endings()
            : base(Buttons.None, "")
        {
        }

        public override void Init()
        {
            base.Init();

            m_iCurrentScreen = 0;
            // Loads page 0 and centres it before the first Render.
            LoadPage();

            m_bAllowPageSwap = false;
            // Starts the dialog with no text; each page's text is played in StateShowPage's Enter
            // step.
            m_dialog.Init("", ENDINGS_DIALOG_POS, ENDINGS_DIALOG_SIZE, Vector2.Zero, ENDINGS_DIALOG_LINE_OFFSET, "", Vector2.Zero);
            m_dialog.TextColor = Color.White;
            m_dialog.CenterText = true;
            m_dialog.Silent = true;
            m_dialog.AutoAdvanceTimer = ENDING_DIALOG_DELAY_BETWEEN_BLOCKS;

            AudioManager.Singleton.PlayMusic(ENDING_MUSIC[(int)Ending], true);

            ContextManager.Singleton().QuickSetDrapePos(0);

            // Unlock Crown unlock achievement if Crown ending
            if (Ending == EndingType.Crown)
            {
                // Runs only for the Crown ending, once per Init.
                AchievementManager.Singleton.UnlockAchievement((int)AchievementsData.AchievementID.MyPreciousss);
            }

            // base.Init has already initialised m_fsm, so setting the first state must come after
            // that call.
            m_fsm.SetState(StateShowPage);
        }

        public override void Uninit()
        {
            base.Uninit();

            AudioManager.Singleton.PlayMusic("", true);
        }

        public override void Render()
        {
            base.Render();

            Renderer l_renderer = Renderer.Singleton;

            // Drawn at the centred position; the dialog is drawn afterwards so its text appears
            // over the image.
            l_renderer.DrawTexture(m_page, Vector2.Zero, Vector2.Zero, m_vPagePos, Vector2.Zero, Color.White);
            m_dialog.Render();
        }
        #endregion
        #region Internal

        /// <summary>
        /// Accept from mouse or button skips straight to the next page, but only while a page is
        /// being shown.
        /// </summary>
        protected override void Accept(bool i_bMouseClick)
        {
            base.Accept(i_bMouseClick);

            if (m_bAllowPageSwap)
                GotoNextPage();
        }

        void LoadPage()
        {
            // The asset name comes from the localised string table, so the image used can vary
            // with the language.
            m_page = ContextManager.Singleton().LoadContent<Texture2D>(LocManager.Singleton.GetString(ENDING_PAGE[(int)Ending][m_iCurrentScreen].PageTexturePath));

            Vector2 l_pageSize = new Vector2(m_page.Width, m_page.Height);
            // Centres the page; for example, a page 40 pixels narrower than the screen is offset
            // 20 pixels from the left.
            m_vPagePos = (Constants.GAME_SCREENSIZE - l_pageSize) * 0.5f;
        }

        bool HasMorePages()
        {
            // With two pages this is true only on page 0.
            return (m_iCurrentScreen < GetNbPages() - 1);
        }

        int GetNbPages()
        {
            return ENDING_PAGE[(int)Ending].Length;
        }

        /// <summary>
        /// Checks all six worlds, including Village, whose threshold is 0. Save.m_iScores must
        /// therefore hold at least six entries.
        /// </summary>
        bool GotAllStars()
        {
            for (int i = 0; i < (int)LevelInfoData.GameWorld.Count; ++i)
            {
                if (GameInfo.Singleton.Save.m_iScores[i] < LevelInfoData.Worlds[i].GoodScore)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Fades to the next page if one remains; otherwise it leaves the ending.
        /// </summary>
        void GotoNextPage()
        {
            if (HasMorePages())
            {
                m_fsm.ChangeState(StateChangePage);
            }
            else
            {
                if (Ending == EndingType.Crown)
                {
                    ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
                }
                else
                {
                    // Go to the congratulations screen if all the stars are stamped
                    if (GotAllStars() && !GameInfo.Singleton.Save.m_bBigStar)
                    {
                        ContextManager.Singleton().SwitchToContext(typeof(CongratulationsScreen).AssemblyQualifiedName, 1.0, Color.Black);
                    }
                    else
                    {
                        ContextManager.Singleton().SwitchToContext(typeof(EndCredits).AssemblyQualifiedName, 1.0, Color.Black);
                    }
                }
            }
        }
        #endregion
        #region FSM
        public void StateShowPage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // The timer and the swap flag are reset on each page entry, so every textless
                    // page gets the full 10 seconds.
                    m_fLocalTimer = ENDINGS_PAGE_DURATION;
                    m_bAllowPageSwap = true;
                    if (ENDING_PAGE[(int)Ending][m_iCurrentScreen].PageText == -1)
                    {
                        // A textless page still plays an empty dialog, so Tick and Render keep
                        // working on it.
                        m_dialog.Play("", GameInfo.Singleton.Players[0].m_controller);
                    }
                    else
                    {
                        m_dialog.Play(LocManager.Singleton.GetString(
                            ENDING_PAGE[(int)Ending][m_iCurrentScreen].PageText), 
                            GameInfo.Singleton.Players[0].m_controller);
                    }
                    break;
                case FSM.StateStep.Update:
                    m_dialog.Tick(i_gameTime);
                    // Textless pages advance when the 10-second timer reaches zero; pages with
                    // text advance once the dialog stops playing.
                    if (ENDING_PAGE[(int)Ending][m_iCurrentScreen].PageText == -1)
                    {
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fLocalTimer <= 0.0f)
                            GotoNextPage();
                    }
                    else if (!m_dialog.IsPlaying)
                    {
                        GotoNextPage();
                    }
                    break;
                case FSM.StateStep.Exit:
                    // Clearing the flag here means an Accept during the fade cannot skip a second
                    // page.
                    m_bAllowPageSwap = false;
                    break;
            }
        }

        /// <summary>
        /// Fades to black, swaps to the next page while the screen is black, fades back in, then
        /// returns to StateShowPage. It has no Exit step.
        /// </summary>
        public void StateChangePage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    ContextManager.Singleton().RequestFadeOut(1.0, Color.Black);
                    break;
                case FSM.StateStep.Update:
                    ContextManager l_contextManager = ContextManager.Singleton();

                    if (l_contextManager.Fadestate == ContextManager.FadeState.FS_FadedOut)
                    {
                        // The page changes only while fully black, so the swap is never seen;
                        // stopping the dialog keeps the old text from carrying over.
                        ++m_iCurrentScreen;

                        m_dialog.Stop();

                        LoadPage();
                        l_contextManager.RequestFadeIn(1.0);
                    }
                    else if (l_contextManager.Fadestate == ContextManager.FadeState.FS_FadedIn)
                    {
                        // On re-entry, StateShowPage plays the new page's text and restarts its
                        // timer.
                        m_fsm.ChangeState(StateShowPage);
                    }
                    break;
            }
        } 
        #endregion
    }
}
