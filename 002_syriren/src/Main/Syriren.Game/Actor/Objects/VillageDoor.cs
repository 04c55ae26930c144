/*
 * Runs a door actor with a dynamic physics box that reacts when the player touches it while moving
 * up and a target level is set. On that contact it sends the player a trigger message and moves
 * its state machine from StateIdle to StateOpen. StateOpen disables the body, plays a sound, waits
 * for the animation to finish and then switches context to the level named in GoToLevel. Reset and
 * RegainFocus put the door back in StateIdle, whose Enter step re-enables the body. CreateBody
 * must run before any of this, because it is the method that hooks up OnCollision.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using Syriren;
using Syriren.Engine;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Scene;
using Syriren.System.FSM;
using Syriren.System.Input;
using Syriren.Game.Controller;
using System.Xml.Serialization;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using System.ComponentModel;


namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// Village door that opens and transitions to another level
    /// </summary>
    public class VillageDoor : Actor2d
    {
        /// <summary>
        /// While this is empty, OnCollision ignores every contact, so the door never opens.
        /// </summary>
        private string m_sGotoLevel = "";

        [CategoryAttribute("Instance"),DescriptionAttribute("Level to transition to"),GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        public string GoToLevel
        {
            get
            {
                return m_sGotoLevel;
            }

            set
            {
                m_sGotoLevel        = value;
            }
        }

        PolygonShape m_dynamicShape;

        public override void Reset()
        {
            base.Reset();

            m_fsm.SetState(StateIdle);
        }

        public override void CreateBody()
        {
            // The body's user data is this door, and the fixture below gets the same user data.
            m_body = Scene2d.Active.CollisionManager.AddBody(this.Position2D, BodyType.Dynamic, this);

            // create a box for my collisions
            float halfWidth = CollisionBox.Width * 0.5f;
            float halfHeight = CollisionBox.Height * 0.5f;

            m_dynamicShape = new PolygonShape(1f);
            // SetAsBox takes half-extents and a local centre. For a CollisionBox at (0,0) sized
            // 32x48, the halves are 16 and 24, so the box is centred at (16,24) relative to the
            // body.
            m_dynamicShape.SetAsBox(halfWidth, halfHeight,
                                    new Vector2(CollisionBox.X + halfWidth, CollisionBox.Y + halfHeight), 0);

            Fixture fix = m_body.CreateFixture(m_dynamicShape, this);
            fix.Friction = 0f;      // slide, baby, slide	
            fix.Restitution = 0.0f; // bouncyness			
            // With these two masks, only fixtures in Cat7 create contacts with the door, so only
            // those contacts reach OnCollision.
            fix.CollisionCategories = Category.Cat11;
            fix.CollidesWith = Category.Cat7;

            // setup collision and hit callback
            fix.OnCollision += OnCollision;
        }

        private bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (GoToLevel != "")
            {
                // The cast expects the other fixture's user data to be a GameObject2d or null.
                GameObject2d gameObject = (GameObject2d)(i_fixtureB.UserData);

                if (gameObject != null && gameObject is TileActorPlayer)
                {
                    TileActorPlayer player = (TileActorPlayer)gameObject;

                    // A player touching the door while moving in any other direction does nothing.
                    if (player.Direction == TileActor.PlayerDirection.Up)
                    {
                        SendMessage(player, (int)MessageType.Trigger, null);

                        // The Enter step of StateOpen disables the body, so the contacts that
                        // follow cannot trigger the door again while it opens.
                        m_fsm.ChangeState(StateOpen);
                    }
                }
            }
            // In Farseer, returning false disables this contact, so the door never pushes the
            // player physically.
            return false;
        }



        public override void RegainFocus()
        {
            base.RegainFocus();

            // An inactive door keeps its current state.
            if (Active)
            {
                m_fsm.ChangeState(StateIdle);
                m_fsm.UpdateState();
            }
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // This animation index is swapped for 0 in StateOpen and restored here.
                        Animator.CurrentAnimation = 1;
                        BodyComponent.Enabled = true;
                        break;
                    }
            }
        }

        public void StateOpen(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = 0;
                        BodyComponent.Enabled = false;

                        AudioManager.Singleton.PlaySound((int)SoundIDs.VillageDoor);
                        
                        break;
                    }

                case FSM.StateStep.Update:
                    {
                        // Wait for the animation to finish, then transition to the new level
                        if (Animator.Finished)
                        {
                            // This check is polled on every Update step until the context switch
                            // takes over.
                            ContextManager.Singleton().SwitchToContext(GoToLevel, 1f, Color.Black, true);
                        }

                        break;
                    }

                case FSM.StateStep.Exit:
                    {
                        // Leaving the open state restores collisions, which lets the door trigger
                        // again.
                        BodyComponent.Enabled = true;
                        break;
                    }
            }
        }

    }
}
