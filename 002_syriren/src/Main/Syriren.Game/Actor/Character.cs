using System.ComponentModel;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Syriren.Engine;
using Syriren.Engine.Effects;
using Syriren.Engine.Scene;
using Syriren.System.FSM;

namespace Syriren.Game.Actor
{
    /// <summary>
    /// An actor with hit points: the enemies (AI), the bricks (Block) and the village's tile actors.
    /// A hit removes hearts (DoHit / RemoveHearts) and makes it flash; at 0 HP it goes to StateDead,
    /// plays its death and leaves the scene (Dead, inactive). It can show a shadow under it.
    /// The default body is a circle of diameter CollisionBox.Width centred at (CollisionBox.X, CollisionBox.Y)
    /// from the position, in the enemy category.
    /// </summary>
    public class Character : Actor2d
    {
        /// <summary>
        /// At 0.5 s of flashing with a blink every 0.05 s, the sprite toggles 10 times.
        /// </summary>
        private const float CHARACTER_FLASH_DURATION = 0.5f;
        private const float CHARACTER_FLASH_BLINK_DURATION = 0.05f;

        protected FX m_shadow;

        private int m_iHP = 1;
        private int m_iMaxHP = 1;
        private bool m_bDead = false;
        private bool m_bRemovedHeart = false;
        private bool m_bShowShadow = true;
        private float m_fFlashTimer = 0f;
        private string m_sShadowAnimation = "";

        public Character()
            : base()
        {
        }

        #region Properties
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Hit points (hearts)")]
        [Category("Class")]
        public int MaxHP
        {
            get { return m_iMaxHP; }
            set { m_iMaxHP = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Animation set of the shadow drawn under the character (none when empty)")]
        [Category("Class")]
        public string ShadowAnimation
        {
            get { return m_sShadowAnimation; }
            set { m_sShadowAnimation = value ?? ""; }
        }

        /// <summary>Hearts left (MaxHP after a Reset).</summary>
        public int HP
        {
            get { return m_iHP; }
            set { m_iHP = value; }
        }

        /// <summary>Set when the death is over (the character then leaves the scene).</summary>
        public bool Dead
        {
            get { return m_bDead; }
            set { m_bDead = value; }
        }

        /// <summary>Blinking after a hit; enemies ignore hits meanwhile.</summary>
        public bool Flashing
        {
            get { return m_fFlashTimer > 0f; }
        }

        /// <summary>A hit took hearts off during this tick (hurting hit spark and sound).</summary>
        public bool RemovedHeart
        {
            get { return m_bRemovedHeart; }
        }

        public bool ShowShadow
        {
            get { return m_bShowShadow; }
            set
            {
                m_bShowShadow = value;
                UpdateShadowVisibility();
            }
        }

        /// <summary>A cannonball goes through it (and hurts it) instead of bouncing.</summary>
        public virtual bool CanRunThrough
        {
            get { return true; }
        }

        /// <summary>The body stops colliding as soon as the death starts.</summary>
        public virtual bool DisableCollisionOnDeath
        {
            get { return true; }
        }

        /// <summary>Has a shadow FX (m_shadow, drawn when ShadowAnimation names an animation set).</summary>
        protected virtual bool HasShadow
        {
            get { return true; }
        }

        /// <summary>Losing the last heart goes straight to StateDead (bosses stage their own death).</summary>
        protected virtual bool DirectlyGoToDeathState
        {
            get { return true; }
        }

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;
                UpdateShadowVisibility();
            }
        }
        #endregion

        #region GameObject
        public override void Reset()
        {
            base.Reset();

            m_iHP = m_iMaxHP;
            m_bDead = false;
            m_bRemovedHeart = false;
            StopFlashing();

            SpawnShadow();
            // The field is set directly and the visibility is refreshed on the next line, which is
            // the same effect as the ShowShadow setter.
            m_bShowShadow = true;
            UpdateShadowVisibility();
        }

        public override void Tick(GameTime i_gameTime)
        {
            // This is cleared before anything else in the tick, so RemovedHeart stays true from a
            // hit until the next Tick begins.
            m_bRemovedHeart = false;

            base.Tick(i_gameTime);

            if (m_fFlashTimer > 0f)
            {
                m_fFlashTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fFlashTimer <= 0f)
                {
                    StopFlashing();
                }
                else
                {
                    // Example: at 0.47 s left, 0.47 / 0.05 = 9.4, which truncates to 9, an odd
                    // number, so the sprite is hidden. At 0.42 s it truncates to 8 and the sprite
                    // is visible.
                    Animator.Visible = ((int)(m_fFlashTimer / CHARACTER_FLASH_BLINK_DURATION) % 2) == 0;
                }
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            // The shadow is dropped here, so the next Reset makes SpawnShadow build a new one.
            if (m_shadow != null)
            {
                m_shadow.Stop();
                m_shadow = null;
            }
        }

