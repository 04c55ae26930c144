/*
 * Turns a rectangle around the object's position into a Farseer fixture that records overlapping
 * objects without pushing them. OnCollision collects the other fixture's game object during the
 * physics step. Each Tick sends every collected object a Trigger message and then empties the
 * list. Init builds the body and Uninit destroys it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using Syriren.Engine;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Graphics;
using Syriren.Engine.Scene;

namespace Syriren.Game.Trigger
{
    public class Trigger : GameObject2d
    {
        /// <summary>
        /// Offset from Position2D; the default is a 20 by 20 box centred on the object.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle m_zone = new Rectangle(-10, -10, 20, 20);
        [Description("Zone to trigger")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [Category("Instance")]
        public Rectangle Zone
        {
            get
            {
                return m_zone;
            }
            set
            {
                m_zone = value;
            }
        }
        private Body m_body;
        private PolygonShape m_dynamicShape;

        /// <summary>
        /// Filled by OnCollision and drained every Tick; an object reported several times gets one
        /// message per entry.
        /// </summary>
        List<GameObject2d> m_actorsToTrigger = new List<GameObject2d>();

        public override void Init()
        {
            base.Init();

            CreateBody();
        }

        public override void Uninit()
        {
            base.Uninit();

            if (m_body != null)
            {
                Scene2d.Active.CollisionManager.DestroyBody(m_body);
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Drops objects that were collected but not yet sent a message.
            m_actorsToTrigger.Clear();
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            TriggerActors();
        }

        /// <summary>
        /// Zone is read only here, so editing it after Init does not change the body. Example: the
        /// default zone (-10, -10, 20, 20) gives half extents of 10 and 10 and a box centre of (0,
        /// 0) from the body position.
        /// </summary>
        public void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Dynamic, this);

            float iWidthPlus = Zone.Width * 0.5f;
            float iHeightPlus = Zone.Height * 0.5f;

            m_dynamicShape = new PolygonShape(1);
            m_dynamicShape.SetAsBox(iWidthPlus, iHeightPlus,
               new Vector2(Zone.X + iWidthPlus, Zone.Y + iHeightPlus), 0.0f);

            Fixture fix = m_body.CreateFixture(m_dynamicShape, this);
            fix.Friction = 0.000f;
            fix.Restitution = 0f;

            // Only fixtures in categories 7 or 13 make contacts with this zone.
            fix.CollisionCategories = Category.Cat11;
            fix.CollidesWith = Category.Cat7 | Category.Cat13;

            fix.OnCollision += new OnCollisionEventHandler(OnCollision);
        }

        bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Fixture B is the other object's fixture; one without a game object in UserData is
            // ignored.
            GameObject2d gameObject = (GameObject2d)i_fixtureB.UserData;
            if (gameObject != null)
            {
                m_actorsToTrigger.Add(gameObject);
            }
            
            // Returning false makes Farseer disable the contact, so the zone never resolves
            // collisions physically and only records them.
            return false;
        }

        private void TriggerActors()
        {
            foreach (GameObject2d actor in m_actorsToTrigger)
            {
                SendMessage(actor, (int)Syriren.Game.Actor.MessageType.Trigger, null);
            }
            m_actorsToTrigger.Clear();
        }

        public override string GetEditorTexture()
        {
            return "Editor\\Objects\\Trigger";
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                Renderer renderer = Renderer.Singleton;

                // Unlike WalkingNPC's zone, this one is relative to the object, so the position is
                // added before the camera is taken off.
                Vector2 offset = Position2D - Scene2d.Active.GameCamera.Position2D;
                Rectangle rc = Zone;
                rc.X += (int)offset.X;
                rc.Y += (int)offset.Y;
                renderer.DrawRectangle(rc, Color.Red);
            }
        }
    }
}
