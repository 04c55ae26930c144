/*
 * Extends an animated game object with a physics body, a state machine and per-frame hit boxes.
 * Position writes push the new position, plus a body offset, into the body. PostTick and
 * PostCollision read the body position back, minus the offset, so physics results flow into the
 * object. Tick advances the base animation first, then the state machine, and then rebuilds
 * world-space hit boxes from the current animation frame. Init builds the body before anything
 * else, and Uninit destroys the body through the active scene's collision manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics;
using Newtonsoft.Json;
using System.ComponentModel;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.GameObject;

namespace Syriren.Engine
{
    public class Actor2d : AnimatedGameObject
    {
        /// <summary>
        /// Null until a CreateBody override makes it, and set back to null by Uninit; every body
        /// access here checks for null except PostCollision.
        /// </summary>
        protected Body m_body;
        protected Syriren.System.FSM.FSM m_fsm = new Syriren.System.FSM.FSM();
        /// <summary>
        /// Offset between the object's position and the body's position, added on the way into the
        /// body and subtracted on the way out.
        /// </summary>
        protected Vector2 m_vBodyOffset = Vector2.Zero;

        private Rectangle m_collisionBox = Rectangle.Empty;

        /// <summary>
        /// Rebuilt from scratch every tick by UpdateActiveHitBoxes, so it only holds boxes for the
        /// current frame.
        /// </summary>
        private List<AnimatedObject2dData.HitBox> m_hitBoxes = new List<AnimatedObject2dData.HitBox>();

        public Actor2d()
        {

        }

        public override bool FacingRight
        {
            get
            {
                return !Animator.HorizontalFlipped;
            }
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            // While the collision manager is locked, the body is left where it is; PostTick then
            // copies the body position back over this value.
            set
            {
                base.Position = value;

                if (m_body != null)
                {
                    if (!Scene2d.Active.CollisionManager.Locked)
                        m_body.Position = Position2D + m_vBodyOffset;
                }
            }
        }

        public override bool Active
        {
            get
            {
                return base.Active;
            }

            // Enables or disables the body together with the object, so an inactive actor no
            // longer takes part in collisions.
            set
            {
                if (BodyComponent != null)
                    BodyComponent.Enabled = value;

                base.Active = value;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Collision box")]
        [Category("Class")]
        public Rectangle CollisionBox
        {
            get { return m_collisionBox; }
            set { m_collisionBox = value; }
        }

        public Body BodyComponent
        {
            get { return m_body; }
        }

        public override bool HorizontalFlipped
        {
            get
            {
                return base.HorizontalFlipped;
            }
            // The flip goes to the animator as well, and FacingRight is read from the animator's
            // flag.
            set
            {
                Animator.HorizontalFlipped = value;
                base.HorizontalFlipped = value;
            }
        }

        #region General functions
        /// <summary>
        /// CreateBody runs first so that the body an override creates already exists when base.Init
        /// and the state machine's Init run.
        /// </summary>
        public override void Init()
        {
            CreateBody();

            base.Init();

            m_fsm.Init();
        }

        /// <summary>
        /// Hit boxes are rebuilt last, after base.Tick has advanced the animation, so they match
        /// the frame that will be shown.
        /// </summary>
        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);
            m_fsm.Tick(i_gameTime);

            UpdateActiveHitBoxes();
        }

        /// <summary>
        /// Copies the simulated body position back to the object. Example: a body at (110, 50) with
        /// offset (10, 0) gives Position2D (100, 50).
        /// </summary>
        public override void PostTick()
        {
            base.PostTick();

            if (m_body != null)
            {
                Position2D = m_body.Position - m_vBodyOffset;
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            m_fsm.Uninit();

            if ( BodyComponent != null )
            {
                Scene2d.Active.CollisionManager.DestroyBody( m_body );
                m_body = null;
            }
        }

        /// <summary>
        /// Reset turns the body back on, for the case where setting Active to false had disabled
        /// it.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (BodyComponent != null )
                BodyComponent.Enabled = true;
        }

        public override void RegainFocus()
        {
            base.RegainFocus();

            m_fsm.UpdateState();
        }

        public virtual void CreateBody()
        {
        }

        #endregion

        public override void Render()
        {
            base.Render();
        }

        #region Debug

        /// <summary>
        /// Attack boxes are drawn red and every other box type blue; a 1x1 purple box marks the
        /// object's origin.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();

            Renderer renderer = Renderer.Singleton;

            for (int i = 0; i < m_hitBoxes.Count ; ++i)
            {
                Color color = m_hitBoxes[i].boxtype == AnimatedObject2dData.HitBoxType.HitBox_Attack ? Color.Red : Color.Blue;
                renderer.DrawRectangle(m_hitBoxes[i].rect, color);
            }

            Rectangle rect = new Rectangle((int)Position.X, (int)Position.Y, 1, 1);
            renderer.DrawBox(rect, Color.Purple);
        }

        /// <summary>
        /// Only a selected object shows its collision shape. Every fixture draws the same
        /// CollisionBox: circles take their centre from the box's X/Y relative to the position and
        /// their radius from half the width, while other shapes shift the box by the rounded
        /// position, both adjusted by the camera.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            if ( Selected )
            {
                Renderer renderer = Renderer.Singleton;

                if (m_body != null)
                {
                    for (int i = 0; i < m_body.FixtureList.Count; ++i)
                    {
                        Rectangle rect = CollisionBox;

                        if (m_body.FixtureList[i].ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle)
                        {
                            Vector2 difference = new Vector2(rect.X, rect.Y) - Scene2d.Active.GameCamera.Position2D;
                            renderer.DrawCircle(Position2D + difference, rect.Width * 0.5f, Color.Red);
                        }
                        else
                        {
                            Vector2 offset = -Scene2d.Active.GameCamera.Position2D;
                            rect.X += (int)Math.Round(Position.X + offset.X);
                            rect.Y += (int)Math.Round(Position.Y + offset.Y);

                            renderer.DrawRectangle(rect, Color.Red);
                        }
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Copies each hit box of the current frame and moves it into world space: X is shifted by
        /// Position.X, and Y by Position.Y minus Position.Z, so height lifts the box. Example: a
        /// box at Y=-20 with Y=200 and Z=30 ends at Y=150. A flipped sprite then mirrors the box
        /// about the object's X. The list is left empty when there is no animator or it is not
        /// ready.
        /// </summary>
        public void UpdateActiveHitBoxes()
        {
            m_hitBoxes.Clear();

            if (Animator != null && Animator.Ready )
            {
                for (int i = 0; i < Animator.CurrentFrame.hitboxes.Count; ++i)
                {
                    m_hitBoxes.Add(new AnimatedObject2dData.HitBox(Animator.CurrentFrame.hitboxes[i]));

                    m_hitBoxes[i].rect.X += (int)Position.X;
                    m_hitBoxes[i].rect.Y += (int)(Position.Y - Position.Z);

                    if (Animator.HorizontalFlipped)
                    {
                        m_hitBoxes[i].rect = SyrirenMath.MirrorRect(m_hitBoxes[i].rect, (int)Position.X);
                    }
                }
            }
        }

        public override void PostCollision(FarseerPhysics.Dynamics.Fixture i_fixture, FarseerPhysics.Dynamics.Contacts.Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            // update position...
            Position2D = m_body.Position - m_vBodyOffset;
        }

        /// <summary>
        /// Returns the live list, which the next tick clears and refills.
        /// </summary>
        public override List<AnimatedObject2dData.HitBox> GetActiveHitBoxes()
        {
            return m_hitBoxes;
        }
    }
}
