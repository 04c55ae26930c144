/*
 * Drives an enemy eyeball through a state machine held in the inherited m_fsm. Reset puts it in
 * StateIdle, which holds it still for two seconds and then hands over to StateFly. StateFly pushes
 * it sideways for up to two seconds and then returns it to idle, so the two states keep
 * alternating. m_fLocalTimer is shared by both states and is reloaded on each Enter. StateDead
 * adds a death animation and sound to the base behaviour, and DoBossExplode switches off physics
 * and flings the eyeball in a random direction until it leaves the screen.
 */
using Syriren.System.FSM;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics;

namespace Syriren.Game.Actor.Enemy
{
    public class EyeBall : AI
    {
        /// <summary>
        /// Durations are in seconds, since the states subtract ElapsedGameTime.TotalSeconds from
        /// the timer.
        /// </summary>
        const float EYEBALL_IDLE_DURATION = 2f;
        const float EYEBALL_FLY_DURATION = 2f;
        const float EYEBALL_FLY_SPEED = 15f;
        /// <summary>
        /// Speed bounds for StateBossExplode, in units per second because the offset is scaled by
        /// elapsed seconds each update.
        /// </summary>
        const int EYEBALL_EXPLODE_MIN_SPEED = 100;
        const int EYEBALL_EXPLODE_MAX_SPEED = 400;

        private float m_fLocalTimer;
        /// <summary>
        /// Velocity picked once on entering StateBossExplode and applied by hand on every update
        /// while the body is disabled.
        /// </summary>
        private Vector2 m_vExplodeDir = Vector2.Zero;

        public override void Reset()
        {
            base.Reset();

            m_fsm.SetState(StateIdle);
        }

        //Boss only
        public void DoBossExplode()
        {
            // Reset runs first because it ends by setting StateIdle. Changing state afterwards
            // leaves the explode state in place, whereas the reverse order would end in idle.
            Reset();
            m_fsm.ChangeState(StateBossExplode);
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    this.Animator.CurrentAnimation = 1;//Idle
                    m_fLocalTimer = EYEBALL_IDLE_DURATION;

                    break;
                }
                case FSM.StateStep.Update:
                {
                    m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                    // Zeroing the speed on every update, not only on Enter, keeps the eyeball
                    // still for the whole idle period.
                    SetMoveSpeed(Vector2.Zero);

                    if (m_fLocalTimer <= 0)
                    {
                        m_fsm.ChangeState(StateFly);
                    }

                    break;
                }
            }
        }

        public void StateFly(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    this.Animator.CurrentAnimation = 1;//Idle
                    m_fLocalTimer = EYEBALL_FLY_DURATION;

                    float fDir = 0;
                    // A random pick chooses -90 or 90 degrees, which is turned into a direction
                    // vector and scaled to EYEBALL_FLY_SPEED.
                    if (SyrirenMath.GetRandom(0, 1) == 0) //left
                    {
                        fDir = -90f;
                    }
                    else //right
                    {
                        fDir = 90f;
                    }
                    float fInRadians = MathHelper.ToRadians(fDir);
                    SetMoveSpeed(SyrirenMath.Vector2FromAngle(fInRadians) * EYEBALL_FLY_SPEED);

                    break;
                }
                case FSM.StateStep.Update:
                {
                    m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                    // The flight ends when the timer runs out, or earlier once the body is moving
                    // toward positive Y and Position.Y has reached 160 or more.
                    if (m_fLocalTimer <= 0 || (BodyComponent.LinearVelocity.Y > 0 && Position.Y >= 160f))
                    {
                        m_fsm.ChangeState(StateIdle);
                    }

                    break;
                }
            }
        }

        public override void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // The base state runs before the eyeball-specific setup, so the animation, sound and
            // zero speed set here are applied after it.
            base.StateDead(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    Animator.CurrentAnimation = 0;
                    Animator.CycleOnLastFrame = true;

                    AudioManager.Singleton.PlaySound((int)SoundIDs.EnemyDeath);

                    SetMoveSpeed(Vector2.Zero);

                    break;
                }
            }
        }

        public void StateBossExplode(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    // With the body off, the manual position update below is the only thing that
                    // moves the eyeball.
                    BodyComponent.Enabled = false;

                    float fDir = SyrirenMath.GetRandom(0, 360);
                    m_vExplodeDir = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(fDir));
                    // Example: a 90 degree angle and a speed of 200 give a vector of length 200,
                    // which moves the eyeball about 3.3 units per frame at 60 frames per second.
                    m_vExplodeDir *= SyrirenMath.GetRandom(EYEBALL_EXPLODE_MIN_SPEED, EYEBALL_EXPLODE_MAX_SPEED);

                    break;
                }
                case FSM.StateStep.Update:
                {
                    //Move based on original velocity
                    Position2D = Position2D + m_vExplodeDir * (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                    //Poor mans offscreen check, since I need something faster right now
                    Rectangle r = new Rectangle(0, 0, (int)Renderer.Singleton.ScreenSize.X, (int)Renderer.Singleton.ScreenSize.Y);
                    // The selection zone is tested against a rectangle from the origin to the
                    // screen size. Once they no longer overlap, the eyeball is deactivated and
                    // flagged dead.
                    if (GetSelectionZone().Intersects(r) == false)
                    {
                        Active = false;
                        Dead = true;
                    }
                    
                    break;
                }
            }
        }
    }
}
