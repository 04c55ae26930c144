/*
 * A static target that pops on its first contact with a ball's round fixture or a friendly
 * projectile. PostCollision marks it popped and moves the FSM from StateIdle to StatePop. StatePop
 * disables the body, plays the pop animation once with its sound, and deactivates the bubble when
 * the animation ends. Reset clears the popped flag and returns to StateIdle.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Scene;
using Syriren.System.FSM;

namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// A bubble of the sacred place: the ball (or a fireball) pops it. The level ends once every bubble
    /// is popped. Body: a circle of diameter CollisionBox.Width centred at (CollisionBox.X, CollisionBox.Y).
    /// Animations: 0 floating, 1 popping (played once).
    /// </summary>
    public class Bubble : Actor2d
    {
        private const int BUBBLE_ANIM_IDLE = 0;
        private const int BUBBLE_ANIM_POP = 1;
        private const int BUBBLE_SFX_POP = (int)SoundIDs.BubblePop;

        private bool m_bPopped = false;

        public Bubble()
            : base()
        {
        }

        /// <summary>
        /// True from the first hit on, while the pop animation still plays and before the bubble
        /// turns inactive.
        /// </summary>
        public bool IsPopped
        {
            get { return m_bPopped; }
        }

        public override void Reset()
        {
            base.Reset();

            m_bPopped = false;
            Active = true;
            m_fsm.SetState(new FSM.State(StateIdle));
        }

        public override void CreateBody()
        {
            m_vBodyOffset = new Vector2(CollisionBox.X, CollisionBox.Y);
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D + m_vBodyOffset, BodyType.Static, this);

            CircleShape shape = new CircleShape(CollisionBox.Width * 0.5f, 1.0f);
            Fixture fixture = m_body.CreateFixture(shape, this);
            fixture.Friction = 0.0f;
            fixture.Restitution = 0.0f;
            // In the hurt target category. The fixture has no OnCollision filter, so every contact
            // with the listed categories goes through.
            fixture.CollisionCategories = CollisionCategory.HurtTarget;
            fixture.CollidesWith = CollisionCategory.BallRound | CollisionCategory.FriendlyProjectile;
        }

        public override void PostCollision(Fixture i_fixture, Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            // The popped flag makes later contacts, even in the same step, do nothing.
            if (!m_bPopped && i_fixture != null
                && (i_fixture.CollisionCategories & (CollisionCategory.BallRound | CollisionCategory.FriendlyProjectile)) != 0)
            {
                m_bPopped = true;
                m_fsm.ChangeState(new FSM.State(StatePop));
            }
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = BUBBLE_ANIM_IDLE;
                    break;
            }
        }

        public void StatePop(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Disabling the body stops further contacts while the pop animation plays.
                    BodyComponent.Enabled = false;
                    Animator.CurrentAnimation = BUBBLE_ANIM_POP;
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound(BUBBLE_SFX_POP);
                    break;

                case FSM.StateStep.Update:
                    // !Animator.Ready covers a bubble without a usable pop animation, so it still
                    // leaves the scene.
                    if ((Animator.Finished || !Animator.Ready) && Active)
                    {
                        Active = false;
                    }
                    break;
            }
        }
    }
}
