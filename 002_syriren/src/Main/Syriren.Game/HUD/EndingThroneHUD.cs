/*
 * Plays the ending throne cutscene as a HUD. Outside editor mode, Load finds the king and four
 * gatekeeper objects by name and hides them. Reset rebuilds a pool of sparkle effects and starts a
 * state machine, which Tick then advances every frame. The states run in a fixed chain: the first
 * gatekeeper pair sparkles and appears, then the second pair, then the king, then an exclamation
 * plays over the king, then the gatekeepers play their spear animation, and finally the game
 * switches to the Endings context. m_fLocalTimer and m_iAppearance are shared by the appear states
 * and UpdateSparkles, and tell it how far the sparkles should drift and which objects they gather
 * around.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.GameObject;
using Syriren.Engine.Scene;
using Syriren.Engine.Scene.HUD;
using Syriren.Engine;
using Syriren.Engine.Effects;
using Syriren.System.FSM;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Game.Menu;

namespace Syriren.Game.HUD
{
    /// <summary>
    /// Each state handler runs its reveal steps in the Update step and moves to the next state
    /// through m_fsm.ChangeState.
    /// </summary>
    public class EndingThroneHUD : GameHUD
    {
        /// <summary>
        /// Holds the current state handler, which is called with Enter, Update and Exit steps;
        /// Reset sets StateInit.
        /// </summary>
        private FSM m_fsm = new FSM();
        /// <summary>
        /// Filled in Load in order GK1 to GK4, so indices 0 and 1 are revealed in the first phase
        /// and 2 and 3 in the second.
        /// </summary>
        private List<BasicAnimatedGameObject> m_gatekeepers = new List<BasicAnimatedGameObject>();
        private const string ENDTHRONE_SPARKLE_FX = "2d\\Animations\\FX\\Sparkle\\Sparkle";
        /// <summary>
        /// Passed to SyrirenMath.GetRandom to jitter each sparkle around its target object.
        /// </summary>
        private static readonly Rectangle ENDTHRONE_SPARKLE_RANDOM_RANGE = new Rectangle(-8, -16, 16, 20);
        private const float ENDTHRONE_SPARKLE_DURATION = 2.0f;
        /// <summary>
        /// Milliseconds between spawn waves, while ENDTHRONE_SPARKLE_DURATION is in seconds.
        /// </summary>
        private const float ENDTHRONE_SPARKLE_TIMER_MS = 100.0f;
        /// <summary>
        /// Vertical offset at the start of a phase; it shrinks linearly to zero as m_fLocalTimer
        /// counts down.
        /// </summary>
        private const float ENDTHRONE_SPARKLE_OFFSET_MAX = -200.0f;
        private const int ENDTHRONE_SPARKLE_POOL_SIZE = 30;
        /// <summary>
        /// Fixed pool reused by SpawnSparkle, so no more than 30 sparkles can be active at once.
        /// </summary>
        private FX[] m_sparkleFX = new FX[ENDTHRONE_SPARKLE_POOL_SIZE];
        private BasicAnimatedGameObject m_king;
        /// <summary>
        /// Seconds left in the current appear phase's sparkle countdown; each appear state sets it
        /// to ENDTHRONE_SPARKLE_DURATION on Enter.
        /// </summary>
        private float m_fLocalTimer;
        /// <summary>
        /// Milliseconds until the next spawn wave. It is never set in Reset, so a leftover value of
        /// zero or below spawns a wave on the first update.
        /// </summary>
        private float m_fSparkleDelay;
        private const string ENDTHRONE_EXCLAMATION_FX = "2d\\Animations\\FX\\Exclamation\\Exclamation";
        private static readonly Vector3 ENDTHRONE_EXCLAMATION_OFFSET = new Vector3(0.0f, -32.0f, 0.0f);
        private FX m_exclamation;
        /// <summary>
        /// Appearance phase: 1 targets gatekeepers 0 and 1, 2 targets 2 and 3, 3 targets the king,
        /// and any other value spawns nothing.
        /// </summary>
        private int m_iAppearance;
        private const string ENDTHRONE_KING_NAME = "King";
        private const string ENDTHRONE_GATEKEEPERNAME = "GK{0}";
        private const int ENDTHRONE_NB_GATEKEEPERS = 4;
        private const int ENDTHRONE_GK_APPEAR = 4;
        private const int ENDTHRONE_GK_SPEAR = 5;

        /// <summary>
        /// Must run before Reset's state machine reaches the appear states, since those index
        /// m_gatekeepers and m_king.
        /// </summary>
        public override void Load()
        {
            base.Load();
            Scene2d t_scn = Scene2d.Active;

            // In editor mode the lookups are skipped, so m_king stays null and m_gatekeepers stays
            // empty.
            if (!ContextManager.Singleton().EditorMode)
            {
                // The cast requires the object named King to be a BasicAnimatedGameObject; it
                // stays hidden until the third phase.
                m_king = (BasicAnimatedGameObject)t_scn.GetGameObject2dByName(ENDTHRONE_KING_NAME);
                m_king.Active = false;

                for (int t_i = 0; t_i < ENDTHRONE_NB_GATEKEEPERS; t_i++)
                {
                    // The names are built from t_i + 1, giving GK1 to GK4.
                    BasicAnimatedGameObject t_go = (BasicAnimatedGameObject)t_scn.GetGameObject2dByName(string.Format(ENDTHRONE_GATEKEEPERNAME, (t_i + 1)));
                    t_go.Active = false;

                    m_gatekeepers.Add(t_go);
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Builds a fresh pool of FX objects on every reset, replacing the previous ones.
            InitSparkles();

            m_iAppearance = 0;

            // Restarts the sequence from StateInit.
            m_fsm.SetState(new FSM.State(StateInit));
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            // The state machine ticks after the base HUD has ticked.
            m_fsm.Tick(i_gameTime);
        }

        private void UpdateSparkles(GameTime i_gameTime)
        {
            // Counts down in milliseconds of frame time.
            m_fSparkleDelay -= (float)i_gameTime.ElapsedGameTime.TotalMilliseconds;
            if (m_fSparkleDelay <= 0)
            {
                Vector2 t_vSparkleOffset = Vector2.Zero;
                // Example: with 1.5 s left, Y = 1.5 / 2 * -200 = -150, so sparkles start high and
                // settle onto the object.
                t_vSparkleOffset.Y = m_fLocalTimer / ENDTHRONE_SPARKLE_DURATION * ENDTHRONE_SPARKLE_OFFSET_MAX;
                // The delay is reset to a full interval rather than adding to the overshoot, so a
                // long frame still produces only one wave.
                m_fSparkleDelay = ENDTHRONE_SPARKLE_TIMER_MS;
                if (m_iAppearance == 1)
                {
                    SpawnSparkle(m_gatekeepers[0], t_vSparkleOffset);
                    SpawnSparkle(m_gatekeepers[1], t_vSparkleOffset);
                }
                else if (m_iAppearance == 2)
                {
                    SpawnSparkle(m_gatekeepers[2], t_vSparkleOffset);
                    SpawnSparkle(m_gatekeepers[3], t_vSparkleOffset);
                }
                else if (m_iAppearance == 3)
                {
                    SpawnSparkle(m_king, t_vSparkleOffset);
                }
            }
        }

        private void InitSparkles()
        {
            for (int t_i = 0; t_i < ENDTHRONE_SPARKLE_POOL_SIZE; t_i++)
            {
                // Created without a parent at the origin and left inactive; SpawnSparkle positions
                // it when it is used.
                m_sparkleFX[t_i] = new FX(null, ENDTHRONE_SPARKLE_FX, Vector3.Zero, false, true, true);
                m_sparkleFX[t_i].ClassPriority = 7;
                m_sparkleFX[t_i].Active = false;
            }
        }

        private void SpawnSparkle(BasicAnimatedGameObject i_go, Vector2 i_vOffset)
        {
            // The random jitter is added to the phase's vertical drift offset, and the sum is
            // applied to the target's position.
            Vector2 t_vOffset = SyrirenMath.GetRandom(ENDTHRONE_SPARKLE_RANDOM_RANGE) + i_vOffset;
            Vector3 t_vPosition = i_go.Position + new Vector3(t_vOffset.X, t_vOffset.Y, 0.0f);
            // Uses the first inactive slot; if all 30 are active, this sparkle is silently
            // dropped.
            for (int t_iIndex = 0; t_iIndex < ENDTHRONE_SPARKLE_POOL_SIZE; t_iIndex++)
            {
                if (!m_sparkleFX[t_iIndex].Active)
                {
                    m_sparkleFX[t_iIndex].Reset();
                    m_sparkleFX[t_iIndex].Position = t_vPosition;
                    break;
                }
            }
        }

        public void StateInit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {

                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // Leaves on its first Update, so the first appearance begins on the tick
                        // after Reset.
                        m_fsm.ChangeState(new FSM.State(StateFirstAppear));
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }

        public void StateFirstAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Starts a 2-second sparkle countdown and sets m_iAppearance to 1, so
                        // UpdateSparkles targets the first gatekeeper pair.
                        m_fLocalTimer = ENDTHRONE_SPARKLE_DURATION;
                        m_iAppearance = 1;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneSparkle);
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // The state first counts down while spawning sparkles, then waits for the
                        // reveal animation to finish.
                        if (m_fLocalTimer > 0.0f)
                        {
                            m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            // On the frame the timer crosses zero the pair is revealed instead of
                            // sparkling, and the timer stays at or below zero so this runs only
                            // once.
                            if (m_fLocalTimer <= 0.0f)
                            {
                                AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneAppear);
                                m_gatekeepers[0].Active = true;
                                m_gatekeepers[0].Animator.CurrentAnimation = ENDTHRONE_GK_APPEAR;
                                m_gatekeepers[1].Active = true;
                                m_gatekeepers[1].Animator.CurrentAnimation = ENDTHRONE_GK_APPEAR;
                            }
                            else
                            {
                                UpdateSparkles(i_gameTime);
                            }
                        }
                        else if (m_gatekeepers[0].Animator.Finished)
                        {
                            m_fsm.ChangeState(new FSM.State(StateSecondAppear));
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }

        public void StateSecondAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_fLocalTimer = ENDTHRONE_SPARKLE_DURATION;
                        // Raises the phase from 1 to 2, moving sparkles to gatekeepers 2 and 3;
                        // this relies on StateFirstAppear having run first.
                        m_iAppearance++;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneSparkle);
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        if (m_fLocalTimer > 0.0f)
                        {
                            m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            if (m_fLocalTimer <= 0.0f)
                            {
                                AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneAppear);
                                m_gatekeepers[2].Active = true;
                                m_gatekeepers[2].Animator.CurrentAnimation = ENDTHRONE_GK_APPEAR;
                                m_gatekeepers[3].Active = true;
                                m_gatekeepers[3].Animator.CurrentAnimation = ENDTHRONE_GK_APPEAR;
                            }
                            else
                            {
                                UpdateSparkles(i_gameTime);
                            }
                        }
                        else if (m_gatekeepers[2].Animator.Finished)
                        {
                            m_fsm.ChangeState(new FSM.State(StateThirdAppear));
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }

        public void StateThirdAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_fLocalTimer = ENDTHRONE_SPARKLE_DURATION;
                        // Raises the phase to 3, so sparkles gather around the king.
                        m_iAppearance++;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneSparkle);
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        if (m_fLocalTimer > 0.0f)
                        {
                            m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            if (m_fLocalTimer <= 0.0f)
                            {
                                AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneAppear);
                                m_king.Active = true;
                                // The king plays animation 0 as his reveal.
                                m_king.Animator.CurrentAnimation = 0;

                            }
                            else
                            {
                                UpdateSparkles(i_gameTime);
                            }
                        }
                        else if (m_king.Animator.Finished)
                        {
                            m_fsm.ChangeState(new FSM.State(StateExclaim));
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }

        public void StateExclaim(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Attached to the king with a -32 Y offset so it shows above him; a new FX
                        // is created on each entry.
                        m_exclamation = new FX(m_king, ENDTHRONE_EXCLAMATION_FX, ENDTHRONE_EXCLAMATION_OFFSET, false, true, false);
                        m_exclamation.ClassPriority = 7;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneExclaim);
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // Waits for the exclamation animation to finish, then flags the effect for
                        // removal before the spears are raised.
                        if (m_exclamation.Animator.Finished)
                        {
                            m_exclamation.MarkForRemove = true;
                            m_fsm.ChangeState(new FSM.State(StateSpearHit));
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }

        public void StateSpearHit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // All gatekeepers switch to the spear animation together.
                        for (int t_i = 0; t_i < m_gatekeepers.Count; t_i++)
                        {
                            m_gatekeepers[t_i].Animator.CurrentAnimation = ENDTHRONE_GK_SPEAR;
                        }
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ThroneSpearHit);
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // Gatekeeper 0's animation decides when the cutscene ends.
                        if (m_gatekeepers[0].Animator.Finished)
                        {
                            // The static ending type is set before switching, so the Endings
                            // context can read it when it loads.
                            Endings.Ending = Endings.EndingType.Normal;
                            // Switches by the Endings type's assembly-qualified name, passing 1.0
                            // and Color.Black to the context switch.
                            ContextManager.Singleton().SwitchToContext(typeof(Endings).AssemblyQualifiedName, 1.0, Color.Black);
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {

                        break;
                    }
                default:
                    break;
            }
        }
    }
}
