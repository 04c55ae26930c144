/*
 * A falling collectible moves down at a fixed speed on a dynamic physics body that only collides
 * with category Cat2. Touching that category hands the pickup's type to the player's Paddle, plays
 * a sound and runs a pick-up animation before the pickup goes inactive. Its state machine runs
 * StateIdle, then StatePickedUp, then StateDead. It can also go straight from StateIdle to
 * StateDead when it leaves the screen or waits on a dead paddle. While a good pickup falls, it
 * draws sparkles from a pool of sixteen FX objects made once in Init and reused by toggling
 * Active. The type is stored as an enum but exposed as an int for the editor.
 */
using System;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.System.FSM;
using Syriren.Engine.Effects;
using PickupTypes = Syriren.Game.Actor.Pickups.PickupTypes;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Game.Actor;
using Syriren.System.Utilities;
using Syriren.Engine.Audio;
using FarseerPhysics.Collision.Shapes;

namespace Syriren.Game.Actor
{
    public class Pickup : Actor2d
    {
        #region Member Constants

        private const string PICKUP_SPARKLE_FX = "2d\\Animations\\FX\\Sparkle\\Sparkle";
        /// <summary>
        /// Sparkle interval ceiling in milliseconds; StateIdle draws each wait at random from 1 up
        /// to this value.
        /// </summary>
        private const float PICKUP_SPARKLE_TIMER_MS = 200f;
        private const int PICKUP_SPARKLE_POOL_SIZE = 16;
        private const float PICKUP_SPEED = 50f;

        /// <summary>
        /// Sparkle offsets are drawn from this rectangle relative to the pickup's position, so X
        /// spans roughly -8 to 8 and Y roughly -16 to 4.
        /// </summary>
        static readonly Rectangle PICKUP_SPARKLE_RANDOM_RANGE = new Rectangle(-8, -16, 16, 20);

        #endregion

        #region Private Members

        private PickupTypes.PickupType m_pickupType;
        private PolygonShape m_dynamicShape;
        /// <summary>
        /// Time left until the next sparkle attempt. Unlike the eyeball's timer, this one counts
        /// down in milliseconds.
        /// </summary>
        private float m_fLocalTimer;
        private FX[] m_sparkles = new FX[PICKUP_SPARKLE_POOL_SIZE];

        #endregion

        #region Constructors

        public Pickup()
        {

        }

        #endregion

        #region Public Properties

        [global::System.ComponentModel.Description("Type of pickup")]
        [global::System.ComponentModel.TypeConverter(typeof(EnumTypeConverter))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [global::System.ComponentModel.Category("Class")]
        [EnumTypeAttribute(typeof(PickupTypes.PickupType))]
        public int PickupType
        {
            get { return (int)m_pickupType; }
            set { m_pickupType = (PickupTypes.PickupType)value; }
        }

        #endregion

        #region Virtual Methods

        public override void Init()
        {
            base.Init();

            // The pool has to be filled here before any state runs, because Sparkle reads the
            // Active flag of every slot and would hit null entries otherwise.
            SpawnFX();
        }

        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        public override void Reset()
        {
            base.Reset();

            m_fsm.SetState(StateIdle);
        }

        private void SpawnFX()
        {
            for (int i = 0; i < PICKUP_SPARKLE_POOL_SIZE; i++)
            {
                // Each FX is given this pickup and the sparkle animation path, and starts inactive
                // so Sparkle can hand it out later.
                m_sparkles[i] = new FX(this, PICKUP_SPARKLE_FX);
                m_sparkles[i].ClassPriority = (int)PrioritySettings.Priority.OverPlayfield;
                m_sparkles[i].Active = false;
            }
        }

        private bool Sparkle()
        {
            // Scans for the first inactive slot. When all sixteen are busy it returns false and
            // the caller leaves its expired timer alone, so it retries on the next update.
            for (int i = 0; i < PICKUP_SPARKLE_POOL_SIZE; i++)
            {
                if (m_sparkles[i].Active == false)
                {
                    Vector2 vOffset = SyrirenMath.GetRandom(PICKUP_SPARKLE_RANDOM_RANGE);
                    Vector3 vPos = (Position + new Vector3(vOffset.X, vOffset.Y, 0));

                    m_sparkles[i].Active = true;
                    m_sparkles[i].Position = vPos;

                    return true;
                }
            }

            return false;
        }

        public override void Render()
        {
            base.Render();
        }

        #endregion

        #region Static Methods
        #endregion

        public override void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(this.Position2D, FarseerPhysics.Dynamics.BodyType.Dynamic, this);

            float fHalfWidth = CollisionBox.Width * 0.5f;
            float fHalfHeight = CollisionBox.Height * 0.5f;

            m_dynamicShape = new PolygonShape(1f);
            // The box is centred on the middle of CollisionBox. For example, a box at (-8, -12)
            // sized 16 by 24 gives half extents 8 and 12 and a centre of (0, 0).
            m_dynamicShape.SetAsBox(fHalfWidth, fHalfHeight, new Vector2(CollisionBox.X + fHalfWidth, CollisionBox.Y + fHalfHeight), 0f);

            var dynamicFixture = m_body.CreateFixture(m_dynamicShape, this);
            dynamicFixture.Friction = 0;
            dynamicFixture.Restitution = 0;
            dynamicFixture.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat6;
            dynamicFixture.CollidesWith = FarseerPhysics.Dynamics.Category.Cat2; // Paddle
        }

