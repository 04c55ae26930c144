using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics;
using Syriren.Engine.Scene;
using Syriren.Game.Controller;
using Syriren.Game.HUD;
using Syriren.System;
using Syriren.System.Input;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren;
using Syriren.Engine.System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;

namespace Syriren.Game.Actor
{
    public class BallLauncher : Actor2d
    {
        private const string BALLLAUNCHER_BALL_TEMPLATE = "2d\\Actor2d\\Ball";
        private const float BALLLAUNCHER_BALL_MIN_SPEED = 150f;
        private const float BALLLAUNCHER_BALL_MAX_SPEED = 1300f;

        private PolygonShape m_dynamicShape;
        private PlayerController m_controller;

        float m_fAngle = -45f;
        float m_fLauncheSpeed = BALLLAUNCHER_BALL_MIN_SPEED;
        float m_fSpeed = 1f;

        Vector3 m_vPreviousPos = Vector3.Zero;

        public BallLauncher() : 
            base() {
        }

        public override void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Dynamic, this);

            float width = CollisionBox.Width * 0.5f;
            float height = CollisionBox.Height * 0.5f;

            // Dynamic
            m_dynamicShape = new PolygonShape(1f);
            m_dynamicShape.SetAsBox(width, height, new Vector2(CollisionBox.X + width, CollisionBox.Y + height), 0f);
            Fixture fixture = m_body.CreateFixture(m_dynamicShape, this);
            fixture.Friction = 0f;
            fixture.Restitution = 0f;
            fixture.CollisionCategories = Category.None;
            fixture.CollidesWith = Category.None;
        }

        public override void Reset()
        {
            base.Reset();
            m_controller = GameInfo.Singleton.Players[0].m_controller;
            m_fsm.SetState(new FSM.State(this.StateIdle));
        }

        public override void Render()
        {
            base.Render();

            Renderer renderer = Renderer.Singleton;
            Vector2 vAngle = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(m_fAngle)) * 20f;
            vAngle.Y = -vAngle.Y;
            renderer.DrawLine(Position2D, Position2D + vAngle, Color.Red);

            renderer.DrawText(Position2D + new Vector2(-12f, 12f), m_fAngle.ToString(), Color.DarkBlue);
            renderer.DrawText(Position2D + new Vector2(-12f, 24f), m_fLauncheSpeed.ToString(), Color.DarkBlue);
        }

        public override void RenderDebug()
        {
            base.RenderDebug();
            Renderer renderer = Renderer.Singleton;
            renderer.DrawText(new Vector2(8f, 48f), m_fSpeed.ToString());
            renderer.DrawText(new Vector2(8f, 56f), (Position - m_vPreviousPos).Length().ToString());

            m_vPreviousPos = Position;
        }

        void ShootBall()
        {
            Ball ball = null;
            int iGameObjectCount = Scene2d.Active.GameObject2dList.Count;
            for(int i = 0; i < iGameObjectCount; ++i) 
            {
                Engine.Graphics.Playfield.GameObjectLayer.GameObjectData gameObjectData = Scene2d.Active.GameObject2dList[i];
                if(gameObjectData.m_gameObject is Ball)
                {
                    Ball tmpBall = (Ball)gameObjectData.m_gameObject;
                    if(tmpBall.IsDead && ball == null) 
                    {
                        ball = tmpBall;
                        ball.Reset();
                        ball.Position = Position;
                    }
                }
            }
            if(ball == null) 
            {
                ball = (Ball)GameObjectSpawner.Spawn(BALLLAUNCHER_BALL_TEMPLATE, Position);
            }
            Vector2 vAngle = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(m_fAngle));
            vAngle.Y = -vAngle.Y;
            ball.Throw(vAngle);
            ball.CurrentSpeed = m_fLauncheSpeed;
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    break;

                case FSM.StateStep.Update:
                    // Move
                    Vector2 vDir = m_controller.GetDirection(false);
                    vDir.Y = -vDir.Y;
                    if(vDir.Length() > 0f) 
                    {
                        vDir.Normalize();
                    }
                    BodyComponent.LinearVelocity = vDir * m_fSpeed;

                    // Rotate
                    GamePadThumbSticks thumbstick = InputManager.Singleton.GetThumbsticks( 0 );
                    float fThumbstick = thumbstick.Right.X;
                    if(Math.Abs(fThumbstick) > 0.1f)
                    {
                        m_fAngle += fThumbstick;
                        if(m_fAngle > 360f)
                        {
                            m_fAngle -= 360f;
                        } else if(m_fAngle < -360f)
                        {
                            m_fAngle += 360f;
                        }
                    }

                    m_fLauncheSpeed = SyrirenMath.ClampValue(m_fLauncheSpeed + InputManager.Singleton.GetThumbsticks(0).Right.Y, BALLLAUNCHER_BALL_MIN_SPEED, BALLLAUNCHER_BALL_MAX_SPEED);

                    if (InputManager.Singleton.IsButtonJustPressed(0, Buttons.LeftShoulder ))
                    {
                        m_fSpeed -= 0.1f;
                    } else if( InputManager.Singleton.IsButtonJustPressed( 0, Buttons.RightShoulder ) ) 
                    {
                        m_fSpeed += 0.1f;
                    }
#if !XBOX
                    if( InputManager.Singleton.IsKeyJustPressed( Keys.W ) )
                    {
                        Position += new Vector3(0f, -m_fSpeed, 0f);
                    } else if( InputManager.Singleton.IsKeyJustPressed( Keys.S ) )
                    {
                        Position += new Vector3(0f, m_fSpeed, 0f);
                    } else if( InputManager.Singleton.IsKeyJustPressed( Keys.A ) )
                    {
                        Position += new Vector3(-m_fSpeed, 0f, 0f);
                    } else if( InputManager.Singleton.IsKeyJustPressed( Keys.D ) )
                    {
                        Position += new Vector3(m_fSpeed, 0f, 0f);
                    }

#endif //!XBOX

                    m_fSpeed = SyrirenMath.ClampValue(m_fSpeed, 0.001f, 600f);

                    if (m_controller.ThrowBall())
                    {
                        ShootBall();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
