/*
 * A brick that loses hearts to hits and breaks at zero HP. Hits come in two ways. A friendly
 * projectile reaches PostCollision, which calls DoHit for one heart; DoHit skips unbreakable
 * blocks and shielded hits from below before Character.DoHit takes hearts off. A Destroyed message
 * removes every remaining heart at once. The last heart sends the FSM to StateDead, which plays
 * the break animation and sound, may drop a pickup and messages the freed-child listeners and the
 * linked object; Character then deactivates the block when the animation ends.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Messaging;
using Syriren.Engine.Scene;
using Syriren.Game.Actor.Pickups;
using Syriren.System.FSM;
using Syriren.System.Helper;

namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// A brick. The ball's box fixture and friendly projectiles hit it; a Breakable block loses a heart
    /// per hit (2 with the strong ball), blinks, shows its damage and breaks at 0 HP: it may drop a
    /// pickup, it tells its ActivateLink object (a Door opens, anything else is triggered, e.g. the
    /// Evil Guard of a cage) and it leaves the scene. A cannonball destroys it at once (Destroyed).
    /// Animations: 0 intact, 1 breaking (played once), 2 + n after n + 1 hearts lost.
    /// </summary>
    public class Block : Character
    {
        private const int BLOCK_ANIM_IDLE = 0;
        private const int BLOCK_ANIM_BREAK = 1;
        /// <summary>
        /// First damaged animation. ShowDamage adds the hearts lost minus one, so a block with
        /// MaxHP 4 at 2 HP plays animation 3.
        /// </summary>
        private const int BLOCK_ANIM_DAMAGED = 2;
        private const int BLOCK_SFX_BREAK = (int)SoundIDs.BlockBreak;

        private bool m_bBreakable = true;
        private bool m_bShieldBlock = false;
        private bool m_bNeededForLevelEnd = true;
        /// <summary>
        /// -1 means no drop. Drop also ignores any value at or past the end of the pickup template
        /// table.
        /// </summary>
        private int m_iDropType = -1;
        /// <summary>
        /// Percent. Drop spawns the pickup only when SyrirenMath.GetRandom(1, 100) returns a value
        /// no greater than this, so 0 or less never drops.
        /// </summary>
        private int m_iDropChance = 100;
        private GameObjectLink m_activateLink = new GameObjectLink();
        private bool m_bRampart = false;
        private bool m_bIsCage = false;

        public Block()
            : base()
        {
        }

        #region Properties
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Hits take hearts off it (otherwise it is a wall)")]
        [Category("Class")]
        public bool Breakable
        {
            get { return m_bBreakable; }
            set { m_bBreakable = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Armoured on its lower face: hits from below do nothing")]
        [Category("Class")]
        public bool ShieldBlock
        {
            get { return m_bShieldBlock; }
            set { m_bShieldBlock = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("The level ends only once it is broken")]
        [Category("Class")]
        public bool NeededForLevelEnd
        {
            get { return m_bNeededForLevelEnd; }
            set { m_bNeededForLevelEnd = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [EnumType(typeof(PickupTypes.PickupType))]
        [TypeConverter(typeof(EnumTypeConverter))]
        [Description("Pickup dropped when broken (-1: none)")]
        [Category("Class")]
        public int DropType
        {
            get { return m_iDropType; }
            set { m_iDropType = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Chance in percent that the pickup drops")]
        [Category("Class")]
        public int DropChance
        {
            get { return m_iDropChance; }
            set { m_iDropChance = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [Description("Object told when the block breaks (a Door opens)")]
        [Category("Instance")]
        public GameObjectLink ActivateLink
        {
            get { return m_activateLink; }
            // A null link becomes an empty one, so ActivateLinkedObject can call GetLink without a
            // null check.
            set { m_activateLink = value ?? new GameObjectLink(); }
        }

        /// <summary>Bricks cast no shadow.</summary>
        protected override bool HasShadow
        {
            get { return false; }
        }

        /// <summary>The rampart under the paddle: its hearts are GameInfo.RampartHP; not needed for the level end.</summary>
        public bool Rampart
        {
            get { return m_bRampart; }
            set
            {
                m_bRampart = value;
                if (m_bRampart)
                {
                    // The hearts come from the shared GameInfo value, which DoHit and StateDead
                    // keep in step as the rampart is hit.
                    HP = GameInfo.Singleton.RampartHP;
                    // MaxHP is raised so MaxHP - HP in ShowDamage is not negative. For example,
                    // RampartHP 5 with MaxHP 3 gives MaxHP 5 and the intact animation.
                    if (HP > MaxHP)
                    {
                        MaxHP = HP;
                    }
                    ShowDamage();
                }
            }
        }

        /// <summary>The cage of a sacred child (set by its Evil Guard): breaking it frees the child.</summary>
        public bool IsCage
        {
            get { return m_bIsCage; }
            set { m_bIsCage = value; }
        }
        #endregion

        #region GameObject
        public override void Reset()
        {
            base.Reset();

            // base.Reset has already set HP back to MaxHP, so StateIdle's ShowDamage picks the
            // intact animation.
            Active = true;
            m_fsm.SetState(new FSM.State(StateIdle));
        }

        public override void CreateBody()
        {
            // A static body sits at the position itself; the collision box offset is applied to
            // the shape instead.
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Static, this);

            float halfWidth = CollisionBox.Width * 0.5f;
            float halfHeight = CollisionBox.Height * 0.5f;

            PolygonShape shape = new PolygonShape(1.0f);
            // SetAsBox takes half extents and a centre. For example, CollisionBox (0, 0, 32, 16)
            // gives centre (16, 8) with half extents 16 and 8, spanning the box relative to the
            // position.
            shape.SetAsBox(halfWidth, halfHeight, new Vector2(CollisionBox.X + halfWidth, CollisionBox.Y + halfHeight), 0.0f);

            Fixture fixture = m_body.CreateFixture(shape, this);
            fixture.Friction = 0.0f;
            fixture.Restitution = 0.0f;
            fixture.CollisionCategories = CollisionCategory.Brick;
            fixture.CollidesWith = CollisionCategory.BallBox | CollisionCategory.FriendlyProjectile | CollisionCategory.Enemy;
            fixture.OnCollision += OnCollision;
        }

        /// <summary>The ball hits it through Ball.SolveBlockHit; friendly projectiles hit it here.</summary>
        public override void PostCollision(Fixture i_fixture, Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            // Only fixtures in the friendly projectile category count here, and each such contact
            // asks DoHit for one heart.
            if (i_fixture != null && (i_fixture.CollisionCategories & CollisionCategory.FriendlyProjectile) != 0)
            {
                DoHit(null, i_contact, 1);
            }
        }

        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            base.ProcessMessage(i_sender, i_messageType, i_param);

            if (i_messageType == (int)MessageType.Destroyed)
            {
                // cannonball: broken at once
                if (Breakable && Active && !Dead && HP > 0)
                {
                    RemoveHearts(HP);
                }
            }
        }
        #endregion

        #region Hits
        public override void DoHit(Ball i_ball, Contact i_contact, int i_damage)
        {
            if (!Breakable)
            {
                return;
            }

            // A shielded block ignores hits whose contact normal points down from it. A null
            // contact, such as a beam hit, is never treated as coming from below.
            if (ShieldBlock && HitFromBelow(i_contact))
            {
                return;
            }

            // The HP snapshot shows whether base.DoHit took hearts. It takes none for an inactive
            // or dead block, for damage of 0 or less, or for a ball hit while NoDamage runs.
            int l_iHP = HP;
            base.DoHit(i_ball, i_contact, i_damage);

            if (HP != l_iHP)
            {
                if (Rampart)
                {
                    // The new HP is written back, so the rampart's hearts persist in GameInfo.
                    GameInfo.Singleton.RampartHP = HP;
                }
                // At 0 HP the block is dying, so no damaged animation is set over the break
                // animation.
                if (HP > 0)
                {
                    ShowDamage();
                }
            }
        }

        /// <summary>The contact normal, turned to point from this block to what hit it, points down.</summary>
        private bool HitFromBelow(Contact i_contact)
        {
            if (i_contact == null)
            {
                return false;
            }

            // The manifold normal belongs to fixture A. It is negated when this block is not A, so
            // it always points from the block towards what hit it.
            Vector2 l_vNormal = i_contact.Manifold.LocalNormal;
            if (i_contact.FixtureA == null || i_contact.FixtureA.Body == null || i_contact.FixtureA.Body.UserData != this)
            {
                l_vNormal = -l_vNormal;
            }

            return l_vNormal.Y > 0.0f;
        }

        private void ShowDamage()
        {
            // Example: MaxHP 3 and HP 1 give 2 hearts lost, so animation 2 + 2 - 1 = 3. With no
            // hearts lost, animation 0 plays.
            int l_iHeartsLost = MaxHP - HP;
            Animator.CurrentAnimation = (l_iHeartsLost > 0) ? BLOCK_ANIM_DAMAGED + l_iHeartsLost - 1 : BLOCK_ANIM_IDLE;
        }

        private void Drop()
        {
            // Both bounds of the template table are checked before the roll, so an out-of-range
            // DropType just drops nothing.
            if (m_iDropType >= 0 && m_iDropType < PickupTypes.m_pickupTemplates.Length
                && SyrirenMath.GetRandom(1, 100) <= m_iDropChance)
            {
                GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[m_iDropType], Position);
            }
        }

        private void ActivateLinkedObject()
        {
            GameObject2d l_target = m_activateLink.GetLink();
            if (l_target != null)
            {
                // A Door gets Open and any other object gets Trigger; an empty link sends nothing.
                SendMessage(l_target, (l_target is Door) ? (int)MessageType.Open : (int)MessageType.Trigger, null);
            }
        }
        #endregion

        #region States
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    ShowDamage();
                    break;
            }
        }

        public override void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // The base Enter runs first: it stops flashing, zeroes the velocity and disables the
            // body. The base Update deactivates the block once the break animation is finished.
            base.StateDead(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = BLOCK_ANIM_BREAK;
                    // The break animation plays once and holds its last frame; Animator.Finished
                    // then lets Character's StateDead end the death.
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound(BLOCK_SFX_BREAK);

                    if (Rampart)
                    {
                        // A broken rampart sets the shared hearts to 0 and drops no pickup.
                        GameInfo.Singleton.RampartHP = 0;
                    }
                    else
                    {
                        Drop();
                    }

                    if (IsCage)
                    {
                        // AIFreed is broadcast to every object, not only to the guard that set
                        // IsCage.
                        SendMessageAll((int)MessageType.AIFreed, null);
                    }

                    ActivateLinkedObject();
                    break;
            }
        }
        #endregion
    }
}
