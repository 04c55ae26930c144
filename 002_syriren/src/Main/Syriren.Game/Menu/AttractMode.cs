/*
 * Plays an unattended slideshow of five animated pages, then hands over to the main menu. A state
 * machine runs StateInit, then StateShowPage, StateHidePage and StateTurnPage, looping back to
 * StateShowPage for each following page. Pressing any input at any time also switches to the main
 * menu. m_iCurrentPage selects the page being shown, m_bShowPage gates whether it is drawn, and
 * m_page is a separate page-turn animation played between pages.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.System.FSM;
using Syriren.Engine.Audio;
using Microsoft.Xna.Framework.Input;
using Syriren.System.Input;
using Syriren.Engine.Scene;
using Syriren.Engine;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics.Animations;
using System.Collections.Generic;

namespace Syriren.Game.Menu
{
    public class AttractMode : MenuBase
    {
        private const string    ATTRACT_MUSIC = "Audio\\Music\\BGM_AttractMode";
        private const string    ATTRACT_BACKGROUND = "Menu\\menubg_book";
        private const string    ATTRACT_PAGE = "2d\\Animations\\Menus\\Page\\Page";

        /// <summary>
        /// Per page: the animation path suffix, the screen offset, and how many seconds it stays up
        /// after its in-animation ends.
        /// </summary>
        private static readonly PageInfo[] ATTRACT_PAGEINFO = { new PageInfo("Page1\\Page1", new Vector2(100, 33), 10.9f),
                                                          new PageInfo("Page2\\Page2", new Vector2(100, 33), 10.9f),
                                                          new PageInfo("Page3\\Page3", new Vector2(100, 33), 10.9f),
                                                          new PageInfo("Page4\\Page4", new Vector2(107, 33), 5.45f),
                                                          new PageInfo("Page5\\Page5", new Vector2(112, 33), 5.45f)};

        private static readonly Vector2 ATTRACT_PAGE_POS = new Vector2(0.0f, 0.0f);

        private struct PageInfo
        {
            public PageInfo(string i_sAnimationPath, Vector2 i_vOffset, float i_fPageDuration)
            {
                m_sAnimationPath = i_sAnimationPath;
                m_vOffset = i_vOffset;
                m_fPageDuration = i_fPageDuration;
            }

            public string m_sAnimationPath;
            public Vector2 m_vOffset;
            public float m_fPageDuration;
        }

        public AttractMode()
            : base(MenuBase.Buttons.None, ATTRACT_BACKGROUND)
        {
        }

        public override void Init()
        {
            base.Init();

            for (int i = 0; i < ATTRACT_PAGEINFO.Length; i++)
            {
                AnimatedObject2d page = new AnimatedObject2d();
                // Each page's animation set path is the localised string 44 followed by the
                // table's suffix.
                page.AnimationSetPath = Engine.System.Localisation.LocManager.Singleton.GetString(44) + ATTRACT_PAGEINFO[i].m_sAnimationPath;
                page.SetPosition(ATTRACT_PAGEINFO[i].m_vOffset);
                m_pages.Add(page);
            }

            m_page.AnimationSetPath = ATTRACT_PAGE;
            m_page.SetPosition(ATTRACT_PAGE_POS);
            // The page-turn animation starts hidden; the Exit step of StateTurnPage hides it again
            // after each turn.
            m_page.Visible = false;

            m_iCurrentPage = 0;
            m_bShowPage = false;

            AudioManager.Singleton.PlayMusic(ATTRACT_MUSIC, false);

            // StateInit does nothing on Enter and moves to StateShowPage on its first Update.
            m_fsm.SetState(StateInit);
        }

        public override void    Uninit()
        {
            base.Uninit();
            AudioManager.Singleton.PlayMusic("", false);
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            // Every page is ticked each frame, including the ones not being drawn.
            for (int i = 0; i < m_pages.Count; i++)
            {
                m_pages[i].Tick(i_gameTime);
            }

            m_page.Tick(i_gameTime);

            // Any input from anyone leaves immediately with a 1-second fade through black.
            if (InputManager.Singleton.SomeonePressedSomething())
            {
                ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
            }
        }

        public override void Render()
        {
            base.Render();

            // Only the current page is drawn, and only while m_bShowPage is set; the page-turn
            // animation is always rendered.
            if (m_bShowPage)
            {
                m_pages[m_iCurrentPage].Render();
            }
            m_page.Render();
        }

        public void StateInit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Update:
                    m_fsm.ChangeState(StateShowPage);
                    break;
            }
        }

        public void StateShowPage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Animation 0 brings the page in, and the hold timer loads from the table.
                        m_pages[m_iCurrentPage].CurrentAnimation = 0; //Animation IN
                        m_fLocalTimer = ATTRACT_PAGEINFO[m_iCurrentPage].m_fPageDuration;
                        m_bShowPage = true;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // The hold only counts down after the in-animation has finished, so a page
                        // lasts its in-animation plus the hold. Page 4, for example, stays 5.45 s
                        // after arriving.
                        if (m_pages[m_iCurrentPage].Finished)
                        {
                            m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            if (m_fLocalTimer <= 0.0f)
                            {
                                m_fsm.ChangeState(StateHidePage);
                            }
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {
                        //Hide page now (should be off screen)
                        m_bShowPage = false;
                        break;
                    }
            }
        }

        public void StateHidePage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Animation 1 takes the page out.
                        m_pages[m_iCurrentPage].CurrentAnimation = 1; //Animation OUT
                        m_bShowPage = true;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        if (m_pages[m_iCurrentPage].Finished)
                        {
                            int l_iNextIndex = m_iCurrentPage + 1;
                            // After the out-animation, any page but the last leads to a page turn.
                            // After the fifth page (index 4) the page is hidden and the menu
                            // switches to the main menu.
                            if (l_iNextIndex < m_pages.Count)
                            {
                                m_fsm.ChangeState(StateTurnPage);
                            }
                            else
                            {
                                m_pages[m_iCurrentPage].Visible = false;
                                ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
                            }
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {
                        //Hide page now (should be off screen)
                        m_bShowPage = false;
                        break;
                    }
            }
        }

        public void StateTurnPage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // The index advances on entry, so the following StateShowPage shows the
                        // new page.
                        m_iCurrentPage++;
                        m_page.CurrentAnimation = 0; //Animation TURN
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // The turn ends when m_page's animation finishes, then the new page is
                        // shown.
                        if (m_page.Finished)
                        {
                            m_fsm.ChangeState(StateShowPage);
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {
                        //Page is done turning, hide it
                        m_page.Visible = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Index into both ATTRACT_PAGEINFO and m_pages, which hold entries in the same order.
        /// </summary>
        private int             m_iCurrentPage;
        private float           m_fLocalTimer;
        private bool            m_bShowPage;

        private List<AnimatedObject2d>  m_pages = new List<AnimatedObject2d>();
        private AnimatedObject2d        m_page = new AnimatedObject2d();
    }
}
