/*
 * Hopping enemy driven by an FSM with two behaviour states. Idle waits a random number of seconds.
 * Hop then plays a wind-up animation, moves the body in a random direction during the next
 * animation, stops for a landing animation and returns to idle. Launch lets other code throw a
 * slime in a given direction; it enters the hop state with a launch animation instead of the
 * wind-up. Each phase ends when Animator.Finished reports the current animation done. On death it
 * plays the death animation and sound and broadcasts a SlimeDeath message.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Audio;
using Syriren.Engine.Messaging;
using Syriren.System.FSM;
using Syriren.System.Helper;

namespace Syriren.Game.Actor.Enemy
{
    class Slime : AI
    {
        /// <summary>
        /// Scales the unit direction passed to SetMoveSpeed on a normal hop.
        /// </summary>
        const float SLIME_HOP_SPEED = 20.0f;
        const float SLIME_DELAY_BETWEEN_HOPS = 5.0f;

        float m_fIdleTimer;
        /// <summary>
        /// Set through SpawnedSlime; a spawned slime always starts in idle on Reset.
        /// </summary>
        bool m_bSpawned = false;
        Vector2 m_vLaunchDir = Vector2.Zero;

        public Slime() : base()
        {

        }

        public bool SpawnedSlime
        {
            get { return m_bSpawned; }
            set { m_bSpawned = value; }
        }

        public override void Init()
        {
            base.Init();

            m_donePushBackState = new FSM.State(StateIdle);
        }

        public override void Reset()
        {
            base.Reset();

            // Spawned slimes start idle. Others start idle when GetRandom(0, 1) returns 1 and hop
            // at once otherwise.
            if (SpawnedSlime || SyrirenMath.GetRandom(0, 1) == 1)
            {
                m_fsm.SetState(new FSM.State(StateIdle));
            }
            else
            {
                m_fsm.SetState(new FSM.State(StateHop));
            }
        }

        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        public override void Render()
        {
            base.Render();
        }

        public void Launch(Vector2 i_vDirection)
        {
            // StateHop's Enter reads the direction. A vector of length 1 or less is ignored there
            // and a normal hop plays instead.
            m_vLaunchDir = i_vDirection;
            m_fsm.ChangeState(new FSM.State(StateHop));
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)SlimeAnimations.IDLE;
                    SetMoveSpeed(Vector2.Zero);

                    // Idle lasts GetRandom(1, 5) seconds, counted down in Update.
                    m_fIdleTimer = SyrirenMath.GetRandom(1, 5);

                    break;
                case FSM.StateStep.Update:
                    {
                        m_fIdleTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fIdleTimer <= 0)
                        {
                            m_fsm.SetState(new FSM.State(StateHop));
                        }
                    }
                    break;
            }
        }

        public void StateHop(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Only vectors longer than 1 use LAUNCH: (30, 0) launches, while (0.5, 0.5)
                    // hops normally. The direction is cleared afterwards, so the next hop is a
                    // normal one.
                    if (m_vLaunchDir.Length() > 1)
                    {
                        this.Position += new Vector3(0, 1, 0);
                        Animator.CurrentAnimation = (int)SlimeAnimations.LAUNCH;
                        Animator.CycleOnLastFrame = true;
                        SetMoveSpeed(m_vLaunchDir);
                        m_vLaunchDir = Vector2.Zero;
                    }
                    else
                    {
                        Animator.CurrentAnimation = (int)SlimeAnimations.HOP_THERE;
                        Animator.CycleOnLastFrame = true;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // Facing only updates while the body moves, so a stopped slime keeps its
                        // last facing.
                        if (m_body.LinearVelocity.Length() > 0)
                        {
                            HorizontalFlipped = m_body.LinearVelocity.X < 0;
                        }

                        if (Animator.Finished)
                        {
                            if (Animator.CurrentAnimation == (int)SlimeAnimations.HOP_THERE)
                            {
                                float l_fRandDeg = 0.0f;
                                // At Y 160 or more the direction is limited to 225 to 315 degrees
                                // instead of a full circle.
                                if (Position.Y >= 160f)
                                {
                                    l_fRandDeg = SyrirenMath.GetRandom(225, 315);
                                }
                                else
                                {
                                    l_fRandDeg = SyrirenMath.GetRandom(0, 360);
                                }

                                float l_fRandDegInRads = MathHelper.ToRadians(l_fRandDeg);
                                // For example, at 270 degrees the body moves at 20 units along
                                // Vector2FromAngle of that angle for the length of HOP_BACK.
                                SetMoveSpeed(SyrirenMath.Vector2FromAngle(l_fRandDegInRads) * SLIME_HOP_SPEED);
                                Animator.CurrentAnimation = (int)SlimeAnimations.HOP_BACK;
                                Animator.CycleOnLastFrame = true;
                            }
                            else if (Animator.CurrentAnimation == (int)SlimeAnimations.HOP_BACK
                                || Animator.CurrentAnimation == (int)SlimeAnimations.LAUNCH)
                            {
                                // Motion stops when the travel animation ends, whether it came
                                // from a hop or a launch.
                                SetMoveSpeed(Vector2.Zero);
                                Animator.CurrentAnimation = (int)SlimeAnimations.POST_HOP;
                                Animator.CycleOnLastFrame = true;
                            }
                            else
                            {
                                // POST_HOP finishing, or any other animation, returns the slime to
                                // idle.
                                m_fsm.ChangeState(new FSM.State(StateIdle));
                            }
                        }
                    }
                    break;
            }
        }

        public override void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Base dead handling runs before the slime's own Enter work.
            base.StateDead(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)SlimeAnimations.DEATH;
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.EnemyDeath); // Slime death
                    SendMessageAll((int)MessageType.SlimeDeath, null);
                    break;
            }
        }
    }
}
