/*
 * Plays a closing congratulations sequence and, once the player accepts at the end, grants the
 * big-star reward and switches to the end credits. Init sets up the title, star and dialog and
 * puts the inherited m_fsm into StateInit. The states then follow a fixed chain: title animation,
 * star animation, dialog text, two reward lines revealed on a timer, then a wait state. Tick
 * advances only the two animations, while the dialog is ticked from inside the text and reward
 * states. m_bReadyToExit is true only while in StateWaitForExit, so Accept does nothing beyond the
 * base handler before the sequence ends.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.DialogSystem;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Data;
using Syriren.Game.Menu;
using Syriren.System.FSM;
using Syriren.Engine.Context;
using Syriren.Engine.Save;

namespace Syriren.Game.Menu
{
    public class CongratulationsScreen : MenuBase
    {
        // Static Data
        // -----------

        static readonly Vector2 CONGRATS_TITLE_POS = new Vector2(192.0f, 28.0f);
        static readonly Vector2 CONGRATS_STAR_POS = new Vector2(171.0f, 21.0f);
        static readonly Vector2 CONGRATS_DIALOG_POS = new Vector2(0.0f, 97.0f);
        static readonly Vector2 CONGRATS_DIALOG_SIZE = Constants.GAME_SCREENSIZE;
        static readonly Vector2 CONGRATS_DIALOG_LINE_OFFSET = new Vector2(0.0f, 11.0f);
        /// <summary>
        /// Used both for the dialog's drop shadow and for the black shadow copy of each reward
        /// line.
        /// </summary>
        static readonly Vector2 CONGRATS_DROPSHADOW_OFFSET = new Vector2(0.0f, 1.0f);
        static readonly Color CONGRATS_TEXT_COLOR = new Color(255, 189, 64);
        static readonly Vector2 CONGRATS_REWARD_1_POS = new Vector2(247.0f, 161.0f);
        static readonly Vector2 CONGRATS_REWARD_2_POS = new Vector2(247.0f, 172.0f);
        private const string CONGRATS_BACKGROUND = "Menu\\Congratulations\\SpaceBackground";
        private const string CONGRATS_STAR = "2d\\Animations\\Menus\\Congratulations\\star\\Star";
        /// <summary>
        /// Seconds between reward steps. There are three steps, so the reveal lasts about 4.5
        /// seconds.
        /// </summary>
        private const float CONGRATS_REWARD_SHOW_DELAY = 1.5f;

        /// <summary>
        /// Countdown in seconds for the next reward step. It is reloaded from
        /// CONGRATS_REWARD_SHOW_DELAY on entering StateShowRewards and after each step.
        /// </summary>
        private float m_fLocalTimer;
        /// <summary>
        /// Number of reward steps reached: 1 draws the first line, 2 or more draws both, and 3 ends
        /// the reveal.
        /// </summary>
        private int m_iShownReward;
        /// <summary>
        /// Gates Accept. It is set on entering StateWaitForExit and cleared on leaving it and in
        /// StateInit.
        /// </summary>
        private bool m_bReadyToExit;

        private AnimatedObject2d m_title = new AnimatedObject2d();
        private AnimatedObject2d m_star = new AnimatedObject2d();
        private Dialog m_dialog = new Dialog();

        public CongratulationsScreen()
            : base(MenuBase.Buttons.Accept, CONGRATS_BACKGROUND)
        {
        }

        public override void Init()
        {
            base.Init();

            // The title's animation set path comes from the localised string table rather than a
            // constant, unlike the star.
            m_title.AnimationSetPath = LocManager.Singleton.GetString(251);
            m_title.SetPosition(CONGRATS_TITLE_POS);
            m_title.Visible = false;

            m_star.AnimationSetPath = CONGRATS_STAR;
            m_star.SetPosition(CONGRATS_STAR_POS);
            m_star.Visible = false;

            // The dialog spans the full game screen size from y = 97, with 11 pixels between
            // lines. Empty strings and zero vectors fill the remaining parameters.
            m_dialog.Init("", CONGRATS_DIALOG_POS, CONGRATS_DIALOG_SIZE,
                            Vector2.Zero, CONGRATS_DIALOG_LINE_OFFSET, "", Vector2.Zero);
            m_dialog.DropShadowOffset = CONGRATS_DROPSHADOW_OFFSET;
            m_dialog.TextColor = CONGRATS_TEXT_COLOR;
            m_dialog.CenterText = true;
            // Keeps the finished text on screen through the reward and wait states instead of
            // clearing it.
            m_dialog.ClearOnDone = false;

            // Reset here so a re-initialised screen starts with no reward lines drawn.
            m_iShownReward = 0;

            m_bReadyToExit = false;

            m_fsm.SetState(StateInit);
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            m_title.Tick(i_gameTime);
            m_star.Tick(i_gameTime);
        }

        public override void Render()
        {
            base.Render();

            m_title.Render();

            m_star.Render();

            m_dialog.Render();

            // Nested thresholds: a count of 1 draws only the first line, and 2 or 3 draws both.
            // The third step adds no line and only delays the exit.
            if (m_iShownReward >= 1)
            {
                Renderer rend = Renderer.Singleton;
                // The black copy is drawn first, offset one pixel down, so the white text drawn
                // next sits on top of its shadow.
                rend.DrawTextAligned((int)FontData.FontType.FontType_Default, CONGRATS_REWARD_1_POS + CONGRATS_DROPSHADOW_OFFSET, LocManager.Singleton.GetString(184), Color.Black, Renderer.Alignement.Center);
                rend.DrawTextAligned((int)FontData.FontType.FontType_Default, CONGRATS_REWARD_1_POS, LocManager.Singleton.GetString(184), Color.White, Renderer.Alignement.Center);

                if (m_iShownReward >= 2)
                {
                    rend.DrawTextAligned((int)FontData.FontType.FontType_Default, CONGRATS_REWARD_2_POS + CONGRATS_DROPSHADOW_OFFSET, LocManager.Singleton.GetString(185), Color.Black, Renderer.Alignement.Center);
                    rend.DrawTextAligned((int)FontData.FontType.FontType_Default, CONGRATS_REWARD_2_POS, LocManager.Singleton.GetString(185), Color.White, Renderer.Alignement.Center);
                }
            }
        }

        protected override void Accept(bool i_bMouseClick)
        {
            base.Accept(i_bMouseClick);

            // Accept has an effect only after the reward reveal has finished and the FSM is in
            // StateWaitForExit.
            if (m_bReadyToExit)
            {
                // The flag and the coin bonus are changed before the save request, so the request
                // is issued after both changes.
                SaveGame save = GameInfo.Singleton.Save;
                save.m_bBigStar = true;

                GameInfo.Singleton.Coins += BonusData.BIGSTAR_BONUS_COINS;

                // The total score is cast to int before posting, which drops any fractional part.
                LeaderboardManagerBase.Singleton.Leaderboards[5].PostScore((int)GameInfo.Singleton.TotalGameScore);

                // The save is requested for the first player's controller index.
                SaveSystemBase.Singleton.RequestSave(save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());

                // The target context is named by EndCredits' assembly-qualified type name.
                ContextManager.Singleton().SwitchToContext(typeof(EndCredits).AssemblyQualifiedName, 1, Color.Black);
            }
        }

        public void StateInit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_bReadyToExit = false;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // Leaves StateInit on its first update, so this state lasts one FSM step.
                        m_fsm.ChangeState(StateShowTitle);
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateShowTitle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_title.CurrentAnimation = 0;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // Waits on the title animation started in Enter before starting the star.
                        if (m_title.Finished)
                        {
                            m_fsm.ChangeState(StateShowStar);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateShowStar(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // The star's first animation is index 1. StateDisplayText later switches
                        // it back to index 0.
                        m_star.CurrentAnimation = 1;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        if (m_star.Finished)
                        {
                            m_fsm.ChangeState(StateDisplayText);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateDisplayText(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_star.CurrentAnimation = 0;
                        // The dialog text is driven by the first player's controller.
                        m_dialog.Play(LocManager.Singleton.GetString(183), GameInfo.Singleton.Players[0].m_controller);
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // The dialog is ticked only from this state and StateShowRewards. Without
                        // this call the text would never progress and IsPlaying would never clear.
                        m_dialog.Tick(i_gameTime);
                        if (!m_dialog.IsPlaying)
                        {
                            m_fsm.ChangeState(StateShowRewards);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateShowRewards (FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Example: at 60 updates per second, each 1.5 second step takes about 90
                        // updates.
                        m_fLocalTimer = CONGRATS_REWARD_SHOW_DELAY;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // Keeps ticking the dialog so its display continues while the rewards
                        // appear.
                        m_dialog.Tick(i_gameTime);
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fLocalTimer <= 0.0f)
                        {
                            // The timer is reloaded to the full delay, so any overshoot past zero
                            // is discarded rather than carried into the next step.
                            m_fLocalTimer = CONGRATS_REWARD_SHOW_DELAY;
                            m_iShownReward++;

                            // Reaching 3 means both lines have been shown and one extra delay has
                            // passed before exit is allowed.
                            if (m_iShownReward == 3)
                            {
                                m_fsm.ChangeState(StateWaitForExit);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateWaitForExit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Only this state enables the exit path in Accept.
                        m_bReadyToExit = true;
                    }
                    break;

                case FSM.StateStep.Exit:
                    {
                        // Cleared on leaving, so Accept stops acting if the FSM moves on.
                        m_bReadyToExit = false;
                    }
                    break;

                default:
                    break;
            }
        }

    }
}
