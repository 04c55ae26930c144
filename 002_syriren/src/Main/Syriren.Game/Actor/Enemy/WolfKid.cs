/*
 * Drives a wandering enemy through a small state machine. StateWalk picks a random heading along
 * one axis every few seconds and turns the sprite to match its motion. StatePushBack freezes it on
 * a down-walking frame, and StateDead plays the death animation and sound. Reset always starts in
 * StateWalk, and SetDirection is the only place where the heading and the 4-second timer are
 * chosen. At or beyond Y = 160 the enemy is steered back toward negative Y.
 */
using Microsoft.Xna.Framework;
using Syriren.System.FSM;
using Syriren.Engine;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Audio;

namespace Syriren.Game.Actor.Enemy
{
    public class WolfKid : AI
    {
        private const float WOLFKID_DIRECTION_DURATION = 4.0f;
        private const float WOLFKID_WALK_SPEED = 15.0f;
        private const float WOLFKID_UPPER_REACH = 160.0f;

        /// <summary>
        /// Seconds left before StateWalk picks a new heading; SetDirection sets it to 4 and the
        /// Update step counts it down.
        /// </summary>
        private float m_fLocalTimer;

        public override void Init()
        {
            base.Init();
            // Stores StateWalk in the inherited m_donePushBackState field, the state the base AI
            // is given for after push-back.
            m_donePushBackState = StateWalk;
        }
        
        public override void Reset()
        {
            base.Reset();
            m_fsm.SetState(StateWalk);
        }

        private void SetDirection()
        {
            Vector2 l_vDirection = Vector2.Zero;
            m_fLocalTimer = WOLFKID_DIRECTION_DURATION;

            // At or past Y = 160 the heading is forced to (0, -1); for example, at Y = 165 the
            // speed becomes (0, -15).
            if (Position.Y >= WOLFKID_UPPER_REACH)
            {
                l_vDirection.Y = -1;
            }
            else
            {
                // Above that line, one roll picks the axis (0 is horizontal, anything else
                // vertical) and the other picks the sign, so motion is always along a single axis
                // at speed 15.
                int l_iChoice = SyrirenMath.GetRandom(0, 1);
                int l_iDirection = SyrirenMath.GetRandom(0, 1);

                if (l_iChoice == 0)
                {
                    l_vDirection.X = (l_iDirection == 0) ? -1 : 1;
                }
                else
                {
                    l_vDirection.Y = (l_iDirection == 0) ? -1 : 1;
                }
            }

            SetMoveSpeed(l_vDirection * WOLFKID_WALK_SPEED);
        }

        public void StateWalk(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)AnimationType.WalkUp;
                        SetDirection();
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // Re-applies m_vCurrentVelocity through SetMoveSpeed on every update.
                        SetMoveSpeed(m_vCurrentVelocity);

                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        // A new heading comes when the timer runs out. It also comes when the
                        // enemy is below Y = 160 and its body is not moving toward negative Y, for
                        // example after being stopped or while moving down there.
                        if ((m_fLocalTimer <= 0.0f) || ((BodyComponent.LinearVelocity.Y >= 0) && (Position.Y > WOLFKID_UPPER_REACH)))
                        {
                            SetDirection();
                        }

                        // Animation follows the body's actual velocity. Any horizontal motion
                        // shows WalkSide, flipped when moving toward negative X; otherwise zero or
                        // positive Y shows WalkDown and negative Y shows WalkUp. Each animation is
                        // assigned only when it differs from the current one.
                        if (BodyComponent.LinearVelocity.X != 0)
                        {
                            if (Animator.CurrentAnimation != (int)AnimationType.WalkSide)
                            {
                                Animator.CurrentAnimation = (int)AnimationType.WalkSide;
                            }
                            Animator.HorizontalFlipped = (BodyComponent.LinearVelocity.X > 0) ? false : true;
                        }
                        else if (BodyComponent.LinearVelocity.Y >= 0)
                        {
                            if (Animator.CurrentAnimation != (int)AnimationType.WalkDown)
                            {
                                Animator.CurrentAnimation = (int)AnimationType.WalkDown;
                            }
                        }
                        else
                        {
                            if (Animator.CurrentAnimation != (int)AnimationType.WalkUp)
                            {
                                Animator.CurrentAnimation = (int)AnimationType.WalkUp;
                            }
                        }

                        break;
                    }
            }
        }

        public override void StatePushBack(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // The base push-back logic runs first; the Enter step then replaces the animation with
            // a paused WalkDown frame.
            base.StatePushBack(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)AnimationType.WalkDown;
                        Animator.Paused = true;
                        break;
                    }
            }
        }

        public override void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Base death handling runs first. The Enter step then selects the Death animation held
            // on its last frame, zeroes the speed and plays the enemy death sound once.
            base.StateDead(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)AnimationType.Death; 
                        Animator.CycleOnLastFrame = true;
                        SetMoveSpeed(Vector2.Zero);
                        AudioManager.Singleton.PlaySound((int)SoundIDs.EnemyDeath);
                        break;
                    }
            }
        }
    }
}
