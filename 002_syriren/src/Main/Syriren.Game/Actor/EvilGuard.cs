/*
 * An enemy guard slides left and right along one horizontal line and knocks back balls that rise
 * toward it from below; killing it frees the sacred child of its Color. After Init sets its
 * position and raycasts for the side walls, an FSM runs it: Idle and Walk pick the closest
 * relevant ball each update, then either enter Push or strafe toward the X where that ball will
 * cross the guard's row. Push raises m_bPushing, which OnCollision reads to bump upward-moving
 * balls. A Trigger message while HP is above zero enters Death, which records the rescue in the
 * save game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Game.Controller;
using Syriren.Engine.Graphics;
using Syriren.Engine.System;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.Effects;
using Syriren.Engine.Audio;
using Syriren.Engine.Messaging;
using Syriren.System;
using Syriren.System.Helper;
using Syriren.System.FSM;
using Syriren.System.Input;
using Syriren.Game.Data;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Actor.Enemy;
using Syriren.Game.HUD;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Joints;

namespace Syriren.Game.Actor
{
    public class EvilGuard : AI
    {
        /// <summary>
        /// Offset of the help text from the cage block it is attached to in PlaceHelpFX.
        /// </summary>
        private static readonly Vector3 EVILGUARD_HELP_MESSAGE_OFFSET = new Vector3(-40f, -24f, 0f);

        /// <summary>
        /// Init moves the guard here, and GetAnticipatedBallPos uses this Y as the row where a
        /// rising ball is predicted to arrive.
        /// </summary>
        private static readonly Vector2 EVILGUARD_DEFAULT_POS = new Vector2(144f, 112f);
        /// <summary>
        /// Minimum dot product between the ball's direction and the ball-to-guard direction for a
        /// push; 0.7 allows about 45 degrees off-line.
        /// </summary>
        private const float EVILGUARD_MAX_BALL_DOTACCEPTANCE = 0.7f;
        /// <summary>
        /// Largest vertical gap that allows a push, reached only at EVILGUARD_MAX_BALL_SPEED or
        /// above; a ball rising at 75 allows 45 * (75 / 150) = 22.5.
        /// </summary>
        private const float EVILGUARD_MAX_BALL_DISTANCE = 45f;
        private const float EVILGUARD_MAX_BALL_SPEED = 150f;
        private const float EVILGUARD_SPEED = 120f;

        /// <summary>
        /// The guard moves only when the predicted X is at least this far from its own X; smaller
        /// gaps leave it in Idle.
        /// </summary>
        private const float EVILGUARD_OFFSET_TO_MOVE = 6f;

        /// <summary>
        /// Stays int.MaxValue if the right-hand raycast in FindLimits hits no Level fixture, so the
        /// right-wall reflection then never applies; m_iLeftWall likewise stays 0.
        /// </summary>
        int m_iRightWall = int.MaxValue;

        /// <summary>
        /// Exposes the enum as an int for the editor's instance properties; StateDeath uses this
        /// value as an index into the save-game arrays.
        /// </summary>
        [global::System.ComponentModel.TypeConverter(typeof(EnumTypeConverter)), EnumType(typeof(Objects.Rune.Colors))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Unlocks sacred child of color")]
        public int Color
        {
            get { return (int)m_color; }
            set { m_color = (Objects.Rune.Colors)value; }
        }
        private Objects.Rune.Colors m_color;

        int m_iLeftWall;
        FixedLineJoint m_joint;
        private PolygonShape m_dynamicSquareShape;

        FX m_helpFX;

        bool m_bPushing = false;

        public override void Init()
        {
            // Set before base.Init, and FindLimits casts its rays from this position, so the walls
            // it finds belong to the guard's own row.
            Position2D = EVILGUARD_DEFAULT_POS;
            base.Init();
            FindLimits();
        }

        public override void Reset()
        {
            base.Reset();
            Active = true;
            m_bPushing = false;
            // Each reset restarts the FSM in Idle, with pushing cleared on the line above.
            m_fsm.SetState(new FSM.State(StateIdle));

            // Creates the help text at most once; later resets keep the existing FX.
            PlaceHelpFX();
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Tick(GameTime i_gameTime)
        {
            // Movement speed is zeroed on every tick unless a walk animation is playing, so the
            // guard halts during idle, push and death.
            if (Animator.CurrentAnimation != (int)EnumAnim2D.WALK_LeftToRight && Animator.CurrentAnimation != (int)EnumAnim2D.WALK_RightToLeft)
            {
                SetMoveSpeed(Vector2.Zero);
            }
            base.Tick(i_gameTime);
        }

        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            base.ProcessMessage(i_sender, i_messageType, i_param);
            MessageType messageType = (MessageType)i_messageType;

            switch (messageType)
            {
                case MessageType.Trigger:
                    // Death sets HP to 0, so this check stops a second trigger from re-entering
                    // StateDeath.
                    if (HP > 0)
                    {
                        m_fsm.ChangeState(new FSM.State(StateDeath));
                    }
                    break;
            }
        }

        /// <summary>
        /// Searches the scene for the first Block whose activate link points to this guard, marks
        /// it as a cage and attaches localised string 275 to it, drawn top-most; if no block
        /// matches, m_helpFX stays null.
        /// </summary>
        private void PlaceHelpFX()
        {
            if (m_helpFX == null)
            {
                Scene2d scene = Scene2d.Active;
                foreach (Engine.Graphics.Playfield.GameObjectLayer.GameObjectData gameObjectData in scene.GameObject2dList)
                {
                    if (gameObjectData.m_gameObject is Block)
                    {
                        Block block = (Block)gameObjectData.m_gameObject;
                        if (block.ActivateLink.GetLink() == this)
                        {
                            block.IsCage = true;
                            m_helpFX = new FX(block, LocManager.Singleton.GetString(275), EVILGUARD_HELP_MESSAGE_OFFSET, true, false, false);
                            m_helpFX.ClassPriority = (int)PrioritySettings.Priority.TopMost;
                            break;
                        }
                    }
                }
            }
        }

        public override void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Dynamic, this);

            float width = CollisionBox.Width * 0.5f;
            float height = CollisionBox.Height * 0.5f;

            // Dynamic
            m_dynamicSquareShape = new PolygonShape(1f);
            m_dynamicSquareShape.SetAsBox(width, height, new Vector2(CollisionBox.X + width, CollisionBox.Y + height), 0f);
            Fixture fixture = m_body.CreateFixture(m_dynamicSquareShape, this);
            fixture.Friction = 0f;
            fixture.Restitution = 0f;
            // The guard is in the EnemyPaddle category, and clearing the Paddle bit lets it pass
            // through player paddles while still colliding with everything else it already
            // accepted.
            fixture.CollisionCategories = CollisionCategory.EnemyPaddle;
            fixture.CollidesWith &= ~CollisionCategory.Paddle;

            // Locks the body to a line through its current position along the X axis, so physics
            // can move it only horizontally.
            m_joint = new FixedLineJoint(m_body, m_body.Position, new Vector2(1f, 0f) );
            Scene2d.Active.CollisionManager.AddJoint( m_joint );

            fixture.OnCollision += new OnCollisionEventHandler(OnCollision);
        }

        public override bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // i_fixtureA is the main fixtureA of the Body which has the OnCollision callback
            // i_fixtureB is the collided fixture

            Category category = i_fixtureB.CollisionCategories;
            // A ball is bumped only while the push state is active and the ball is still moving
            // upward (negative Y); returning true keeps the normal contact response in every case.
            if((category & CollisionCategory.Ball) != 0) 
            {
                if(m_bPushing) 
                {
                    Body collidedBody = i_fixtureB.Body;
                    Ball ball = (Ball)collidedBody.UserData;
                    if(ball.BodyComponent.LinearVelocity.Y < 0f) 
                    {
                        ball.Bump();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the nearest active ball that is rising or lies below the guard, measured by
        /// straight-line distance, or null when there is none.
        /// </summary>
        private Ball GetClosestBall()
        {
            Scene2d scene = Scene2d.Active;
            Ball closestBall = null;
            float fClosestDistance = 0f;
            foreach (Engine.Graphics.Playfield.GameObjectLayer.GameObjectData gameObjectData in scene.GameObject2dList)
            {
                if (gameObjectData.m_gameObject is Ball && gameObjectData.m_gameObject.Active)
                {
                    Ball ball = (Ball)gameObjectData.m_gameObject;
                    if (ball.BodyComponent.LinearVelocity.Y < 0f || ball.Position.Y > Position.Y)
                    {
                        float fDist = (ball.Position - Position).Length();
                        if (closestBall == null || fDist < fClosestDistance)
                        {
                            fClosestDistance = fDist;
                            closestBall = ball;
                        }
                    }
                }
            }
            return closestBall;
        }

        /// <summary>
        /// True when the predicted crossing X is at least EVILGUARD_OFFSET_TO_MOVE from the guard;
        /// with a ball that is not rising, the prediction equals the guard's X, so this returns
        /// false.
        /// </summary>
        private bool ShouldGetCloserTo(Ball l_ball)
        {
            float fAnticipatedPos = GetAnticipatedBallPos(l_ball);

            if (Math.Abs(fAnticipatedPos - (Position.X)) >= EVILGUARD_OFFSET_TO_MOVE)
            {
                return true;
            }
            return false;
        }

        private void SetStrafe(Ball l_ball)
        {
            float fAnticipatedPos = GetAnticipatedBallPos(l_ball);

            // An exact tie goes to the left branch, but callers only strafe after
            // ShouldGetCloserTo has required a gap of at least 6.
            if (fAnticipatedPos > Position.X)
            {
                SetMoveSpeed(new Vector2(EVILGUARD_SPEED, 0f));
                if (Animator.CurrentAnimation != (int)EnumAnim2D.WALK_LeftToRight)
                {
                    Animator.CurrentAnimation = (int)EnumAnim2D.WALK_LeftToRight;
                }
            }
            else
            {
                SetMoveSpeed(new Vector2(-EVILGUARD_SPEED, 0f));
                if (Animator.CurrentAnimation != (int)EnumAnim2D.WALK_RightToLeft)
                {
                    Animator.CurrentAnimation = (int)EnumAnim2D.WALK_RightToLeft;
                }
            }
        }

        /// <summary>
        /// A push needs a ball below the guard and rising, within a distance window that scales
        /// with its vertical speed, and heading roughly at the guard; its velocity is non-zero here
        /// because Y is negative, so Normalize is safe.
        /// </summary>
        private bool ShouldPush(Ball l_ball)
        {
            if (l_ball != null)
            {
                if (l_ball.Position.Y > Position.Y && l_ball.BodyComponent.LinearVelocity.Y < 0f)
                {
                    float fDist = l_ball.Position.Y - Position.Y;
                    float fBallSpeed = SyrirenMath.ClampValue(Math.Abs(l_ball.BodyComponent.LinearVelocity.Y), 0f, EVILGUARD_MAX_BALL_SPEED);
                    float fDistAccepted = EVILGUARD_MAX_BALL_DISTANCE * (fBallSpeed / EVILGUARD_MAX_BALL_SPEED);
                    if (fDistAccepted >= fDist)
                    {
                        Vector2 vBallDir = l_ball.BodyComponent.LinearVelocity;
                        vBallDir.Normalize();
                        // Despite its name, this vector points from the ball to the guard, which
                        // is what the direction test needs.
                        Vector2 vEvilGuardToBall = Position2D - l_ball.Position2D;
                        vEvilGuardToBall.Normalize();
                        float fDot = SyrirenMath.Dot(vBallDir, vEvilGuardToBall);
                        if (fDot >= EVILGUARD_MAX_BALL_DOTACCEPTANCE)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Extrapolates the ball's straight path to the guard's row: for a ball at (100, 200)
        /// moving (50, -100), fDist = 112 - 200 = -88, ratio = -0.5, giving -0.5 * -88 + 100 = 144.
        /// </summary>
        private float GetAnticipatedBallPos(Ball l_ball)
        {
            // Without a rising ball the guard's own X is returned, which means no movement is
            // needed.
            float fAnticipatedPos = Position.X;

            if (l_ball != null && l_ball.BodyComponent.LinearVelocity.Y < 0f)
            {
                float fDist = EVILGUARD_DEFAULT_POS.Y - l_ball.Position.Y;
                Vector2 vLinVel = l_ball.BodyComponent.LinearVelocity;
                float fRatioXY = vLinVel.X / vLinVel.Y;

                fAnticipatedPos = fRatioXY * fDist + l_ball.Position.X;

                // One bounce off a side wall is folded back in: a prediction of 300 with the right
                // wall at 280 becomes 260; a path that would hit both walls is not reflected a
                // second time.
                if (fAnticipatedPos > m_iRightWall)
                {
                    fAnticipatedPos = m_iRightWall - (fAnticipatedPos - m_iRightWall);
                }
                else if (fAnticipatedPos < m_iLeftWall)
                {
                    fAnticipatedPos = m_iLeftWall + (m_iLeftWall - fAnticipatedPos);
                }
            }

            return fAnticipatedPos;
        }

        /// <summary>
        /// Casts two horizontal rays from the guard, toward X = 0 and toward the screen width, and
        /// keeps the X where each meets Level geometry.
        /// </summary>
        private void FindLimits()
        {
            Vector2 vPos = Position2D;
            Vector2 vPos2 = vPos;
            vPos2.X = 0f;
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast((fixture, point, normal, fraction) =>
            {
                var collisionGroup = fixture.CollisionCategories;
                if ((collisionGroup & CollisionCategory.Level) != 0)
                {
                    m_iLeftWall = (int)point.X;
                    // Returning the fraction clips the ray at this hit, so only nearer hits are
                    // reported afterwards and the last value stored is the closest wall; returning
                    // -1 ignores non-Level fixtures.
                    return fraction;
                }

                return -1f;
            }, vPos, vPos2);
            vPos2.X = Constants.GAME_SCREENSIZE.X;
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast((fixture, point, normal, fraction) =>
            {
                var collisionGroup = fixture.CollisionCategories;
                if ((collisionGroup & CollisionCategory.Level) != 0)
                {
                    m_iRightWall = (int)point.X;
                    return fraction;
                }

                return -1f;
            }, vPos, vPos2);
        }

        #region FSM
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)EnumAnim2D.IDLE;
                    break;

                case FSM.StateStep.Update:
                    // Detect closest ball
                    Ball closestBall = GetClosestBall();
                    // Pushing takes priority over repositioning; when neither applies, the guard
                    // stays idle.
                    if (ShouldPush(closestBall))
                    {
                        m_fsm.ChangeState(new FSM.State(StatePush));
                    }
                    else if (closestBall != null && ShouldGetCloserTo(closestBall))
                    {
                        // Re-position himself to the new position
                        SetStrafe(closestBall);
                        m_fsm.ChangeState(new FSM.State(StateWalk));
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps strafing toward the updated prediction each update and goes back to Idle once it
        /// is close enough or no ball qualifies.
        /// </summary>
        public void StateWalk(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    break;

                case FSM.StateStep.Update:
                    Ball closestBall = GetClosestBall();
                    if (ShouldPush(closestBall))
                    {
                        m_fsm.ChangeState(new FSM.State(StatePush));
                    }
                    else if (closestBall != null && ShouldGetCloserTo(closestBall))
                    {
                        SetStrafe(closestBall);
                    }
                    else
                    {
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                    break;

                case FSM.StateStep.Exit:
                    // Stops the slide when leaving the walk state, including when it switches
                    // straight into Push.
                    SetMoveSpeed(Vector2.Zero);
                    break;

                default:
                    break;
            }
        }

        public void StatePush(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)EnumAnim2D.ATTACK;
                    // OnCollision bumps rising balls only while this flag is set, and the Exit
                    // step clears it.
                    m_bPushing = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.EvilGuardPush);
                    break;

                case FSM.StateStep.Update:
                    // The push lasts exactly as long as the attack animation.
                    if (Animator.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_bPushing = false;
                    break;

                default:
                    break;
            }
        }

        public void StateDeath(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_helpFX.Stop();
                    m_helpFX = null;
                    Animator.CurrentAnimation = (int)EnumAnim2D.DEAD;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.EvilGuardDeath);
                    // Disabling the body removes the guard from collisions while its death
                    // animation plays.
                    BodyComponent.Enabled = false;
                    SaveGame save = GameInfo.Singleton.Save;
                    // Color indexes both arrays, so an out-of-range value would fail here.
                    save.m_sacredChildSaved[Color] = true;
                    save.m_justSavedSacredChild[Color] = true;
                    // The achievement is unlocked once this rescue completes the set of saved
                    // children.
                    if (NPCDialogData.AllChildrenSaved())
                    {
                        Syriren.Engine.System.Achievements.AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.PrivateDetective);
                    }
                    HP = 0;
                    break;

                case FSM.StateStep.Update:
                    // The Active check makes the guard go dead and inactive only once, on the
                    // first update after the death animation finishes.
                    if (Animator.Finished && Active)
                    {
                        Dead = true;
                        Active = false;
                    }
                    break;

                default:
                    break;
            }
        }
        #endregion //FSM
    }
}
