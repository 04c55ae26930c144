/*
 * Runs the player's paddle actor: it moves the paddle sideways from controller input between
 * limits found by raycasts, serves the pooled balls, spends the shared magic pool on spells, and
 * applies pickups and hostile projectiles. Behaviour is driven by an FSM. Reset picks an intro or
 * a serve state, the serve state hands over to Idle once balls are thrown, and Idle moves the
 * paddle, handles magic and checks for lost balls, which leads back to serving or on to game over.
 * Ball code calls Bounce and BlobBall on contact, and each bounce opens a short window in which
 * UpdateMagic turns a button press into an epic spell on that ball. Lives, magic, coins and owned
 * powerups live in the GameInfo singleton, which this class both reads and writes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Effects;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Messaging;
using Syriren.Engine.Scene;
using Syriren.Engine.System;
using Syriren.Engine.System.Achievements;
using Syriren.Game;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Actor.Pickups;
using Syriren.Game.Actor.Projectiles;
using Syriren.Game.Controller;
using Syriren.Game.Data;
using Syriren.Game.HUD;
using Syriren.Game.Menu.Control;
using Syriren.System;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren.System.Input;
using Syriren.System.Utilities;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Syriren.Game.Actor.Enemy;
using LevelType = Syriren.Engine.Scene.Scene2d.LevelType;

namespace Syriren.Game.Actor
{
    /// <summary>
    /// Paddle class.
    /// </summary>
    public class Paddle : Actor2d 
    {
        /// <summary>
        /// Coarse state mirrored alongside the FSM so that other methods (Death, IsDead, the
        /// HideBalls handler) can test it cheaply. Only StateThrowBall and StateDeath set it, and
        /// their Exit steps put it back to Unhandled.
        /// </summary>
        enum PaddleState
        {
            Unhandled,
            Dead,
            ThrowBall
        }

        /// <summary>
        /// Base position of the wind spell effect. UseMagic adds the mean Y of the deflected balls
        /// to it, so only its X is used as given.
        /// </summary>
        public static readonly Vector3 PADDLE_WIND_FX_POS = new Vector3(108, 0, 0);
        public static readonly Vector3 PADDLE_DEFAULT_POS = new Vector3(144, 196, 0);

        /// <summary>
        /// Clamp for the horizontal input speed while glued, in units per second, because UpdatePos
        /// multiplies the input by elapsed seconds. With the default GlueFactor of 0.5, the glued
        /// paddle moves at most 120 units per second.
        /// </summary>
        private const float PADDLE_MAX_SPEED_WHEN_GLUED = 240.0f;

        /// <summary>
        /// Launch angles in degrees, indexed by the current frame of the aim indicator animation.
        /// They sweep from -66 to 66 in steps of 12 and back to -54, so the indicator must have
        /// exactly as many frames (22) or the lookup in StateThrowBall goes out of range.
        /// </summary>
        private readonly int[] PADDLE_LAUNCH_DIRECTIONS = { -66, -54, -42, -30, -18, -6, 6, 18, 30, 42, 54, 66, 54, 42, 30, 18, 6, -6, -18, -30, -42, -54 };
        /// <summary>
        /// Spawn offsets for the three serve balls relative to the paddle. Index 0 is centred and
        /// indices 1 and 2 sit 10 units to the left and right. SpawnBalls and StateThrowBall pair
        /// index i with ball i.
        /// </summary>
        private static readonly Vector3[] PADDLE_BALL_OFFSET = { new Vector3(0, -7, 0), new Vector3(-10, -7, 0), new Vector3(10, -7, 0) };
        /// <summary>
        /// Multiball throw directions, paired by index with PADDLE_BALL_OFFSET: the centre ball
        /// goes straight toward negative Y, and the side balls angle outward by the same amount.
        /// StatePlaceBall also uses index 0.
        /// </summary>
        private static readonly Vector2[] PADDLE_BALL_DIRECTIONS = { new Vector2(0.0f, -1.0f), new Vector2(-0.25f, -0.75f), new Vector2(0.25f, -0.75f) };

        private const string PADDLE_BALL_DIRECTION = "2d\\Animations\\FX\\BallDirection\\Balldirection";
        private const string PADDLE_WIND_FX = "2d\\Animations\\FX\\Wind\\Wind";
        private const string PADDLE_CANNON_FX = "2d\\Animations\\FX\\Cannonball\\Cannonball";
        private const string PADDLE_FIREBALL_FX = "2d\\Animations\\FX\\FireballStart\\Fireballstart";
        private const string PADDLE_CHILDBEAM_FX = "2d\\Animations\\FX\\ChildrenBeam\\Childrenbeam";
        private const int PADDLE_CHILD_BEAM_WIDTH = 24;
        private const int PADDLE_CHILD_BEAM_DAMAGE = 3;
        private const int PADDLE_FIREBALL_POOL_SIZE = 5;
        private const string PADDLE_FIREBALL_TEMPLATE = "2d\\Actor2d\\Projectiles\\Fireball";
        private static readonly Vector3 PADDLE_FIREBALL_OFFSET = new Vector3(0, -24, 0);
        private const string PADDLE_RAMPART_TEMPLATE = "2d\\Actor2d\\Enemy\\Blocks\\Destructible\\Rampart";
        private static readonly Vector3 PADDLE_RAMPART_POS = new Vector3(144, 212, 0);
        private const string PADDLE_BALL_TEMPLATE = "2d\\Actor2d\\Ball";
        private const string PADDLE_FX_DRAINMAGIC = "2d\\Animations\\FX\\DrainMagic\\Drainmagic";
        private const string PADDLE_FX_STEAL = "2d\\Animations\\FX\\Steal\\Steal";
        private const string PADDLE_FX_GLUE_SPLASH = "2d\\Animations\\FX\\Glue\\Glue";
        /// <summary>
        /// Bump parameters used by Bounce. The render offset is pushed 2 units along +Y, then
        /// accelerated along -Y, capped at -400, until UpdatePaddleBouncePos snaps it back to zero.
        /// </summary>
        private static readonly Vector3 PADDLE_BUMP_OFFSET = new Vector3(0, 2, 0);
        private static readonly Vector3 PADDLE_BUMP_ACCELERATION = new Vector3(0, -1000, 0);
        private static readonly Vector3 PADDLE_BUMP_MAX_SPEED = new Vector3(0, -400, 0);
        /// <summary>
        /// Length of two time windows in seconds. One is how long a magic press waits for a ball to
        /// bounce before falling back to a quick spell. The other is how long after a bounce a
        /// press still counts as epic.
        /// </summary>
        private const float PADDLE_USE_EPIC_MAGIC_DELAY = 0.25f;
        /// <summary>
        /// A live ball within this distance of the paddle and moving toward larger Y makes a magic
        /// press wait instead of casting at once.
        /// </summary>
        private const float PADDLE_RANGE_TO_IGNORE_EPIC_MAGIC = 20.0f;
        private const float PADDLE_LONG_SIZE = 40.0f;
        private const float PADDLE_SHRUNK_SIZE = 24.0f;
        private const float PADDLE_NODAMAGE_DURATION = 15.0f;
        /// <summary>
        /// Despite the name, Glue stores this in m_fGlued as a count of swipes. UpdatePos removes
        /// one per qualifying alternate-direction swipe, and nothing here reduces it over time.
        /// </summary>
        private const float PADDLE_GLUED_DURATION = 10.0f;
        /// <summary>
        /// Only referenced here. No shown code reads it.
        /// </summary>
        private const float PADDLE_SHAKE_GLUE_OFFSET = 1.0f;
        /// <summary>
        /// Maximum gap in seconds between opposite swipes for the second one to count against the
        /// glue.
        /// </summary>
        private const float PADDLE_GLUE_SWIPE_DELAY = 0.2f;
        /// <summary>
        /// Bounce threshold for the no-kill helper. When a ball reaches this many paddle hits
        /// without hurting anything, the next bounce refills 10 magic and restarts that ball's
        /// count.
        /// </summary>
        private const int PADDLE_NOKILL_HELPER_BOUNCE_NB = 9;
        private const float PADDLE_NOKILL_HELPER_MAGIC_REFILL = 10.0f;
        private const float PADDLE_FIREBALL_DELAY = 2.0f;
        private const int PADDLE_NB_MULTIBALL = 3;
        private const float PADDLE_THROWBALL_DELAY = 5.0f;
        private const int PADDLE_GLUE_SPLASH_POOL_SIZE = 4;

        /// <summary>
        /// Controller of player 0, taken in Init. Movement, throwing, magic buttons and rumble all
        /// go through it.
        /// </summary>
        protected MainController m_controller;
        private bool m_bShouldShowPlaceBall = true;
        /// <summary>
        /// Set to 5 by HasStuckBall and cleared when stuck balls are thrown. No shown code counts
        /// it down.
        /// </summary>
        private float m_fStuckBallTimer = 0.0f;
        private bool m_bShouldShrink = false;
        private bool m_bLongWand = false;
        private bool m_bShrunk = false;
        private bool m_bMagnetic = false;
        private bool m_bMagicTypeA = true;
        /// <summary>
        /// True once any ball has hit the paddle since the last Reset. The HideBalls handler reads
        /// it for the Telekinesis achievement.
        /// </summary>
        private bool m_bOneBallBounced = false;
        /// <summary>
        /// Consecutive slime deaths since the last paddle contact. Bounce and BlobBall clear it
        /// directly, which skips the achievement check in SlimesKilledInARow.
        /// </summary>
        private int m_iSlimesKilledInARow = 0;
        /// <summary>
        /// Remaining glue swipes. A value above zero means the paddle is glued: speed is scaled and
        /// clamped, and swipes are counted.
        /// </summary>
        private float m_fGlued;
        /// <summary>
        /// Multiplier on paddle speed while glued. It is exposed as a class property through
        /// GlueFactor, so it can be set per template.
        /// </summary>
        private float m_fGlueFactor = 0.5f;
        /// <summary>
        /// Ball that most recently started a paddle bump. While it is non-null, a pending magic
        /// press becomes an epic spell on this ball. UpdateMagic clears it once the window ends,
        /// and UseMagic clears it after any cast attempt.
        /// </summary>
        private Ball m_lastBallBounced = null;
        /// <summary>
        /// Countdown started by a magic press. While positive, the spell waits for a bounce. When
        /// it reaches zero without one, the quick spell is cast.
        /// </summary>
        private float m_pressedMagicTimer = 0.0f;
        /// <summary>
        /// Countdown of the post-bounce window, started at 0.25 s by Bounce and run down by
        /// UpdateMagic.
        /// </summary>
        private float m_ballTimerToInfuse = 0.0f;
        /// <summary>
        /// Visual-only vertical bump added to AnimationOffset. It does not move the physics body.
        /// </summary>
        private Vector3Displacement m_vBumpOffset = new Vector3Displacement();
        private PolygonShape m_dynamicShape;
        private PolygonShape m_dynamicBlobShape;
        private Fixture m_blobFixture;
        private FixedLineJoint m_joint;
        private AnimatedObject2d m_ballDirection = new AnimatedObject2d();
        /// <summary>
        /// Horizontal extent, in paddle-local units, of balls stuck to the paddle by BlobBall. It
        /// widens the movement limits in UpdatePos and the blob fixture. Starting from
        /// Rectangle.Empty, it always includes x = 0.
        /// </summary>
        private Rectangle m_blobRect = Rectangle.Empty;
        private FX m_childBeamFX = null;
        private List<Ball> m_balls = new List<Ball>();
        private FX m_cannonballFX = null;
        private FX m_windFX = null;
        private FX m_stealFX = null;
        private FX m_drainMagicFX = null;
        /// <summary>
        /// Pool of glue splash effects. UpdatePos reuses the first inactive one, so at most four
        /// can play at once and further swipes show no splash.
        /// </summary>
        private FX[] m_glueSplashFX = new FX[PADDLE_GLUE_SPLASH_POOL_SIZE];
        /// <summary>
        /// Fireball pool created in SpawnProjectiles. ShootFireball reuses the first dead entry, so
        /// at most five fireballs exist at a time.
        /// </summary>
        private Projectile[] m_fireballs = new Projectile[PADDLE_FIREBALL_POOL_SIZE];
        private GlueFX m_glue;
        private float m_fGlueSwipeTimer = 0.0f;
        private bool m_bSwipeGoingRight;

        /// <summary>
        /// Horizontal limits of the playfield at the paddle's height, found by GetLimits. They
        /// default to 0 and 300 when no block is hit.
        /// </summary>
        private int m_iLeftSide = 0;
        private int m_iRightSide = 0;

        public Paddle() { }

        /// <summary>
        /// Reports the collision box width. SetPaddleAnimationAndSize resizes the physics fixture
        /// itself rather than this box.
        /// </summary>
        public float Size
        {
            get { return CollisionBox.Width; }
        }

        /// <summary>
        /// The bump displacement is added here so the sprite dips and springs back while the body
        /// stays on its line.
        /// </summary>
        public override Vector3 AnimationOffset
        {
            get { return base.AnimationOffset + m_vBumpOffset.Position; }
        }

        /// <summary>
        /// Editor-facing class property backing m_fGlueFactor.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [global::System.ComponentModel.Description("Speed reduction factor when glued")]
        [global::System.ComponentModel.Category("Class")]
        protected float GlueFactor
        {
            get { return m_fGlueFactor; }
            set { m_fGlueFactor = value; }
        }

        /// <summary>
        /// Starts as Unhandled. Reset also puts it back to Unhandled before choosing a start state.
        /// </summary>
        PaddleState m_currentState = PaddleState.Unhandled;

        /// <summary>
        /// LongWand and Shrunk exclude each other: setting either one to true clears the other,
        /// while setting one to false leaves the other alone.
        /// </summary>
        public bool LongWand
        {
            get { return m_bLongWand; }
            set 
            {
                m_bLongWand = value;
                if (m_bLongWand)
                    m_bShrunk = false; 
            }
        }

        public bool ShouldShowPlaceBall
        {
            get { return m_bShouldShowPlaceBall; }
        }

        public bool IsDead
        {
            get { return m_currentState == PaddleState.Dead; }
        }

        public List<Ball> Balls
        {
            get { return m_balls; }
        }

        public bool Magnetic
        {
            get { return m_bMagnetic; }
            set { m_bMagnetic = value; }
        }

        public bool Shrunk
        {
            get { return m_bShrunk; }
            set
            {
                m_bShrunk = value;
                if (m_bShrunk) 
                    m_bLongWand = false; 
            }
        }

        /// <summary>
        /// Setter that checks the streak. When the count reaches 5 it unlocks SlimeMasher and
        /// restarts from 0. For example, five SlimeDeath messages in a row without a paddle contact
        /// unlock it once.
        /// </summary>
        private int SlimesKilledInARow
        {
            get { return m_iSlimesKilledInARow; }
            set { m_iSlimesKilledInARow = value;
            if (m_iSlimesKilledInARow >= 5)
            {
                m_iSlimesKilledInARow = 0;
                AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.SlimeMasher);
            }
            }
        }

        /// <summary>
        /// Registers for the three messages handled in ProcessMessage, places the paddle at its
        /// default spot and takes player 0's controller.
        /// </summary>
        public override void Init()
        {
            LinkMessage((int)MessageType.StartChildBeam);
            LinkMessage((int)MessageType.SlimeDeath);
            LinkMessage((int)MessageType.HideBalls);
            // Position must be set before GetLimits, because the raycasts start from the paddle's
            // current position.
            Position = PADDLE_DEFAULT_POS;
            m_controller = GameInfo.Singleton.Players[0].m_controller;
            m_ballDirection.AnimationSetPath = PADDLE_BALL_DIRECTION;
            m_ballDirection.Visible = false;
            // Done once here rather than per frame, so the limits depend on the blocks present in
            // the active scene at Init time.
            GetLimits();
            base.Init();
        }

        /// <summary>
        /// Removes the horizontal joint from the collision manager and drops the reference, so a
        /// second call does nothing.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            if (m_joint != null)
            {
                Scene2d.Active.CollisionManager.RemoveJoint(m_joint);                
                m_joint = null;
            }
        }

        /// <summary>
        /// Forces a fresh serve and runs one update of that state at once instead of waiting for
        /// the next tick.
        /// </summary>
        public override void RegainFocus()
        {
            base.RegainFocus();
            m_fsm.ChangeState(StateThrowBall);
            m_fsm.UpdateState();
        }

        /// <summary>
        /// Restarts the paddle for a new attempt: it clears magic, glue and streak state, respawns
        /// the rampart, ball pool, fireball pool and effects, then picks the opening state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_ballDirection.Visible = false;
            m_ballDirection.SetPosition(Position + PADDLE_BALL_OFFSET[0]);
            m_bOneBallBounced = false;
            m_iSlimesKilledInARow = 0;
            m_lastBallBounced = null;
            m_pressedMagicTimer = 0.0f;
            m_ballTimerToInfuse = 0.0f;
            m_fGlued = 0.0f;
            m_fGlueSwipeTimer = 0.0f;
            m_bShouldShowPlaceBall = false;
            // Cleared so that Death is not blocked by a stale ThrowBall value before the FSM
            // enters its first state.
            m_currentState = PaddleState.Unhandled;
            // Invulnerability time left. StateIdle counts it down and the NoDamage pickup sets it
            // to 15 seconds.
            GameInfo.Singleton.NoDamage = 0;
            SpawnRampart();
            SpawnBalls();
            SpawnProjectiles();
            SpawnFX();

            // The warp-in intro plays only on level 0, off the sacred child path, and outside
            // SacredPlace levels. Every other case goes straight to serving.
            if ((GameInfo.Singleton.CurrentLevel == 0) &&
                !GameInfo.Singleton.OnSacredChildPath &&
                (Scene2d.Active.TypeOfLevel != (int)LevelType.SacredPlace))
            {
                m_fsm.SetState(StateWaitForIntro);
            }
            else
            {
                m_fsm.SetState(StateThrowBall);
            }

            WizorbHUD _hud = Scene2d.Active.HUD as WizorbHUD;
            if (_hud != null)
            {
                _hud.Magic.State = MagicHelper.MagicType.PaddleStart; 
            }
        }

        /// <summary>
        /// Per-frame work shared by every state. It runs before the FSM step in base.Tick.
        /// </summary>
        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);
            // The body is constrained by the line joint and moved by writing Position in
            // UpdatePos, so any velocity picked up from contacts is discarded each frame.
            BodyComponent.LinearVelocity = Vector2.Zero;

            m_ballDirection.Tick(i_gameTime);
            m_ballDirection.SetPosition(Position + PADDLE_BALL_OFFSET[0]);

            // Also advances the bump displacement, and hides the wind and cannonball effects once
            // their one-shot animations end.
            UpdatePaddleBouncePos(i_gameTime);
            if (m_windFX.Visible && m_windFX.Animator.Finished)
            {
                m_windFX.Visible = false;
            }
            if (m_cannonballFX.Visible && m_cannonballFX.Animator.Finished)
            {
                m_cannonballFX.Visible = false;
            }
        }

        /// <summary>
        /// Finds the nearest Block fixtures to the left and right of the paddle along its row. In
        /// Farseer, returning the hit fraction clips the ray so later reports can only be closer,
        /// and returning -1 ignores the fixture. The final values are therefore the closest block
        /// edges.
        /// </summary>
        private void GetLimits()
        {
            m_iLeftSide = 0;
            m_iRightSide = 300;

            // Both rays start at the paddle position. The first runs to x = 0 and the second to
            // the screen width.
            Vector2 v1 = this.Position2D, v2 = this.Position2D;
            v2.X = 0;

            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
            {
                if ((fixture.CollisionCategories & CollisionCategory.Block) != 0)
                {
                    // One unit is added on the left so the limit lies just inside the wall. The
                    // right limit keeps the truncated hit X.
                    m_iLeftSide = (int)point.X + 1;
                    return fraction;
                }

                return -1;
            }, v1, v2);

            // Reuses v2 with only X changed, so the second ray stays on the paddle's row.
            v2.X = Constants.GAME_SCREENSIZE.X;

            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
            {
                if ((fixture.CollisionCategories & CollisionCategory.Block) != 0)
                {
                    m_iRightSide = (int)point.X;
                    return fraction;
                }

                return -1;
            }, v1, v2);
        }
        
        /// <summary>
        /// Advances the visual bump and snaps it to rest once it passes zero toward negative Y. A
        /// zero Y is how Bounce knows that no bump is in progress.
        /// </summary>
        private void UpdatePaddleBouncePos(GameTime i_gameTime)
        {
            m_vBumpOffset.Tick(i_gameTime);

            // Zeroing speed and acceleration together with position stops the bump from
            // overshooting upward on later ticks.
            if (m_vBumpOffset.Position.Y < 0)
            {
                m_vBumpOffset.Position = Vector3.Zero;
                m_vBumpOffset.Acceleration = Vector3.Zero;
                m_vBumpOffset.Speed = Vector3.Zero;
            }
        }

        /// <summary>
        /// Render the Paddle and it's sub-objects
        /// </summary>
        public override void Render()
        {
            // The aim indicator is drawn at the paddle's own priority, after the paddle.
            base.Render();
            m_ballDirection.Render(GetRenderPriority());
        }

        /// <summary>
        /// Applies hostile projectiles that touched the paddle. Glue acts directly, while the other
        /// three reuse the pickup effects, so, for example, a shrink projectile on an already
        /// shrunk paddle kills it.
        /// </summary>
        public override void PostCollision(Fixture i_fixture, FarseerPhysics.Dynamics.Contacts.Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            Category categories = i_fixture.CollisionCategories;

            // The fixture's body is expected to carry the Projectile as UserData. The cast throws
            // if some other object uses the Projectile category.
            if ((categories & CollisionCategory.Projectile) != 0)
            {
                Body _body = i_fixture.Body;
                Projectile _projectile = (Projectile)_body.UserData;

                if (_projectile.ProjectileType == (int)Projectile.ProjectileTypes.Glue)
                {
                    Glue();
                }
                else if (_projectile.ProjectileType == (int)Projectile.ProjectileTypes.ShrinkPaddle)
                {
                    DoPickup(PickupTypes.PickupType.Shrink);
                }
                else if (_projectile.ProjectileType == (int)Projectile.ProjectileTypes.Steal)
                {
                    DoPickup(PickupTypes.PickupType.DrainMagic);
                }
                else if (_projectile.ProjectileType == (int)Projectile.ProjectileTypes.DeathBall)
                {
                    DoPickup(PickupTypes.PickupType.Death);
                }
            }
        }

        /// <summary>
        /// Builds the dynamic body with two fixtures in a fixed order: index 0 is the paddle box
        /// and index 1 is the blob box. SetPaddleAnimationAndSize, BlobBall and UnBlob reach them
        /// by those indices.
        /// </summary>
        public override void CreateBody()
        {
            // create the physical body for the actor
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Dynamic, this);

            // The box is offset to the collision box centre, so CollisionBox.X and Y are treated
            // as the top-left corner relative to the body origin.
            float halfWidth = CollisionBox.Width * 0.5f;
            float halfHeight = CollisionBox.Height * 0.5f;

            // create fixture for paddle
            m_dynamicShape = new PolygonShape(1);
            // This shape is resized later by SetPaddleAnimationAndSize when the paddle grows or
            // shrinks.
            m_dynamicShape.SetAsBox(halfWidth, halfHeight, new Vector2(CollisionBox.X + halfWidth, CollisionBox.Y + halfHeight), 0.0f);

            Fixture _fixture = m_body.CreateFixture(m_dynamicShape, this);
            _fixture.Friction = 0.0f;
            _fixture.Restitution = 0.0f;
            _fixture.CollisionCategories = CollisionCategory.Paddle;
            // The paddle fixture ignores magnet fields. Cannonballs and walls are filtered per
            // contact in OnCollision instead.
            _fixture.CollidesWith &= ~CollisionCategory.MagnetField;
            // OnCollision is attached to the paddle fixture only. The blob fixture keeps default
            // contact handling.
            _fixture.OnCollision += new OnCollisionEventHandler(OnCollision);

            // create  joint for paddle 
            m_joint = new FarseerPhysics.Dynamics.Joints.FixedLineJoint(m_body, m_body.Position, new Vector2(1, 0));
            // The FixedLineJoint restricts the body to the horizontal axis through its starting
            // point, so only X changes. Uninit removes it.
            Scene2d.Active.CollisionManager.AddJoint(m_joint);

            // The blob fixture starts as a 1×1 box at the origin. BlobBall widens it to cover
            // stuck balls, and UnBlob shrinks it back.
            m_dynamicBlobShape = new PolygonShape(1);
            m_dynamicBlobShape.SetAsBox(1, 1, new Vector2(0, 0), 0.0f);
            m_blobFixture = m_body.CreateFixture(m_dynamicBlobShape, this);
            m_blobFixture.Friction = 0.0f;
            m_blobFixture.Restitution = 0.0f;
            // Colliding only with blocks lets stuck balls be stopped by walls through this fixture
            // without hitting other balls or projectiles.
            m_blobFixture.CollisionCategories = CollisionCategory.BlobBall;
            m_blobFixture.CollidesWith = CollisionCategory.Block;
        }

        /// <summary>
        /// In Farseer, returning false from this handler disables the contact, so cannonballs pass
        /// through the paddle and walls do not push it. Every other category collides normally.
        /// </summary>
        private bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            Category _category = i_fixtureB.CollisionCategories;
            if ((_category & CollisionCategory.Cannonball) != 0)
            {
                return false;
            }
            if ((_category & CollisionCategory.Wall) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When ball bounces off paddle
        /// </summary>
        public void Bounce(Ball i_ball)
        {
            // Called by a ball on paddle contact. It resets the ball's loop timer, updates the
            // no-kill helper count and, when no bump is running, starts a bump, rumbles and opens
            // the epic magic window for this ball.
            m_bOneBallBounced = true;
            m_iSlimesKilledInARow = 0;
            i_ball.InfiniteLoopTimer = 0;
            i_ball.NBHitsWithoutHurtingForFragile += 1;
            // Helper cycle: for example, a ball at 8 hits becomes 9 and calls WillRefillMagic as a
            // warning. The next bounce sees 9, which meets the threshold, so it restarts at 0 and
            // adds 10 magic.
            if (i_ball.NBHitsWithoutHurting >= PADDLE_NOKILL_HELPER_BOUNCE_NB)
            {
                i_ball.NBHitsWithoutHurting = 0;
                AudioManager.Singleton.PlaySound((int)SoundIDs.PaddleMagicRefill);
                GameInfo.Singleton.Magic += PADDLE_NOKILL_HELPER_MAGIC_REFILL;
            }
            else
            {
                i_ball.NBHitsWithoutHurting++;
                if (i_ball.NBHitsWithoutHurting >= PADDLE_NOKILL_HELPER_BOUNCE_NB)
                    i_ball.WillRefillMagic(); //We show that to the player so he knows he is close to the bounce limit
            }

            // A new bump only starts from rest. Bounces during a running bump skip the rumble and
            // sound, and do not update m_lastBallBounced.
            if (m_vBumpOffset.Position.Y == 0.0f)
            {
                m_vBumpOffset.Acceleration = PADDLE_BUMP_ACCELERATION;
                m_vBumpOffset.Speed = Vector3.Zero;
                m_vBumpOffset.MaxSpeed = PADDLE_BUMP_MAX_SPEED;
                m_vBumpOffset.Position += PADDLE_BUMP_OFFSET;

                InputManager.Singleton.SetRumble(m_controller.GetControllerType(), 0.15f, 0.4f);

                m_lastBallBounced = i_ball;
                m_ballTimerToInfuse = PADDLE_USE_EPIC_MAGIC_DELAY;
                AudioManager.Singleton.PlaySound((int)SoundIDs.PaddleBounce);
            }
        }

        /// <summary>
        /// Applies a pickup's effect. Most cases change GameInfo counters, and some trigger paddle
        /// state changes or effects. Unknown types fail through Assert.Throw.
        /// </summary>
        public void DoPickup(PickupTypes.PickupType l_pickupType)
        {
            switch (l_pickupType)
            {
                case PickupTypes.PickupType.Coin:
                    {
                        GameInfo.Singleton.Coins += 1;
                        GameInfo.Singleton.Score += 1;
                    }
                    break;
                case PickupTypes.PickupType.Gem:
                    {
                        GameInfo.Singleton.Coins += 10;
                        GameInfo.Singleton.Score += 10;
                    }
                    break;
                case PickupTypes.PickupType.Potion:
                    {
                        GameInfo.Singleton.Magic += 20;
                    }
                    break;
                case PickupTypes.PickupType.Shrink:
                    {
                        // A second shrink while already shrunk kills the paddle. Otherwise the
                        // shrink is only queued and applied on the next state update.
                        if (Shrunk)
                        {
                            DoPickup(PickupTypes.PickupType.Death);
                        }
                        else
                        {
                            Shrink();
                        }
                    }
                    break;
                case PickupTypes.PickupType.Death:
                    {
                        Death();
                    }
                    break;
                case PickupTypes.PickupType.Glue:
                    {
                        Glue();
                    }
                    break;
                // Speeds up every Ball in the scene's object list, not only the paddle's own pool.
                case PickupTypes.PickupType.FastBall:
                    {
                        foreach (GameObjectLayer.GameObjectData data in Scene2d.Active.GameObject2dList)
                        {
                            Ball _ball = data.m_gameObject as Ball;
                            if (_ball != null)
                            {
                                _ball.FastBall();
                            }
                        }
                    }
                    break;
                case PickupTypes.PickupType.Steal:
                    {
                        // The steal and drain effects are started by setting Active. SpawnFX
                        // creates them inactive.
                        GameInfo.Singleton.Coins -= 25;
                        m_stealFX.Active = true;
                    }
                    break;
                case PickupTypes.PickupType.DrainMagic:
                    {
                        GameInfo.Singleton.Magic -= 20;
                        m_drainMagicFX.Active = true;
                    }
                    break;
                case PickupTypes.PickupType.NoDamage:
                    {
                        GameInfo.Singleton.NoDamage = PADDLE_NODAMAGE_DURATION;
                    }
                    break;
                case PickupTypes.PickupType.Key:
                    {
                        GameInfo.Singleton.Keys += 1;
                    }
                    break;
                case PickupTypes.PickupType.Life:
                    {
                        GameInfo.Singleton.Lives += 1;
                    }
                    break;
                case PickupTypes.PickupType.AmuletBlue:
                case PickupTypes.PickupType.AmuletGreen:
                case PickupTypes.PickupType.AmuletRed:
                case PickupTypes.PickupType.AmuletYellow:
                    {
                        // Maps the four amulet types to indices 0 to 3 by their distance from
                        // AmuletBlue. This relies on the four values being consecutive after
                        // AmuletBlue in the enum and on the save array having room for them.
                        GameInfo.Singleton.Save.m_amuletPickedUp[(int)l_pickupType - (int)PickupTypes.PickupType.AmuletBlue] = true;
                    }
                    break;
                // Any pickup type without a case here, including ones added to the enum later,
                // reaches this assertion.
                default:
                    {
                        Assert.Throw(false, String.Format("DoPickup not implemented for pickup type {0}", (int)l_pickupType));
                    }
                    break;
            }
        }

        /// <summary>
        /// Process messages linked to this actor
        /// </summary>
        /// <param name="i_sender"></param>
        /// <param name="i_messageType"></param>
        /// <param name="i_param"></param>
        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            // The base class handles its messages first, then the three messages linked in Init.
            base.ProcessMessage(i_sender, i_messageType, i_param);

            switch ((MessageType)i_messageType)
            {
                // Goes through the property so the five-in-a-row achievement is checked.
                case MessageType.SlimeDeath:
                    SlimesKilledInARow++;
                    break;
                case MessageType.StartChildBeam:
                    m_fsm.ChangeState(StateChildBeam);
                    break;
                case MessageType.HideBalls:
                    // If the balls are hidden before any ball touched the paddle since Reset,
                    // Telekinesis is unlocked, except in SacredPlace levels.
                    if (!m_bOneBallBounced)
                    {
                        if (Scene2d.Active.TypeOfLevel != (int)LevelType.SacredPlace)
                        {
                            AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.Telekinesis);
                        }
                    }
                    // A dead paddle keeps its death state so its animation and lost-ball handling
                    // can finish. Otherwise the paddle drops to Idle.
                    if (m_currentState != PaddleState.Dead)
                    {
                        m_fsm.ChangeState(StateIdle);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Deals 3 damage to every Character whose fixture overlaps a 24-unit-wide column, from the
        /// top of the world (Y = 0) down to the paddle's Y.
        /// </summary>
        private void DoChildDamage()
        {
            AABB _boundingArea;
            // PADDLE_CHILD_BEAM_WIDTH >> 1 is 12, so the column spans Position.X - 12 to
            // Position.X + 12.
            _boundingArea.LowerBound = new Vector2(Position.X - (PADDLE_CHILD_BEAM_WIDTH >> 1), 0);
            _boundingArea.UpperBound = new Vector2(Position.X + (PADDLE_CHILD_BEAM_WIDTH >> 1), Position.Y);

            // Returning true keeps the query going so that all overlapping fixtures are visited.
            Scene2d.Active.CollisionManager.CollisionWorld.QueryAABB(fixture =>
            {
                if (fixture.Body.UserData is Character)
                {
                    Character _character = (Character)fixture.Body.UserData;
                    _character.DoHit(null, null, PADDLE_CHILD_BEAM_DAMAGE);
                }
                return true;
            }, ref _boundingArea);
        }

        /// <summary>
        /// Moves the paddle horizontally from stick input. Glue scales and clamps the speed and
        /// counts back-and-forth swipes, and the result is clamped so the paddle, and any balls
        /// stuck to it, stay between the side limits.
        /// </summary>
        private void UpdatePos(GameTime i_gameTime)
        {
            Vector2 _direction = m_controller.GetDirection(true);
            // The vertical component is dropped; only X drives movement. X is used as a speed in
            // units per second.
            _direction.Y = 0;
            float _speed = 1.0f;

            bool _swipedToRight;
            int _index;

            // While glued, speed is scaled by GlueFactor. For example, an input of 400 is clamped
            // to 240 and scaled by 0.5, giving 120 units per second, which is 2 units in a 1/60 s
            // frame.
            if (m_fGlued > 0.0f)
            {
                _speed *= m_fGlueFactor;
                // Only inputs stronger than 1 unit per second count as swipes, so a resting stick
                // cannot wear the glue off.
                if (Math.Abs(_direction.X) > 1)
                {
                    _swipedToRight = _direction.X > 0;

                    // A swipe counts only if the previous one was in the other direction and less
                    // than 0.2 s ago. A same-direction or late swipe only restarts the timer, so
                    // the paddle has to be shaken left and right quickly.
                    if ((m_fGlueSwipeTimer > 0.0f) && (_swipedToRight != m_bSwipeGoingRight))
                    {
                        m_fGlued -= 1;
                        if (m_fGlued <= 0.0f)
                        {
                            m_glue.Visible = false;
                            SetPaddleAnimationAndSize();
                        }

                        // Plays a splash from the first idle pool entry, choosing the animation by
                        // paddle size and flipping it to match the swipe direction.
                        for (_index = 0; _index < PADDLE_GLUE_SPLASH_POOL_SIZE; _index++)
                        {
                            if (!m_glueSplashFX[_index].Active)
                            {
                                m_glueSplashFX[_index].Reset();
                                if (LongWand)
                                {
                                    m_glueSplashFX[_index].Animator.CurrentAnimation = 2;
                                }
                                else if (Shrunk)
                                {
                                    m_glueSplashFX[_index].Animator.CurrentAnimation = 1;
                                }
                                else
                                {
                                    m_glueSplashFX[_index].Animator.CurrentAnimation = 0;
                                }
                                m_glueSplashFX[_index].Animator.HorizontalFlipped = (_direction.X < 0.0f);
                                m_glueSplashFX[_index].Position = Position;
                                break;
                            }
                        }
                    }
                    else
                    {
                        m_fGlueSwipeTimer = PADDLE_GLUE_SWIPE_DELAY;
                    }
                    m_bSwipeGoingRight = _swipedToRight;
                }

                // The clamp comes after the swipe test, so strong swipes still register even
                // though the movement itself is limited.
                _direction.X = SyrirenMath.ClampValue(_direction.X, -PADDLE_MAX_SPEED_WHEN_GLUED, PADDLE_MAX_SPEED_WHEN_GLUED);
            }

            // The swipe timer runs down every update, glued or not.
            if (m_fGlueSwipeTimer > 0.0f)
            {
                m_fGlueSwipeTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
            }

            // The half-width follows the current size mode rather than the fixture, so the paddle
            // edge stops at the wall for long and shrunk paddles too.
            if (m_body != null)
            {
                float _fSize = CollisionBox.Width;

                if (LongWand)
                {
                    _fSize = PADDLE_LONG_SIZE;
                }
                else if (Shrunk)
                {
                    _fSize = PADDLE_SHRUNK_SIZE;
                }

                float _fHalfSize = _fSize * 0.5f;
                // Stuck balls can reach beyond the paddle edge. Their blob extent widens the
                // margin, so the outermost ball, not the paddle, meets the wall.
                int iLeft = (int)Math.Min(-_fHalfSize, m_blobRect.X);
                int iRight = (int)Math.Max(_fHalfSize, m_blobRect.X + m_blobRect.Width);
                // For example, with a 32-wide paddle, no blob and walls at 8 and 280, X is clamped
                // to the range 24 to 264.
                float fXPos = SyrirenMath.ClampValue(Position.X +
                    _direction.X * _speed * (float)i_gameTime.ElapsedGameTime.TotalSeconds,
                        m_iLeftSide - iLeft, m_iRightSide - iRight);
                Position = new Vector3(fXPos, Position.Y, Position.Z);
            }
        }

        /// <summary>
        /// Ignored while serving and during the end sequence. Otherwise it switches to StateDeath,
        /// which plays the death animation and then handles the lost balls.
        /// </summary>
        public void Death()
        {
            if ((m_currentState != PaddleState.ThrowBall) && !GameInfo.Singleton.EndSequence)
            {
                m_fsm.ChangeState(StateDeath);
            }
        }

        /// <summary>
        /// Starts the glue with 10 swipes to clear, restarts swipe detection, shows the glue
        /// overlay and refreshes the animation and fixture size.
        /// </summary>
        public void Glue()
        {
            m_fGlued = PADDLE_GLUED_DURATION;
            m_fGlueSwipeTimer = 0.0f;
            m_glue.Visible = true;
            SetPaddleAnimationAndSize();
        }

        /// <summary>
        /// When hit by shrink projectile
        /// </summary>
        public void Shrink()
        {
            // Only queues the shrink. StateThrowBall, StateIdle and StatePlaceBall apply it at the
            // start of their next update through DoShrink.
            m_bShouldShrink = true;
        }

        /// <summary>
        /// When shrink actually happends 
        /// </summary>
        /// <param name="i_bShrink"></param>
        private void DoShrink(bool i_bShrink)
        {
            // Clears the queued request, sets the size mode and rebuilds the animation and
            // fixture. Shrinking also removes the saved long wand, so the next serve does not
            // restore it.
            m_bShouldShrink = false;

            if (Shrunk != i_bShrink)
            {
                Shrunk = i_bShrink;
            }

            // Only the save flag is cleared here. Setting Shrunk has already cleared the live
            // LongWand.
            if (i_bShrink)
            {
                GameInfo.Singleton.Save.m_bHasLongWand = false;
            }

            SetPaddleAnimationAndSize();
        }

        /// <summary>
        /// Picks one of six animations from size mode (long, shrunk or normal) and magnet state,
        /// then resizes fixture 0 to 40, 24 or the collision box width. Long takes priority if both
        /// flags were somehow set.
        /// </summary>
        private void SetPaddleAnimationAndSize()
        {
            float _size = 0;

            if (LongWand)
            {
                if (Magnetic)
                {
                    Animator.CurrentAnimation = 6;
                }
                else
                {
                    Animator.CurrentAnimation = 4;
                }
                _size = PADDLE_LONG_SIZE;
            }
            else if (Shrunk)
            {
                if (Magnetic)
                {
                    Animator.CurrentAnimation = 3;
                }
                else
                {
                    Animator.CurrentAnimation = 1;
                }
                _size = PADDLE_SHRUNK_SIZE;
            }
            else
            {
                if (Magnetic)
                {
                    Animator.CurrentAnimation = 5;
                }
                else
                {
                    Animator.CurrentAnimation = 2;
                }
                _size = CollisionBox.Width;
            }

            // Before CreateBody there is no body, so only the animation changes. The box is
            // rebuilt around the collision box centre, which keeps growth symmetric.
            if (m_body != null)
            {
                float halfWidth = _size * 0.5f;
                float halfHeight = CollisionBox.Height * 0.5f;

                // Index 0 is the paddle fixture created first in CreateBody.
                PolygonShape _shape = (PolygonShape)m_body.FixtureList[0].Shape;

                _shape.SetAsBox(halfWidth, halfHeight, new Vector2(CollisionBox.Center.X, CollisionBox.Center.Y), 0.0f);
            }
        }

        /// <summary>
        /// Adds a destructible rampart block under the paddle on Mountain and Ice levels, but only
        /// while the rampart still has hit points in GameInfo.
        /// </summary>
        private void SpawnRampart()
        {
            if (GameInfo.Singleton.RampartHP > 0)
            {
                if ((Scene2d.Active.TypeOfLevel == (int)LevelType.Mountain) ||
                    (Scene2d.Active.TypeOfLevel == (int)LevelType.Ice))
                {
                    Block _block = (Block)GameObjectSpawner.Spawn(PADDLE_RAMPART_TEMPLATE, PADDLE_RAMPART_POS);
                    _block.Rampart = true;
                }
            }
        }

        /// <summary>
        /// Fills the pool with three inactive balls at their serve offsets. StateThrowBall later
        /// activates one or all three, depending on the multiball powerup.
        /// </summary>
        private void SpawnBalls()
        {
            m_balls.Clear();
            for (int _index = 0; _index < PADDLE_NB_MULTIBALL; _index++)
            {
                Ball _ball = (Ball)GameObjectSpawner.Spawn(PADDLE_BALL_TEMPLATE, Position + PADDLE_BALL_OFFSET[_index]);
                m_balls.Add(_ball);
                _ball.Active = false;
            }
        }

        /// <summary>
        /// Called when a ball sticks to the paddle. It widens m_blobRect to cover the ball's
        /// collision box in paddle-local X and reshapes the blob fixture to match, so stuck balls
        /// collide with blocks and limit movement.
        /// </summary>
        public void BlobBall(Ball i_ball)
        {
            m_bOneBallBounced = true;
            m_iSlimesKilledInARow = 0;
            i_ball.InfiniteLoopTimer = 0;

            // The ball's offset from the paddle is added to its collision box X to get the box
            // edges in paddle coordinates.
            Vector3 _offset = i_ball.Position - Position;

            //farseer X,Y => rect X,Y
            float X1 = _offset.X + i_ball.CollisionBox.X;
            // For example, starting from an empty rect, a ball 12 units left with a box from -3
            // and width 6 gives X1 = -15 and X2 = -9. The rect becomes X = -15, Width = 15, and
            // its right edge stays at 0.
            float X2 = X1 + i_ball.CollisionBox.Width;
            if (m_blobRect.X > X1)
            {
                m_blobRect.Width += (int)Math.Abs(X1 - m_blobRect.X);
                m_blobRect.X = (int)X1;
            }
            // This grows the right edge only. Both checks together make the rect the union of its
            // old extent and the new ball.
            if ((m_blobRect.X + m_blobRect.Width) < X2)
            {
                m_blobRect.Width += (int)(X2 - (m_blobRect.Width + m_blobRect.X));
            }

            // Index 1 is the blob fixture. Its half-width uses integer division (Width 15 gives 7)
            // and its half-height is fixed at 2, centred on the rect.
            PolygonShape _shape = (PolygonShape)m_body.FixtureList[1].Shape;

            _shape.SetAsBox(m_blobRect.Width / 2, 2, new Vector2(m_blobRect.Center.X, m_blobRect.Center.Y), 0.0f);
        }

        /// <summary>
        /// Returns the blob fixture to its 1×1 box at the origin and clears the extent, so movement
        /// limits fall back to the paddle's own width.
        /// </summary>
        private void UnBlob()
        {
            m_blobRect = Rectangle.Empty;

            PolygonShape _shape = (PolygonShape)m_body.FixtureList[1].Shape;

            _shape.SetAsBox(1, 1, new Vector2(0, 0), 0.0f);
        }

        /// <summary>
        /// Pre-spawns the five fireballs above the paddle, heading toward negative Y and inactive,
        /// so that casting reuses them instead of spawning new ones.
        /// </summary>
        private void SpawnProjectiles()
        {
            for (int _index = 0; _index < PADDLE_FIREBALL_POOL_SIZE; _index++)
            {
                m_fireballs[_index] = Projectile.Spawn(PADDLE_FIREBALL_TEMPLATE, Position + PADDLE_FIREBALL_OFFSET, new Vector2(0f, -1f), true);
                m_fireballs[_index].Active = false;
            }
        }

        /// <summary>
        /// Relaunches the first dead fireball from the paddle. It returns false when all five are
        /// still in flight, and UseMagic then does not charge for the spell.
        /// </summary>
        private bool ShootFireball()
        {
            for (int _index = 0; _index < PADDLE_FIREBALL_POOL_SIZE; _index++)
            {
                if (m_fireballs[_index].Dead)
                {
                    m_fireballs[_index].Reset();
                    m_fireballs[_index].Position = Position + PADDLE_FIREBALL_OFFSET;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recreates the paddle's effects on each Reset. The beam, wind and cannonball effects are
        /// stopped before being replaced. The steal, drain and splash effects start inactive and
        /// are triggered through Active.
        /// </summary>
        private void SpawnFX()
        {
            // The glue overlay is rebuilt hidden, matching Reset clearing m_fGlued.
            m_glue = new GlueFX(this);
            m_glue.Visible = false;

            if (m_childBeamFX != null)
            {
                m_childBeamFX.Stop();
                m_childBeamFX = null;
            }
            m_childBeamFX = new FX(this, PADDLE_CHILDBEAM_FX, Vector3.Zero, true, true, false);
            m_childBeamFX.Visible = false;

            if (m_windFX != null)
            {
                m_windFX.Stop();
                m_windFX = null;
            }
            m_windFX = new FX(this, PADDLE_WIND_FX, Vector3.Zero, false, true, false);
            m_windFX.Visible = false;
            m_windFX.Position = PADDLE_WIND_FX_POS;

            if (m_cannonballFX != null)
            {
                m_cannonballFX.Stop();
                m_cannonballFX = null;
            }
            m_cannonballFX = new FX(this, PADDLE_CANNON_FX, Vector3.Zero, false, true, false);
            m_cannonballFX.Visible = false;

            m_stealFX = new FX(this, PADDLE_FX_STEAL, Vector3.Zero, true, false, true);
            m_stealFX.Active = false;

            m_drainMagicFX = new FX(this, PADDLE_FX_DRAINMAGIC, Vector3.Zero, true, false, true);
            m_drainMagicFX.Active = false;

            // Fills the splash pool used by UpdatePos.
            for (int _index = 0; _index < PADDLE_GLUE_SPLASH_POOL_SIZE; _index++)
            {
                m_glueSplashFX[_index] = new FX(this, PADDLE_FX_GLUE_SPLASH, Vector3.Zero, false, false, true);
                m_glueSplashFX[_index].Active = false;
            }
        }

        /// <summary>
        /// Handles the loss of the last ball: it broadcasts LoseBall and rumbles strongly. Returns
        /// true after spending a life, or false when no lives are left.
        /// </summary>
        public bool LostBall()
        {
            SendMessageAll((int)MessageType.LoseBall, null);
            InputManager.Singleton.SetRumble(m_controller.GetControllerType(), 0.5f, 0.6f);

            // For example, with 1 life the life is spent (leaving 0) and the call returns true.
            // The next loss at 0 returns false and HandleLostBalls moves to game over.
            if (GameInfo.Singleton.Lives > 0)
            {
                GameInfo _gameInfo = GameInfo.Singleton;
                _gameInfo.HasLongWand = false;
                _gameInfo.HasMagnet = false;
                _gameInfo.HasStrongball = false;
                _gameInfo.HasSlowBall = false;
                _gameInfo.HasMultiball = false;
                _gameInfo.NoDamage = 0;
                _gameInfo.Lives -= 1;
                return true;
            }
            else
            {
                // Stops scrolling before the caller moves to game over.
                SendMessageAll((int)MessageType.StopScrolling, null);
                return false;
            }
        }

        public void ThrowBall()
        {
            m_fsm.ChangeState(StateThrowBall);
        }

        /// <summary>
        /// True only when every pooled ball is dead and the end sequence is not running. An empty
        /// pool counts as all lost.
        /// </summary>
        private bool AllBallsLost()
        {
            if (GameInfo.Singleton.EndSequence)
            {
                return false;
            }
            for (int _index = 0; _index < m_balls.Count; _index++)
            {
                if (!m_balls[_index].IsDead)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks for a live ball within 20 units that is moving toward larger Y, the direction of
        /// the paddle from the balls it serves. Such a ball makes a magic press wait for the
        /// bounce.
        /// </summary>
        private bool HasBallInRangeGoingTowards()
        {
            for (int _index = 0; _index < m_balls.Count; _index++)
            {
                float distance = (Position - m_balls[_index].Position).Length();
                // The distance uses full 3D positions, including Z.
                if (!m_balls[_index].IsDead && (m_balls[_index].BodyComponent.LinearVelocity.Y > 0) && distance <= PADDLE_RANGE_TO_IGNORE_EPIC_MAGIC)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any pooled ball is linked to this paddle, that is, resting on it. It also arms
        /// the stuck timer when that timer is not already positive.
        /// </summary>
        private bool HasStuckBall()
        {
            for (int _index = 0; _index < m_balls.Count; _index++)
            {
                if (m_balls[_index].Link == this)
                {
                    if (m_fStuckBallTimer <= 0.0f)
                    {
                        m_fStuckBallTimer = PADDLE_THROWBALL_DELAY;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Magnet pulls balls only when no magic press is waiting. Otherwise the pending spell gets
        /// the bounce.
        /// </summary>
        public bool ShouldMagnetBall()
        {
            return (Magnetic && (m_pressedMagicTimer <= 0.0f));
        }

        /// <summary>
        /// In SacredPlace levels, unlocks NoBubbleWrap when no Bubble in the scene is popped. It
        /// returns early on the first popped bubble found.
        /// </summary>
        private void AchievementTestNoBubbleWrap()
        {
            if (Scene2d.Active.TypeOfLevel == (int)LevelType.SacredPlace)
            {
                foreach (GameObjectLayer.GameObjectData data in Scene2d.Active.GameObject2dList)
                {
                    if (data.m_gameObject is Bubble)
                    {
                        Bubble bubble = (Bubble)data.m_gameObject;
                        if (bubble.IsPopped)
                        {
                            return;
                        }
                    }
                }
                AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.NoBubbleWrap);
            }
        }

        /// <summary>
        /// When player presses B or Y with the ball on the paddle bounce
        /// </summary>
        /// <param name="i_gameTime"></param>
        private void UpdateMagic(GameTime i_gameTime)
        {
            // Runs each Idle update. Stuck balls take priority and only the throw button works.
            // Otherwise a magic press either casts a quick spell at once or waits up to 0.25 s for
            // a bounce, which turns it into an epic spell on the bounced ball. For example,
            // pressing A with a ball 15 units away and falling waits; a bounce 0.1 s later casts
            // cannonball, and no bounce casts a fireball.
            WizorbHUD _hud = Scene2d.Active.HUD as WizorbHUD;
            if (HasStuckBall())
            {
                if (m_controller.ThrowBall())
                {
                    for (int _index = 0; _index < m_balls.Count; _index++)
                    {
                        if (m_balls[_index].Link == this)
                        {
                            m_balls[_index].Throw(Vector2.Zero);
                        }
                    }
                    UnBlob();
                    m_fStuckBallTimer = 0.0f;
                }
                m_lastBallBounced = null;
                m_ballTimerToInfuse = 0.0f;
                m_pressedMagicTimer = 0.0f;
                if (_hud != null)
                {
                    _hud.Magic.State = MagicHelper.MagicType.PaddleStart; 
                }
                return;
            }

            // Closes the post-bounce window after 0.25 s, so a press made later than that no
            // longer counts as epic.
            if (m_lastBallBounced != null)
            {
                m_ballTimerToInfuse -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                if (m_ballTimerToInfuse <= 0)
                {
                    m_ballTimerToInfuse = 0;
                    m_lastBallBounced = null;
                }
            }

            // Evaluated once so that both buttons and the HUD state see the same answer this
            // frame.
            bool _ballInRangeGoingTowards = HasBallInRangeGoingTowards();
            // Only one press can be pending. While the timer runs, new presses are not read.
            // Button A takes precedence over B when both are pressed.
            if (m_pressedMagicTimer <= 0.0f)
            {
                if (m_controller.UseMagicA())
                {
                    m_bMagicTypeA = true;
                    // Wait to cast epic spells to let the ball bounce
                    m_pressedMagicTimer = PADDLE_USE_EPIC_MAGIC_DELAY;
                    // If nothing can bounce soon, the quick spell fires immediately. UseMagic then
                    // resets the timer, so the 0.25 s wait set just above does not apply.
                    if ((m_lastBallBounced == null) && !_ballInRangeGoingTowards)
                    {
                        UseMagic(false);
                    }
                }
                else if (m_controller.UseMagicB())
                {
                    m_bMagicTypeA = false;
                    // Wait to cast epic spells to let the ball bounce
                    m_pressedMagicTimer = PADDLE_USE_EPIC_MAGIC_DELAY;
                    if ((m_lastBallBounced == null) && !_ballInRangeGoingTowards)
                    {
                        UseMagic(false);
                    }
                }
            }
            else
            {
                // A pending press resolves on the update its timer expires (quick spell) or on the
                // first update where a bounce has been recorded (epic spell).
                m_pressedMagicTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (m_pressedMagicTimer <= 0.0f)
                {
                    UseMagic(false);
                }
                else if (m_lastBallBounced != null)
                {
                    // Also covers a bounce that happened just before the press: m_lastBallBounced
                    // is already set, so the next update casts the epic spell.
                    UseMagic(true);
                }
            }

            // The HUD shows close-range mode while an epic spell is possible, and quick-cast mode
            // otherwise.
            if (_ballInRangeGoingTowards || (m_lastBallBounced != null))
            {
                if (_hud != null)
                {
                    _hud.Magic.State = MagicHelper.MagicType.CloseRange; 
                }
            }
            else
            {
                if (_hud != null)
                {
                    _hud.Magic.State = MagicHelper.MagicType.QuickCast; 
                }
            }
        }

        /// <summary>
        /// Magic A = fireball / cannonball, Magic B = wind / control the ball
        /// </summary>
        /// <param name="i_bEpicMagic"></param>
        private void UseMagic(bool i_bEpicMagic)
        {
            // Casts the chosen spell if magic suffices. Epic A makes the bounced ball a
            // cannonball, epic B gives the player control of it, quick A shoots a fireball and
            // quick B pulls every ball toward the paddle. It ends by clearing the pending press
            // and bounced ball, even when nothing was cast.
            GameInfo _gameInfo = GameInfo.Singleton;

            if (i_bEpicMagic)
            {
                if (m_bMagicTypeA)
                {
                    // A ball that is already a cannonball is not charged again.
                    if ((_gameInfo.Magic >= GlobalGameSettings.MAGIC_CANNONBALL_COST) && (!m_lastBallBounced.Cannonball))
                    {
                        _gameInfo.Magic -= GlobalGameSettings.MAGIC_CANNONBALL_COST;
                        m_cannonballFX.Animator.CurrentAnimation = 0;
                        m_cannonballFX.Animator.SetPosition(Position);
                        m_lastBallBounced.Cannonball = true;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.SpellCannonball);
                    }
                }
                else
                {
                    // The cost constant used here is MAGIC_WING_COST.
                    if (_gameInfo.Magic >= GlobalGameSettings.MAGIC_WING_COST)
                    {
                        _gameInfo.Magic -= GlobalGameSettings.MAGIC_WING_COST;
                        m_lastBallBounced.Control(m_controller);
                        AudioManager.Singleton.PlaySound((int)SoundIDs.SpellControlBall);
                    }
                }
            }
            else
            {
                if (m_bMagicTypeA)
                {
                    // The magic check comes first, so no fireball is launched when magic is short.
                    // The cost is taken only after a pooled fireball was actually relaunched.
                    if ((_gameInfo.Magic >= GlobalGameSettings.MAGIC_FIREBALL_COST) && ShootFireball())
                    {
                        _gameInfo.Magic -= GlobalGameSettings.MAGIC_FIREBALL_COST;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.SpellFireball);
                    }
                }
                else
                {
                    // Deflect is charged once for the whole group, and only if at least one live
                    // ball took part.
                    if (_gameInfo.Magic >= GlobalGameSettings.MAGIC_DEFLECT_COST)
                    {
                        int _nbBallsDeflected = 0;
                        Vector2 _ballsPosMean = Vector2.Zero;

                        // DeflectTowards is called on every pooled ball, including dead ones. Only
                        // live balls are counted and averaged for the effect placement.
                        for (int _index = 0; _index < m_balls.Count; _index++)
                        {
                            m_balls[_index].DeflectTowards(Position2D);
                            if (!m_balls[_index].IsDead)
                            {
                                _nbBallsDeflected++;
                                _ballsPosMean += m_balls[_index].Position2D;
                            }

                        }

                        // For example, live balls at (100,50) and (140,70) with the paddle at X
                        // 144 give a mean of (120,60). The effect is not flipped and is placed at
                        // (108,60,0).
                        if (_nbBallsDeflected > 0)
                        {
                            _gameInfo.Magic -= GlobalGameSettings.MAGIC_DEFLECT_COST;
                            _ballsPosMean /= _nbBallsDeflected;

                            m_windFX.Animator.CurrentAnimation = 0;
                            // The wind effect is mirrored when the balls are on average to the
                            // right of the paddle.
                            m_windFX.Animator.HorizontalFlipped = _ballsPosMean.X > Position.X;
                            m_windFX.Position = PADDLE_WIND_FX_POS + new Vector3(0, _ballsPosMean.Y, 0);

                            AudioManager.Singleton.PlaySound((int)SoundIDs.SpellWind);
                        }
                    }
                }
            }
            // Clearing both here means a single press yields at most one spell.
            m_lastBallBounced = null;
            m_pressedMagicTimer = 0.0f;
        }

        /// <summary>
        /// When player loses a ball (for example)
        /// </summary>
        private void HandleLostBalls()
        {
            // Runs each Idle update and after the death animation. Once every ball is dead it
            // either leaves the sacred place, or spends a life and serves again, or goes to game
            // over.
            if (AllBallsLost())
            {
                //Add achievemnet NoBubbleWrap
                if (Scene2d.Active.TypeOfLevel == (int)LevelType.SacredPlace)
                {
                    // Sacred places cost no life. The achievement is checked, then the context is
                    // popped with a one-second fade to black.
                    AchievementTestNoBubbleWrap();
                    ContextManager.Singleton().PopContext(1.0f, Color.Black);
                }
                else
                {
                    // After a spent life the place-ball hint is enabled for the next serve, which
                    // also unlocks the paid place-ball option in StateThrowBall.
                    if (LostBall())
                    {
                        m_bShouldShowPlaceBall = true;
                        GameInfo.Singleton.IncrementBallsLost();
                        m_fsm.ChangeState(StateThrowBall);
                    }
                    else
                    {
                        // Reached when LostBall found no lives left.
                        m_fsm.ChangeState(StateGameOver);
                    }
                }
            }
        }

        #region StateMachine

        /*
         * Before the intro animation
         */
        public void StateWaitForIntro(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Holds for a single update on the first animation, then moves to the intro.
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 0;
                    break;
                case FSM.StateStep.Update:
                    {
                        m_fsm.ChangeState(StateIntro);
                    }
                    break;
                case FSM.StateStep.Exit:
                default:
                    break;
            }
        }

        /*
         * Intro animation
         */
        public void StateIntro(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Plays the first animation through once, holding on its last frame, with the warp-in
            // sound, then moves to serving.
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 0;
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.PaddleWarpIn);
                    break;
                case FSM.StateStep.Update:
                    {
                        if (Animator.Finished)
                        {
                            m_fsm.ChangeState(StateThrowBall);
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                default:
                    break;
            }
        }

        /*
         * Ball was placed by powerup. Throw it in the air
         */
        public void StatePlaceBall(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Paid alternative to a normal serve: ball 0 is steered with the stick while the
            // paddle stays still, and the throw button releases it straight toward negative Y once
            // CanPlaceBallHere allows it.
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_balls[0].PlaceBall();
                        BodyComponent.LinearVelocity = Vector2.Zero;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // Y is negated before the input becomes ball 0's velocity, so the ball's
                        // vertical motion is the stick's vertical value with its sign flipped.
                        Vector2 _direction = m_controller.GetDirection(true);
                        _direction.Y = -_direction.Y;

                        m_balls[0].BodyComponent.LinearVelocity = _direction;

                        if (m_bShouldShrink)
                        {
                            DoShrink(true);
                        }

                        // If the ball cannot be placed at its current spot, the throw press is
                        // ignored and steering continues.
                        if (m_controller.ThrowBall() && m_balls[0].CanPlaceBallHere())
                        {
                            m_balls[0].Throw(PADDLE_BALL_DIRECTIONS[0]);
                            m_fsm.ChangeState(StateIdle);
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                default:
                    break;
            }
        }

        /// <summary>
        /// When paddle is ready to throw the ball
        /// </summary>
        /// <param name="i_stateStep"></param>
        /// <param name="i_gameTime"></param>
        public void StateThrowBall(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // Serving state. Enter applies owned powerups, resets and links the balls to the
            // paddle, and clears glue and shrink. Update moves the paddle until a throw or a paid
            // place-ball. Exit clears the place-ball hint and switches the HUD to quick-cast.
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        BodyComponent.LinearVelocity = Vector2.Zero;
                        GameInfo _gameInfo = GameInfo.Singleton;
                        // While this is ThrowBall, Death is ignored, so the paddle cannot die
                        // while serving.
                        m_currentState = PaddleState.ThrowBall;
                        m_ballTimerToInfuse = 0.0f;
                        m_pressedMagicTimer = 0.0f;
                        _gameInfo.GameStarted = true;
                        // Size and magnet come from GameInfo on each serve. LostBall clears those
                        // flags, so a lost life removes them.
                        LongWand = _gameInfo.HasLongWand;
                        Magnetic = _gameInfo.HasMagnet;
                        m_iSlimesKilledInARow = 0;

                        // Charmed needs all five powerups recorded in the save data, not just
                        // currently active ones.
                        if (_gameInfo.Save.m_bHasLongWand && _gameInfo.Save.m_bHasMagnet &&
                            _gameInfo.Save.m_bHasStrongball && _gameInfo.Save.m_bHasSlowBall &&
                            _gameInfo.Save.m_bHasMultiball)
                        {
                            AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.Charmed);
                        }

                        // With multiball, all three balls are reset and linked at their offsets.
                        // Otherwise only ball 0 is, and balls 1 and 2 keep their current state.
                        if (_gameInfo.HasMultiball)
                        {
                            for (int _index = 0; _index < PADDLE_NB_MULTIBALL; _index++)
                            {
                                m_balls[_index].Reset();
                                m_balls[_index].Link = this;
                                m_balls[_index].BodyComponent.ResetDynamics();
                                m_balls[_index].Position = Position + PADDLE_BALL_OFFSET[_index];
                            }
                        }
                        else
                        {
                            // Restarts the aim indicator so the launch angle table starts from
                            // frame 0.
                            m_ballDirection.CurrentAnimation = 0;
                            m_balls[0].Reset();
                            m_balls[0].Link = this;
                            m_balls[0].BodyComponent.ResetDynamics();
                            m_balls[0].Position = Position + PADDLE_BALL_OFFSET[0];
                        }
                        // Glue does not survive into a new serve.
                        m_fGlued = 0.0f;
                        m_glue.Visible = false;
                        // Unshrinks and rebuilds the animation and fixture for the size and magnet
                        // just applied.
                        DoShrink(false);

                        // Strongball and slowball flags are applied to every pooled ball,
                        // including unused ones.
                        for (int _index = 0; _index < m_balls.Count; _index++)
                        {
                            m_balls[_index].Strongball = _gameInfo.HasStrongball;
                            m_balls[_index].SlowBall = _gameInfo.HasSlowBall;
                            m_balls[_index].SetBallAnimation();
                        }

                        WizorbHUD _hud = Scene2d.Active.HUD as WizorbHUD;
                        if (_hud != null)
                        {
                            // The hint bubble is shown only after a lost life, when
                            // HandleLostBalls set the flag.
                            if (m_bShouldShowPlaceBall)
                            {
                                _hud.ShowPlaceBallBubble();
                            }

                            _hud.Magic.State = MagicHelper.MagicType.PaddleStart; 
                        }
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // Movement comes before the throw check, so balls leave from the updated
                        // position.
                        UpdatePos(i_gameTime);
                        if (m_bShouldShrink)
                        {
                            DoShrink(true);
                        }

                        if (m_controller.ThrowBall())
                        {
                            AudioManager.Singleton.PlaySound((int)SoundIDs.PaddleThrowBall);

                            // Multiball throws each ball in its fixed direction. A single ball
                            // uses the angle at the indicator's current frame, with Y negated. For
                            // example, frame 3 maps to -30 degrees.
                            if (GameInfo.Singleton.HasMultiball)
                            {
                                for (int _index = 0; _index < m_balls.Count; _index++)
                                {
                                    m_balls[_index].Throw(PADDLE_BALL_DIRECTIONS[_index]);
                                }
                            }
                            else
                            {
                                if (m_balls.Count > 0)
                                {
                                    // The frame ID indexes the 22-entry angle table directly.
                                    Vector2 _direction = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(PADDLE_LAUNCH_DIRECTIONS[m_ballDirection.CurrentFrameID]));
                                    _direction.Y = -_direction.Y;
                                    m_balls[0].Throw(_direction);
                                }
                            }
                            m_fsm.ChangeState(StateIdle);
                        }
                        else
                            if (!GameInfo.Singleton.HasMultiball
                                && m_controller.UseMagicB()
                                && (GameInfo.Singleton.Magic >= GlobalGameSettings.MAGIC_PLACEBALL_COST)
                                && m_bShouldShowPlaceBall)
                            {
                                // Place-ball needs a single-ball serve, button B, enough magic,
                                // and the hint flag set by a previous lost life. The cost is taken
                                // before entering StatePlaceBall.
                                GameInfo.Singleton.Magic -= GlobalGameSettings.MAGIC_PLACEBALL_COST;
                                m_fsm.ChangeState(StatePlaceBall);
                            }
                    }
                    break;
                case FSM.StateStep.Exit:
                    {
                        // Exit runs whether the serve ended by throwing or by placing the ball, so
                        // the hint is hidden and cleared either way.
                        m_currentState = PaddleState.Unhandled;
                        m_ballDirection.Visible = false;
                        WizorbHUD _hud = Scene2d.Active.HUD as WizorbHUD;
                        if (_hud != null)
                        {
                            // Clearing the flag here means place-ball is offered only on the first
                            // serve after each lost life.
                            if (m_bShouldShowPlaceBall)
                            {

                                _hud.HidePlaceBallBubble();
                                m_bShouldShowPlaceBall = false;
                            }

                            _hud.Magic.State = MagicHelper.MagicType.QuickCast; 
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Main play state. Each update applies a queued shrink, moves the paddle, handles magic,
        /// runs down invulnerability and checks for lost balls, in that order.
        /// </summary>
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                case FSM.StateStep.Exit:
                    break;
                case FSM.StateStep.Update:
                    {
                        // Applied first so that movement limits this frame use the new size.
                        if (m_bShouldShrink)
                        {
                            DoShrink(true);
                        }

                        UpdatePos(i_gameTime);
                        UpdateMagic(i_gameTime);

                        // Invulnerability only counts down here, so it pauses outside Idle.
                        if (GameInfo.Singleton.NoDamage > 0.0f)
                        {
                            GameInfo.Singleton.NoDamage -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        }

                        // Last, so a state change made here takes effect after the rest of this
                        // update.
                        HandleLostBalls();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plays a three-phase beam: animation 2 plays first, then 1, whose end deals the column
        /// damage, then 0, whose end returns to serving. Entering it broadcasts HideBalls.
        /// </summary>
        public void StateChildBeam(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        AudioManager.Singleton.PlaySound((int)SoundIDs.ChildBeam);
                        SendMessageAll((int)MessageType.HideBalls, null);
                        m_childBeamFX.Animator.CurrentAnimation = 2;
                        m_childBeamFX.Visible = true;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // Each phase advances only when its animation finishes, so damage is
                        // applied once, at the end of phase 1.
                        if (m_childBeamFX.Animator.Finished)
                        {
                            if (m_childBeamFX.Animator.CurrentAnimation == 2)
                            {
                                m_childBeamFX.Animator.CurrentAnimation = 1;
                            }
                            else if (m_childBeamFX.Animator.CurrentAnimation == 1)
                            {
                                // Damage lands before the last phase starts.
                                DoChildDamage();
                                m_childBeamFX.Animator.CurrentAnimation = 0;
                            }
                            else
                            {
                                m_fsm.ChangeState(StateThrowBall);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                    m_childBeamFX.Visible = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Death state: the body is disabled, the death animation plays once and holds, and balls
        /// resting on the paddle are released. After that, lost-ball handling decides what comes
        /// next.
        /// </summary>
        public void StateDeath(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Disabling the body stops further contacts, so projectiles and pickups
                        // cannot act on the dead paddle.
                        BodyComponent.Enabled = false;
                        Animator.CurrentAnimation = 8; // die
                        Animator.CycleOnLastFrame = true;
                        m_currentState = PaddleState.Dead;

                        // Linked balls are thrown with a zero direction so they leave the paddle
                        // before it disappears.
                        for (int _index = 0; _index < m_balls.Count; _index++)
                        {
                            if (m_balls[_index].Link == this)
                            {
                                m_balls[_index].Throw(Vector2.Zero);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // While any ball is still alive, HandleLostBalls does nothing and the
                        // paddle stays in this state.
                        if (Animator.Finished)
                        {
                            HandleLostBalls();
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                    // Re-enables the body for the next serve and clears the Dead mark so Death
                    // works again.
                    BodyComponent.Enabled = true;
                    m_currentState = PaddleState.Unhandled;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Waits with the paddle stopped. If lives become positive again while waiting, it returns
        /// to serving.
        /// </summary>
        public void StateGameOver(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        BodyComponent.LinearVelocity = Vector2.Zero;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        // Lives are 0 on entry, because LostBall returned false. Only a later
                        // change to Lives from outside this state can trigger the return.
                        if (GameInfo.Singleton.Lives > 0)
                        {
                            m_fsm.ChangeState(StateThrowBall);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