        public override void CreateBody()
        {
            m_vBodyOffset = new Vector2(CollisionBox.X, CollisionBox.Y);
            // The body sits at the position plus the CollisionBox offset, so the circle below is
            // centred on the body origin.
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D + m_vBodyOffset, BodyType.Dynamic, this);

            CircleShape shape = new CircleShape(CollisionBox.Width * 0.5f, 1.0f);
            Fixture fixture = m_body.CreateFixture(shape, this);
            fixture.Friction = 0.0f;
            fixture.Restitution = 0.0f;
            fixture.CollisionCategories = CollisionCategory.Enemy;
            fixture.CollidesWith = CollisionCategory.Level | CollisionCategory.Paddle | CollisionCategory.Brick
                | CollisionCategory.FriendlyProjectile | CollisionCategory.BallRound;
            fixture.OnCollision += OnCollision;
        }
        #endregion

        #region Hits
        /// <summary>
        /// Hit by a ball (i_ball), a friendly projectile, a cannonball or the children's beam (null ball).
        /// While the NoDamage curse runs, the ball does no damage.
        /// </summary>
        public virtual void DoHit(Ball i_ball, Contact i_contact, int i_damage)
        {
            // Hits are ignored while inactive, dead, or at 0 HP, and for zero or negative damage.
            if (!Active || m_bDead || m_iHP <= 0 || i_damage <= 0)
            {
                return;
            }

            // NoDamage blocks only ball hits. Hits with a null ball still hurt.
            if (i_ball != null && GameInfo.Singleton.NoDamage > 0.0f)
            {
                return;
            }

            // Only a hit the character survives makes it flash. A lethal hit goes to the death
            // with no flash.
            if (!RemoveHearts(i_damage))
            {
                m_fFlashTimer = CHARACTER_FLASH_DURATION;
            }
        }

        /// <summary>
        /// Takes i_iHearts hearts off; true when none is left (then StateDead follows, unless the
        /// character stages its own death).
        /// </summary>
        public virtual bool RemoveHearts(int i_iHearts)
        {
            // Zero or negative hearts leave HP alone but still run the death check, so a character
            // at 0 HP returns true.
            if (i_iHearts > 0)
            {
                m_bRemovedHeart = true;
                // The comparison keeps the subtraction from wrapping. With HP 3, 1 heart gives 2,
                // and 5 hearts give 0.
                m_iHP = (i_iHearts >= m_iHP) ? 0 : m_iHP - i_iHearts;
            }

            if (m_iHP <= 0)
            {
                m_iHP = 0;
                // When this is false, the subclass must start its own death. True is still
                // returned.
                if (DirectlyGoToDeathState)
                {
                    m_fsm.ChangeState(new FSM.State(StateDead));
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Contact filter of the body's fixture (i_fixtureA is this character's); false cancels the contact.
        /// </summary>
        public virtual bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, Contact i_contact)
        {
            return true;
        }
        #endregion

        #region States
        /// <summary>
        /// The death: the body stops colliding (DisableCollisionOnDeath); once the animation a subclass
        /// plays on Enter is finished, the character is Dead and leaves the scene.
        /// </summary>
        public virtual void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_iHP = 0;
                    StopFlashing();
                    if (m_body != null)
                    {
                        m_body.LinearVelocity = Vector2.Zero;
                        if (DisableCollisionOnDeath)
                        {
                            m_body.Enabled = false;
                        }
                    }
                    break;

                case FSM.StateStep.Update:
                    // A character with no ready animator leaves right away. The Active test makes
                    // this happen only once.
                    if ((Animator.Finished || !Animator.Ready) && Active)
                    {
                        m_bDead = true;
                        Active = false;
                    }
                    break;

                case FSM.StateStep.Exit:
                    break;
            }
        }
        #endregion

        private void StopFlashing()
        {
            m_fFlashTimer = 0f;
            Animator.Visible = true;
        }

        private void SpawnShadow()
        {
            // An existing shadow is reused, and a new one is made only when there is none or the
            // old one is disposed.
            if (HasShadow && (m_shadow == null || m_shadow.Disposed))
            {
                m_shadow = new FX(this, m_sShadowAnimation, Vector3.Zero, true, false, false);
                m_shadow.InstancePriority = (int)PrioritySettings.Priority.Bottom;
            }
        }

        private void UpdateShadowVisibility()
        {
            if (m_shadow != null)
            {
                // The shadow is hidden while the character is inactive or while the shadow's
                // animator is not ready.
                m_shadow.Visible = m_bShowShadow && base.Active && m_shadow.Animator.Ready;
            }
        }
    }
}