        public override void PostCollision(FarseerPhysics.Dynamics.Fixture i_fixture, FarseerPhysics.Dynamics.Contacts.Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            // Any contact reported here triggers the pickup, since the fixture only collides with
            // Cat2.
            DoPickup();
        }

        public virtual void DoPickup()
        {
            // The cast requires the current player to be a Paddle; any other type throws
            // InvalidCastException.
            Paddle paddle = (Paddle)GameInfo.Singleton.Player;
            paddle.DoPickup(m_pickupType);

            //Play the sound
            PlaySound();
            m_fsm.ChangeState(StatePickedUp);
        }

        private bool PaddleDead()
        {
            // Returns IsDead of the first Paddle found in the active scene's object list, and
            // false when there is none.
            foreach (Syriren.Engine.Graphics.Playfield.GameObjectLayer.GameObjectData go in Scene2d.Active.GameObject2dList)
            {
                if (go.m_gameObject is Paddle)
                {
                    Paddle p = (Paddle)go.m_gameObject;
                    return p.IsDead;
                }
            }

            return false;
        }
        
        private void PlaySound()
        {
            // FastBall and Fairy have no case here, so picking them up plays no sound.
            switch (m_pickupType)
            {
                case PickupTypes.PickupType.AmuletBlue:
                case PickupTypes.PickupType.AmuletGreen:
                case PickupTypes.PickupType.AmuletRed:
                case PickupTypes.PickupType.AmuletYellow:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupAmulet);
                    break;
                }
                case PickupTypes.PickupType.Coin:
                case PickupTypes.PickupType.Gem:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupCoin);
                    break;
                }
                case PickupTypes.PickupType.Key:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupKey);
                    break;
                }
                case PickupTypes.PickupType.Life:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupLife);
                    break;
                }
                case PickupTypes.PickupType.Potion:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupPotion);
                    break;
                }
                case PickupTypes.PickupType.Shrink:
                case PickupTypes.PickupType.Death:
                case PickupTypes.PickupType.Glue:
                case PickupTypes.PickupType.Steal:
                case PickupTypes.PickupType.DrainMagic:
                case PickupTypes.PickupType.NoDamage:
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PickupPenalty);
                    break;
                }
            }
        }

        /// <summary>
        /// Splits the types into good and bad. Only good ones sparkle while falling and count as
        /// lost when they leave the screen.
        /// </summary>
        private bool GoodPickup()
        {
            switch (m_pickupType)
            {
                case PickupTypes.PickupType.Coin:
                case PickupTypes.PickupType.Key:
                case PickupTypes.PickupType.Life:
                case PickupTypes.PickupType.Gem:
                case PickupTypes.PickupType.Potion:
                case PickupTypes.PickupType.AmuletBlue:
                case PickupTypes.PickupType.AmuletGreen:
                case PickupTypes.PickupType.AmuletRed:
                case PickupTypes.PickupType.AmuletYellow:
                    return true;
                case PickupTypes.PickupType.Shrink:
                case PickupTypes.PickupType.Death:
                case PickupTypes.PickupType.Glue:
                case PickupTypes.PickupType.FastBall:
                case PickupTypes.PickupType.Steal:
                case PickupTypes.PickupType.DrainMagic:
                case PickupTypes.PickupType.NoDamage:
                case PickupTypes.PickupType.Fairy:
                    return false;
            }

            // A type listed in neither group reaches Assert.Throw with a false condition, and
            // returns false if execution continues.
            Assert.Throw(false, "Did not specify if its a good or bad pickup");
            return false;
        }

        #region States

        public virtual void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    this.Active = true;
                    this.Animator.CurrentAnimation = 1;
                    // Sets the starting downward speed. The update step reapplies it each frame,
                    // so the fall does not depend on the physics keeping it.
                    m_body.LinearVelocity = new Vector2(0, PICKUP_SPEED);
                    m_fLocalTimer = SyrirenMath.GetRandom(1, (int)PICKUP_SPARKLE_TIMER_MS);
                    break;
                }
                case FSM.StateStep.Update:
                {
                    // Sparkles only appear while the pickup is still moving and is a good type, so
                    // a stopped pickup stops sparkling.
                    if (m_body.LinearVelocity.Y != 0 && GoodPickup())
                    {
                        if (m_fLocalTimer <= 0)
                        {
                            if (Sparkle())
                            {
                                m_fLocalTimer = SyrirenMath.GetRandom(1, (int)PICKUP_SPARKLE_TIMER_MS);
                            }
                        }
                        else
                        {
                            m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalMilliseconds;
                        }
                    }

                    // While the paddle lives, a pickup whose type value lies between Shrink and
                    // AmuletYellow inclusive stops once it reaches the paddle's default height,
                    // and its body is marked awake. Every other case is pushed down again at
                    // PICKUP_SPEED.
                    if (PaddleDead() == false &&
                        PickupType >= (int)PickupTypes.PickupType.Shrink &&
                        PickupType <= (int)PickupTypes.PickupType.AmuletYellow &&
                        Position.Y >= Paddle.PADDLE_DEFAULT_POS.Y)
                    {
                        m_body.Awake = true;
                        m_body.LinearVelocity = new Vector2(0, 0f);
                    }
                    else
                    {
                        //Keep it moving
                        m_body.LinearVelocity = new Vector2(0, PICKUP_SPEED);
                    }

                    // A pickup waiting at that height is discarded once the paddle dies.
                    if (m_body.LinearVelocity == Vector2.Zero && PaddleDead() == true)
                    {
                        m_fsm.SetState(StateDead);
                    }

                    // Leaving the screen ends the pickup; only good types add to the lost-pickup
                    // total.
                    if (IsVisibleOnScreen() == false)
                    {
                        //keep track of missed pickups
                        if (GoodPickup() == true)
                        {
                            GameInfo.Singleton.IncrementPickupsLost();
                        }

                        m_fsm.SetState(StateDead);
                    }

                    break;
                }
            }
        }

        public virtual void StatePickedUp(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    // The body is taken out of the simulation while animation 0 plays.
                    this.BodyComponent.Enabled = false;
                    this.Animator.CurrentAnimation = 0;
                    this.Animator.CycleOnLastFrame = true;
                    break;
                }
                case FSM.StateStep.Update:
                {
                    // StatePickedUp waits until the animator reports Finished before moving to
                    // StateDead.
                    if (this.Animator.Finished == true)
                    {
                        m_fsm.SetState(StateDead);
                    }
                    break;
                }
            }
        }

        public virtual void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                {
                    // Going inactive is the pickup's final step; no state here leaves StateDead.
                    this.Active = false;
                    break;
                }
            }
        }

        #endregion
    }
}
