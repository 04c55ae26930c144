/*
 * Moves a ball on a dynamic Farseer body that has a circle fixture and a box fixture, under a
 * finite-state machine whose states stop, steer, release or hide that body. Contacts first pass
 * through OnCollision, which decides for each category whether the solver resolves the contact,
 * and which sets the velocity itself for Cat2 bounces. PostCollision then records the closest
 * breakable block and the bounce, and PostPostCollision applies that block hit and plays a spark.
 * Tick clears the bounce and spark flags, so those guards last one tick. While rolling, the speed
 * ramps from a minimum set by difficulty toward a maximum, and the bump, cannonball and steering
 * timers count down.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using Syriren.Engine.Effects;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.System.FSM;
using Syriren.System.Utilities;
using Syriren.Game.Actor.Enemy;
using Syriren.Game.Controller;
using Syriren.Engine.Scene;
using Syriren.Game.Actor.Objects;
using FarseerPhysics.Dynamics.Contacts;
using Syriren.Engine.Messaging;
using FarseerPhysics.Collision;
using Syriren.Engine.System.Achievements;

namespace Syriren.Game.Actor
{
    public class Ball : Actor2d
    {
        #region public methods

        /// <summary>
        /// Peak extra speed added after Bump. StateRoll scales it by the fraction of
        /// BALL_BUMPED_DURATION still left. With the default of 100, the ball gets +100 at the
        /// bump, +50 one second later and nothing after two seconds.
        /// </summary>
        [Description("Speed increment when bouncing on a bumper")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        protected float BumperSpeedIncrement
        {
            get { return this.m_bumperSpeedIncrement; }
            set { this.m_bumperSpeedIncrement = value; }
        }

        /// <summary>
        /// Subscribes to HideBalls and fixes the ramp rate for the difficulty in effect now.
        /// Example: the first difficulty runs from 90 to 180 over BALL_TIME_TO_REACH_MAX_SPEED of
        /// 100 s, giving 0.9 units per second each second.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.LinkMessage((int)MessageType.HideBalls);

            // This comes first because the SlowBall setter also resets the speed, and GetMinSpeed
            // reads SlowBall. The ramp rate on the next line is therefore always built from the
            // normal difficulty minimum, never from the slow-ball minimum.
            this.SlowBall = false;
            this.m_speedIncrement = (GetMaxSpeed() - GetMinSpeed()) / BALL_TIME_TO_REACH_MAX_SPEED;
        }

        /// <summary>
        /// Stops and drops both looping effects. SpawnFX creates them again on the next Reset,
        /// because it rebuilds any effect that is null or disposed.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            this.m_placeBallFX.Stop();
            this.m_placeBallFX = null;
            this.m_wingFX.Stop();
            this.m_wingFX = null;
        }

        /// <summary>
        /// Brings the ball back to a held starting state: minimum speed, normal collision masks, no
        /// steering, all counters and timers cleared, missing effects respawned, and the machine
        /// set to StateIdle.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.m_fCurrentSpeed = GetMinSpeed();
            this.EnableCollisionDetectionWithObjects(true);
            // Also hides the wing effect and zeroes the steering timer. Its null branch checks
            // m_wingFX, which SpawnFX creates just below if it is missing.
            this.Control(null);
            this.Active = true;
            this.m_bPlaceBall = false;
            this.m_bDisappeared = false;
            m_bRolling = false;
            this.m_fBumpedTimer = 0.0f;
            this.NBHitsWithoutHurting = 0;
            this.m_fInfiniteLoopTimer = 0;
            this.m_iFragileBounceNb = 0;

            this.SpawnFX();
            m_fsm.SetState(StateIdle);
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            // Clears the per-tick guards: m_bBounced limits PostCollision to one counted bounce
            // per tick, and m_bPlayedHitSpark limits PlayHitSpark to one sound and spark per tick.
            this.m_bBounced = false;
            this.m_bPlayedHitSpark = false;
            // While hidden or being placed, StateHidden or StatePlaceBall chooses the animation,
            // so it is not overwritten here.
            if (!this.m_bDisappeared && !m_bPlaceBall)
            {
                this.SetBallAnimation();
            }
        }

        public override void Render()
        {
            base.Render();
        }

        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            base.ProcessMessage(i_sender, i_messageType, i_param);
            MessageType type = (MessageType)i_messageType;
            switch (type)
            {
                case MessageType.HideBalls:
                    {
                        // Only an active ball switches to StateHidden. A ball already inactive,
                        // after StateDeath or a finished vanish, ignores the message.
                        if (Active)
                        {
                            m_fsm.ChangeState(StateHidden);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds two fixtures on one dynamic body: a circle whose radius is half the collision
        /// width, and a box that matches CollisionBox. Both have no friction and restitution 1, so
        /// contacts keep the ball's speed, and both report to OnCollision. IsBullet turns on
        /// continuous collision for this fast-moving body.
        /// </summary>
        public override void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Dynamic, this);

            m_dynamicShape = new CircleShape(CollisionBox.Width * 0.5f, 1.0f);
            m_ballRoundFixture = m_body.CreateFixture(m_dynamicShape, this);
            m_ballRoundFixture.Friction = 0.0f;
            m_ballRoundFixture.Restitution = 1.0f;

            m_ballRoundFixture.OnCollision += OnCollision;

            float halfSize = CollisionBox.Width * 0.5f;
            float halfHeight = CollisionBox.Height * 0.5f;
            PolygonShape polygon = new PolygonShape(1.0f);
            // The box is centered on CollisionBox. Example: a box at X=-8, Y=-8 of size 16x16
            // gives half extents 8 and 8 centered at (0,0).
            polygon.SetAsBox(halfSize, halfHeight, new Vector2(CollisionBox.X + halfSize, CollisionBox.Y + halfHeight), 0);
            m_ballPaddleFixture = m_body.CreateFixture(polygon, this);
            m_ballPaddleFixture.Friction = 0.0f;
            m_ballPaddleFixture.Restitution = 1.0f;

            m_body.IsBullet = true;

            // Must run after both fixtures exist, because it writes the masks of both.
            EnableCollisionDetectionWithObjects(true);
            m_ballPaddleFixture.OnCollision += OnCollision;
        }

        /// <summary>
        /// Switches between the normal masks and the placement masks. Normally the circle (Cat12)
        /// meets Cat3, Cat4, Cat12 and Cat14, and the box (Cat13) meets Cat1, Cat2, Cat5 and Cat16.
        /// These sets share no category, so a given category can reach the ball through at most one
        /// fixture. When disabled, the circle meets nothing and the box meets only Cat1, with
        /// restitution 0, so Cat1 bodies stop the ball without bouncing it.
        /// </summary>
        private void EnableCollisionDetectionWithObjects(bool i_enable)
        {
            if (i_enable)
            {
                m_ballRoundFixture.CollisionCategories = Category.Cat12;
                m_ballRoundFixture.CollidesWith = Category.Cat3 | Category.Cat4 | Category.Cat12 | Category.Cat14;

                m_ballPaddleFixture.CollisionCategories = Category.Cat13;
                m_ballPaddleFixture.CollidesWith = Category.Cat1 | Category.Cat2 | Category.Cat5 | Category.Cat16;
                // Restitution is set back here because the disabled branch sets it to 0.
                m_ballPaddleFixture.Restitution = 1.0f;
            }
            else
            {
                m_ballRoundFixture.CollisionCategories = Category.None;
                m_ballRoundFixture.CollidesWith = Category.None;

                m_ballPaddleFixture.CollidesWith = Category.Cat1;
                m_ballPaddleFixture.CollisionCategories = Category.Cat13;
                m_ballPaddleFixture.Restitution = 0.0f;
            }
        }

        /// <summary>
        /// Contact filter for both fixtures. Returning false skips the contact for this step;
        /// returning true lets the solver resolve it. i_fixtureB is treated as the other body's
        /// fixture. In order: Cat14 resets the refill and fragile counters, Cat16 is never
        /// resolved, Cat2 gets a scripted bounce, and a cannonball destroys what it can and passes
        /// through it. Any other contact with a diagonal normal is snapped to one axis, then
        /// resolved if it has any category.
        /// </summary>
        private bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, Contact contact)
        {
            Category categories = i_fixtureB.CollisionCategories;
            if ((categories & Category.Cat14) != Category.None)
            {
                NBHitsWithoutHurting = 0; //Magic refill
                m_iFragileBounceNb = 0; //Fragile achievement, reset nb of bounce as soon as ball bounces on anything
            }

            if ((categories & Category.Cat16) != Category.None)
            {
                return false;
            }

            if ((categories & Category.Cat2) != Category.None)
            {
                // Double-hit guard. Without Cat3, the contact is kept only when the velocity Y is
                // zero or positive. With Cat3 present, it is kept only when Y is negative.
                // Example: a plain Cat2 body hit with Y<0 makes both sides of == true, so the
                // contact is ignored.
                if ((BodyComponent.LinearVelocity.Y < 0.0f) == ((categories & Category.Cat3) == Category.None)) // checking for double hit
                {
                    return false;
                }
                FarseerPhysics.Dynamics.Body body = i_fixtureB.Body;
                GameObject2d gameObject = (GameObject2d)body.UserData;

                // normalComp is the manifold normal projected on (0,-1). It is negated when the
                // ball's own fixture (Cat12 or Cat13) is fixture A, so the sign is always taken
                // from the same side. The branch resolves the contact only when the value is zero
                // or more.
                float normalComp = 0.0f;
                if (contact != null)
                {
                    Vector2 lineNormal = new Vector2(0.0f, -1.0f);
                    normalComp = SyrirenMath.Dot(lineNormal, contact.Manifold.LocalNormal);
                    if ((contact.FixtureA.CollisionCategories & (Category.Cat12 | Category.Cat13)) != Category.None)
                    {
                        normalComp = -normalComp;
                    }
                }

                if (gameObject != null)
                {
                    bool isMagnetted = false;
                    if (gameObject is Paddle)
                    {
                        Paddle paddle = (Paddle)gameObject;
                        // A magnetizing paddle keeps the ball. It links the ball, takes it through
                        // BlobBall, and StateIdle stops and disables the body. No velocity
                        // override follows.
                        isMagnetted = paddle.ShouldMagnetBall();

                        if (isMagnetted)
                        {
                            Link = paddle;
                            paddle.BlobBall(this);
                            m_fsm.ChangeState(StateIdle);
                        }
                        else
                        {
                            paddle.Bounce(this);
                        }
                    }

                    if (!isMagnetted)
                    {
                        // A normal that is mostly along X counts as a side hit. The ball leaves at
                        // BALL_EXTREME_BOUNCE_ANGLE (70 degrees), signed toward the side of the
                        // other body it is on, at the current base speed, with Y flipped if it was
                        // moving with positive Y. Other hits go to BounceTop.
                        if (Math.Abs(contact.Manifold.LocalNormal.X) > 0.5f)
                        {
                            float angle = gameObject.Position.X < Position.X ? Ball.BALL_EXTREME_BOUNCE_ANGLE : -Ball.BALL_EXTREME_BOUNCE_ANGLE;
                            float radian = MathHelper.ToRadians(angle);
                            Vector2 newDir = SyrirenMath.Vector2FromAngle(radian);
                            if (BodyComponent.LinearVelocity.Y > 0.0f)
                            {
                                newDir.Y = -newDir.Y;
                            }
                            m_body.LinearVelocity = newDir * m_fCurrentSpeed;
                        }
                        else
                        {
                            BounceTop(i_fixtureB, gameObject);
                        }
                    }
                }
                return normalComp >= 0.0f; //Check normals for double hit.
            }

            // A breakable block that disables collision on death and is not a RubyBlock gets
            // Destroyed, and the contact is skipped. The exception is a shield block hit where
            // normalComp is negative; that contact falls through to a normal bounce.
            if (Cannonball)
            {
                if ((categories & Category.Cat5) != Category.None)
                {
                    Body body = i_fixtureB.Body;
                    Block block = (Block)body.UserData;

                    bool shouldBounce = false;
                    if(block.ShieldBlock)
                    {
                        Vector2 lineNormal = new Vector2(0.0f, -1.0f);
                        float normalComp = SyrirenMath.Dot(lineNormal, contact.Manifold.LocalNormal);
                        if ((contact.FixtureA.CollisionCategories & (Category.Cat12 | Category.Cat13)) != Category.None)
                        {
                            normalComp = -normalComp;
                        }
                        if (normalComp < 0.0f)
                        {
                            shouldBounce = true;
                        }
                    }

                    if (!shouldBounce && block.Breakable &&
                                    block.DisableCollisionOnDeath &&
                                    !(block is RubyBlock))
                    {

                        block.ProcessMessage(this, (int)MessageType.Destroyed, null);
                        return false;
                    }
                }
                else if ((categories & Category.Cat3) != Category.None)
                {
                    // A Character that allows run-through is destroyed the same way. Other Cat3
                    // bodies fall through to normal resolution.
                    Body body = i_fixtureB.Body;
                    if(body.UserData is Character)
                    {
                        Character character = (Character)body.UserData;
                        if (character.CanRunThrough)
                        {
                            character.ProcessMessage(this, (int)MessageType.Destroyed, null);
                            return false;
                        }
                    }
                }
            }

            // Snaps a diagonal manifold normal to its main axis, in place, so the reflection runs
            // along a single axis. If |X| equals |Y|, the axis comes from the contact point's
            // offset to the body; otherwise the larger component wins. Example: (0.8,-0.6) becomes
            // (1,0). (0.7071,0.7071) with an offset of (5,2) also becomes (1,0).
            if (contact.Manifold.LocalNormal.X != 0.0f && contact.Manifold.LocalNormal.Y != 0.0f)
            {
                Assert.Throw(false, "WEIRD BOUNCE??!");
                if (Math.Abs(contact.Manifold.LocalNormal.X) == Math.Abs(contact.Manifold.LocalNormal.Y))
                {
                    Vector2 diff = contact.Manifold.LocalPoint - BodyComponent.Position;
                    if (Math.Abs(diff.X) > Math.Abs(diff.Y))
                    {
                        contact.Manifold.LocalNormal.X = 1 * Math.Sign(contact.Manifold.LocalNormal.X);
                        contact.Manifold.LocalNormal.Y = 0;
                    }
                    else
                    {
                        contact.Manifold.LocalNormal.X = 0;
                        contact.Manifold.LocalNormal.Y = 1 * Math.Sign(contact.Manifold.LocalNormal.Y);
                    }
                }
                else
                {
                    if (Math.Abs(contact.Manifold.LocalNormal.X) > Math.Abs(contact.Manifold.LocalNormal.Y))
                    {
                        contact.Manifold.LocalNormal.X = 1 * Math.Sign(contact.Manifold.LocalNormal.X);
                        contact.Manifold.LocalNormal.Y = 0;
                    }
                    else
                    {
                        contact.Manifold.LocalNormal.X = 0;
                        contact.Manifold.LocalNormal.Y = 1 * Math.Sign(contact.Manifold.LocalNormal.Y);
                    }
                }
            }

            // A fixture with no category is not resolved.
            return categories != Category.None;
        }
        /// <summary>
        /// Tests the ball's world-space collision box against overlapping fixtures. The first
        /// fixture owned by another object that is not a Rune makes the spot invalid and ends the
        /// query. Fixtures with no UserData and the ball's own fixtures are skipped. The query
        /// compares bounding boxes, not exact shapes.
        /// </summary>
        public bool CanPlaceBallHere()
        {
            AABB l_aabb;
            l_aabb.LowerBound = Position2D + new Vector2(CollisionBox.X, CollisionBox.Y);
            l_aabb.UpperBound = l_aabb.LowerBound + new Vector2(CollisionBox.Width, CollisionBox.Height);

            bool l_placeValid = true;
            Scene2d.Active.CollisionManager.CollisionWorld.QueryAABB(delegate(Fixture fixture)
                    {
                        if (fixture.Body.UserData != null && fixture.Body.UserData != this && !(fixture.Body.UserData is Rune))
                        {
                            l_placeValid = false;
                            return false;
                        }
                        return true;
                    }
            , ref l_aabb);

            return l_placeValid;
        }

        /// <summary>
        /// Picks the animation in priority order: cannonball (3, or 6 when also strong), then 1
        /// while GameInfo.Singleton.NoDamage is positive, then 2 for a strong ball, otherwise 0.
        /// Animations 4 and 5 are set only by StateHidden and StatePlaceBall.
        /// </summary>
        public void SetBallAnimation()
        {
            if (Cannonball)
            {
                if (!Strongball)
                {
                    Animator.CurrentAnimation = 3;
                }
                else
                {
                    Animator.CurrentAnimation = 6;
                }
                return;
            }

            if (GameInfo.Singleton.NoDamage > 0.0f)
            {
                Animator.CurrentAnimation = 1;
                return;
            }

            if (Strongball)
            {
                Animator.CurrentAnimation = 2;
                return;
            }

            Animator.CurrentAnimation = 0;
        }

        /// <summary>
        /// Enters StatePlaceBall. That state turns off object collisions, and the Position setter
        /// keeps Y clamped until the state is left.
        /// </summary>
        public void PlaceBall()
        {
            m_fsm.ChangeState(StatePlaceBall);
        }

        /// <summary>
        /// Runs after a contact. Only the first contact of a tick gets through the m_bBounced
        /// check, and DoBounce then sets that flag.
        /// </summary>
        public override void PostCollision(Fixture i_fixture, Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);
            if (i_fixture != null && i_fixture.Body != null)
            {
                if (!m_bBounced)
                {
                    Category categories = i_fixture.CollisionCategories;
                    if ((categories & Category.Cat5) != Category.None)
                    {
                        FarseerPhysics.Dynamics.Body body = i_fixture.Body;
                        Block block = (Block)body.UserData;

                        float l_newBlockHit;
                        float l_currentBlockDist;
                        // If the block already recorded is still breakable and alive, the new
                        // block replaces it only when closer. Otherwise the distance to beat stays
                        // at Single.MaxValue and the new block is always recorded. Example: a
                        // recorded block 20 units away loses to a new block 12 units away.
                        l_newBlockHit = (Position - block.Position).Length();

                        l_currentBlockDist = Single.MaxValue;
                        if (m_blockHit != null && m_blockHit.Breakable && !m_blockHit.Dead)
                        {
                            if (m_blockHit == null || !m_blockHit.Breakable || m_blockHit.Dead)
                            {
                                l_currentBlockDist = 0;
                            }
                            else
                            {
                                l_currentBlockDist = (this.Position - m_blockHit.Position).Length();
                            }
                        }

                        if (l_newBlockHit < l_currentBlockDist)
                        {
                            m_blockHit = block;
                            m_blockContact = i_contact;
                        }
                    }

                    // Marks the bounce for this tick even when the contact is not with a block.
                    DoBounce(categories);
                }
            }
        }

        /// <summary>
        /// Sets the outgoing direction from where the ball struck along the other body's polygon.
        /// The X offset from that object's position is clamped to the polygon's half-width and
        /// mapped linearly to an angle between 6 and 54 degrees, signed by side. Example: with
        /// half-width 20 and the ball 10 units to the right, the ratio is 0.5 and the angle is
        /// 48*0.5+6 = 30. Dead center gives +6. A shape that is not a polygon leaves the velocity
        /// as it was.
        /// </summary>
        private void BounceTop(Fixture i_fixture, GameObject2d i_gameObject)
        {
            if (i_fixture.Shape is PolygonShape)
            {
                PolygonShape polygon = (PolygonShape)i_fixture.Shape;
                //Model Space
                float min = Int32.MaxValue;
                // The bounds start from the int extremes, so the first vertex sets both of them.
                // The vertices are in the shape's model space.
                float max = Int32.MinValue;
                int cpt;
                for (cpt = 0; cpt < polygon.Vertices.Count; cpt++)
                {
                    if (polygon.Vertices[cpt].X < min)
                    {
                        min = polygon.Vertices[cpt].X;
                    }

                    if (polygon.Vertices[cpt].X > max)
                    {
                        max = polygon.Vertices[cpt].X;
                    }
                }
                // Only the polygon's width is used. The center is taken from the object's
                // Position, not from the vertices.
                float halfWidth = (max - min) * 0.5f;
                float otherX = i_gameObject.Position.X;
                float thisX = BodyComponent.Position.X;
                float xDiff = thisX - otherX;
                xDiff = MathHelper.Clamp(xDiff, -halfWidth, halfWidth);
                float niceRatio = xDiff / halfWidth;
                float maxDeflection = Ball.BALL_MAX_BOUNCE_ANGLE - Ball.BALL_MIN_BOUNCE_ANGLE;
                float newAngle = (maxDeflection * niceRatio) + (niceRatio < 0 ? -Ball.BALL_MIN_BOUNCE_ANGLE : Ball.BALL_MIN_BOUNCE_ANGLE);
                float radian = MathHelper.ToRadians(newAngle);
                Vector2 newDir = SyrirenMath.Vector2FromAngle(radian);
                if(m_body.LinearVelocity.Y > 0.0f)
                {
                    newDir.Y = -newDir.Y;
                }
                m_body.LinearVelocity = newDir * m_fCurrentSpeed;
            }
        }

        /// <summary>
        /// Last contact hook. It applies the block hit recorded in PostCollision and plays a hit
        /// spark for the other object, and does neither during placement.
        /// </summary>
        public override void PostPostCollision(Fixture i_fixture, Contact i_contact)
        {
            base.PostPostCollision(i_fixture, i_contact);
            if (!this.m_bPlaceBall)
            {
                SolveBlockHit();
                Body body = i_fixture.Body;
                GameObject2d gameObject = (GameObject2d)body.UserData;
                this.PlayHitSpark(gameObject);
            }
        }

        /// <summary>
        /// Sends the chosen block its hit once, passing 2 for a strong ball and 1 otherwise. It
        /// then clears the record, so each hit is applied at most once.
        /// </summary>
        private void SolveBlockHit()
        {
            if (m_blockHit != null)
            {
                m_blockHit.DoHit(this, m_blockContact, Strongball ? 2 : 1);
                m_blockHit = null;
                m_blockContact = null;
            }
        }

        /// <summary>
        /// Gives steering to a controller for BALL_CONTROL_DURATION (2.5 s) and shows the wings.
        /// Taking control lowers the base speed to the difficulty minimum if it is above it, so
        /// steering starts at that speed or below. Passing null ends steering; StateRoll does this
        /// when the timer runs out and on exit.
        /// </summary>
        public void Control(MainController i_controller)
        {
            m_controller = i_controller;
            if (m_controller != null)
            {
                m_wingFX.Visible = true;
                m_fControlTimer = BALL_CONTROL_DURATION;
                if (m_fCurrentSpeed > BALL_MIN_SPEED[GameInfo.Singleton.Save.m_difficulty])
                {
                    m_fCurrentSpeed = BALL_MIN_SPEED[GameInfo.Singleton.Save.m_difficulty];
                }                
            }
            else
            {
                m_fControlTimer = 0.0f;
                if (m_wingFX != null)
                {
                    m_wingFX.Visible = false;
                }
            }
        }

        /// <summary>
        /// Bends a rolling ball toward a world point. Only the X of its unit direction moves, 80%
        /// of the way toward the X of the unit direction to the target; the result is then
        /// normalized and scaled by the base speed. Example: (0,1) toward a target straight along
        /// +X gives (0.8,1), about (0.62,0.78). Rolling resets the infinite-loop timer even when
        /// the velocity is zero and no bend happens.
        /// </summary>
        public void DeflectTowards(Vector2 i_vDeflectTowards)
        {
            if (m_bRolling)
            {
                this.InfiniteLoopTimer = 0f;
                Vector2 direction = BodyComponent.LinearVelocity;
                if (direction.Length() > 0.0f)
                {
                    direction.Normalize();

                    Vector2 deflection = i_vDeflectTowards - Position2D;
                    deflection.Normalize();
                    //Modify only X ratio with the wanted deflection
                    direction.X = direction.X + ((deflection.X - direction.X) * BALL_DEFLECT_RATIO);
                    direction.Normalize();
                    BodyComponent.LinearVelocity = direction * m_fCurrentSpeed;
                }
            }
        }

        /// <summary>
        /// Jumps to the difficulty maximum, where the roll ramp stops adding speed.
        /// </summary>
        public void FastBall()
        {
            m_fCurrentSpeed = GetMaxSpeed();
        }

        /// <summary>
        /// Capturing stops and disables the body through StateCaptured. Releasing switches to
        /// StateRoll and then sets the velocity. i_outDirection is not normalized, so its length
        /// scales the speed.
        /// </summary>
        public void Capture(bool i_bDoCapture, Vector2 i_outDirection)
        {
            if (i_bDoCapture)
            {
                m_fsm.ChangeState(StateCaptured);
            }
            else
            {
                m_fsm.ChangeState(StateRoll);
                BodyComponent.LinearVelocity = i_outDirection * m_fCurrentSpeed;
            }
        }

        /// <summary>
        /// Creates only the effects that are missing or disposed, so it can run on every Reset
        /// without making duplicates. Each spark pool holds four effects that start inactive;
        /// PlayHitSpark activates the first inactive one.
        /// </summary>
        private void SpawnFX()
        {
            for (int i = 0; i < BALL_HITSPARK_POOL_SIZE; i++)
            {
                if (m_bigSparkFX[i] == null || m_bigSparkFX[i].Disposed)
                {
                    m_bigSparkFX[i] = new FX(this, BALL_BIGHITSPARK, Vector3.Zero, false, false, true);
                    m_bigSparkFX[i].ClassPriority = (int)PrioritySettings.Priority.TopMost;
                    m_bigSparkFX[i].Active = false;
                }

                if (m_smallSparkFX[i] == null || m_smallSparkFX[i].Disposed)
                {
                    m_smallSparkFX[i] = new FX(this, BALL_SMALLHITSPARK, Vector3.Zero, false, false, true);
                    m_smallSparkFX[i].ClassPriority = (int)PrioritySettings.Priority.TopMost;
                    m_smallSparkFX[i].Active = false;
                }
            }

            if (m_placeBallFX == null || m_placeBallFX.Disposed)
            {
                m_placeBallFX = new FX(this, BALL_PLACEBALL_FX, Vector3.Zero, true, false, false);
                m_placeBallFX.Position += new Vector3(0.0f, 1.0f, 0.0f);
                m_placeBallFX.Link = this;
                m_placeBallFX.ClassPriority = (int)PrioritySettings.Priority.TopMost;
                m_placeBallFX.Visible = false;
            }

            if (m_wingFX == null || m_wingFX.Disposed)
            {
                m_wingFX = new FX(this, BALL_WINGFX, Vector3.Zero, true, false, false);
                m_wingFX.Visible = false;
            }
        }

        /// <summary>
        /// A Character that just lost a heart gets the small spark and the HitEnemy sound, and
        /// resets both counters. Any other object, or none, gets the big spark and the HitSpark
        /// sound. A paddle gets neither. If all four sparks in a pool are active, the sound still
        /// plays but no spark appears.
        /// </summary>
        private void PlayHitSpark(GameObject2d i_objectBouncedOn)
        {
            if (!this.m_bPlayedHitSpark)
            {
                if (i_objectBouncedOn != null && i_objectBouncedOn is Character && ((Character)i_objectBouncedOn).RemovedHeart == true)
                {
                    this.NBHitsWithoutHurting = 0; //Magic refill
                    this.m_iFragileBounceNb = 0; //Fragile achievement, reset nb of bounce as soon as ball touches an enemy
                    AudioManager.Singleton.PlaySound((int)SoundIDs.HitEnemy);
                    this.m_bPlayedHitSpark = true;

                    for (int i = 0; i < BALL_HITSPARK_POOL_SIZE; i++)
                    {
                        if (!m_smallSparkFX[i].Active)
                        {
                            m_smallSparkFX[i].Position = Position;
                            m_smallSparkFX[i].Active = true;
                            break;
                        }
                    }
                }
                else if (i_objectBouncedOn == null || !(i_objectBouncedOn is Paddle))
                {
                    AudioManager.Singleton.PlaySound((int)SoundIDs.HitSpark);
                    this.m_bPlayedHitSpark = true;

                    for (int i = 0; i < BALL_HITSPARK_POOL_SIZE; i++)
                    {
                        if (!m_bigSparkFX[i].Active)
                        {
                            m_bigSparkFX[i].Position = Position;
                            m_bigSparkFX[i].Active = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A contact with Cat8 also starts the bump boost and plays the Bumper sound.
        /// </summary>
        private void DoBounce(Category i_categorieBits)
        {
            if ((i_categorieBits & Category.Cat8) != Category.None)
            {
                Bump();
                AudioManager.Singleton.PlaySound((int)SoundIDs.Bumper);
            }
            this.m_bBounced = true;
        }

        /// <summary>
        /// Restarts the bump boost at its full 2 seconds. The boost only takes effect while
        /// StateRoll counts it down.
        /// </summary>
        public void Bump()
        {
            m_fBumpedTimer = Ball.BALL_BUMPED_DURATION;
        }

        /// <summary>
        /// Returns the minimum for the difficulty (90, 120 or 150 for m_difficulty 0, 1 or 2), or
        /// 60 for a slow ball.
        /// </summary>
        private float GetMinSpeed()
        {
            if (!SlowBall)
            {
                return BALL_MIN_SPEED[GameInfo.Singleton.Save.m_difficulty];
            }
            else
            {
                return Ball.BALL_SLOWBALL_MINSPEED;
            }
        }

        /// <summary>
        /// Returns 180, 240 or 300 by difficulty, with no slow-ball case, so a slow ball still
        /// ramps to the normal maximum.
        /// </summary>
        public float GetMaxSpeed()
        {
            return BALL_MAX_SPEED[GameInfo.Singleton.Save.m_difficulty];
        }

        /// <summary>
        /// Launches the ball into StateRoll. A zero direction means the direction comes from Link:
        /// BounceTop runs against the first fixture of Link, which must be an Actor2d with a body.
        /// The resulting velocity is forced to negative Y and normalized. The base speed is raised
        /// to at least the current minimum before the velocity is applied.
        /// </summary>
        public void Throw(Vector2 i_vDirection)
        {
            if (i_vDirection.Length() == 0.0f)
            {
                BounceTop(((Actor2d)this.Link).BodyComponent.FixtureList[0], this.Link);
                i_vDirection = this.BodyComponent.LinearVelocity;
                i_vDirection.Y = -Math.Abs(i_vDirection.Y);
                i_vDirection.Normalize();
            }

            if (m_fCurrentSpeed < GetMinSpeed())
            {
                m_fCurrentSpeed = GetMinSpeed();
            }
            m_body.LinearVelocity = i_vDirection * m_fCurrentSpeed;
            m_fsm.ChangeState(StateRoll);
        }

        /// <summary>
        /// Starts the blink in HandleRefillBlink. It lasts until NBHitsWithoutHurting is set to 0.
        /// </summary>
        public void WillRefillMagic()
        {
            m_bWillRefill = true;
        }

        /// <summary>
        /// While a refill is pending, it switches the animation texture between 0 and 1 each time
        /// 0.0167 s of game time passes; otherwise it keeps texture 0. The timer starts at 0, so
        /// the first update flips the texture straight away.
        /// </summary>
        private void HandleRefillBlink(GameTime i_gameTime)
        {
            if (m_bWillRefill)
            {
                m_fRefillBlinkTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fRefillBlinkTimer <= 0.0f)
                {
                    m_fRefillBlinkTimer = Ball.BALL_REFILL_BLINK_DURATION;
                    Animator.CurrentAnimationTexture = Animator.CurrentAnimationTexture == 0 ? 1 : 0;
                }
            }
            else
            {
                Animator.CurrentAnimationTexture = 0;
            }
        }

        /// <summary>
        /// Adds up rolling time and unlocks InfiniteLoop once 45 s have passed. Reset and
        /// DeflectTowards set the timer back to 0. Past 45 s the unlock is requested on every
        /// update.
        /// </summary>
        private void UpdateInfiniteLoopAchievement(GameTime i_gameTime)
        {
            m_fInfiniteLoopTimer += (float)i_gameTime.ElapsedGameTime.TotalSeconds;

            if (m_fInfiniteLoopTimer >= 45.0f)
            {
                AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.InfiniteLoop);
            }
        }
        #endregion
        #region state methods

        /// <summary>
        /// This is the base speed, without the bump boost. The setter does not clamp it; StateRoll
        /// only raises values that are below the maximum.
        /// </summary>
        public float CurrentSpeed
        {
            get { return m_fCurrentSpeed; }
            set { m_fCurrentSpeed = value; }
        }

        /// <summary>
        /// Turning this on restarts a 2-second countdown; turning it off zeroes it. The countdown
        /// only runs in StateRoll, so while captured or idle the remaining time is kept.
        /// </summary>
        public bool Cannonball
        {
            get { return m_bCannonball; }
            set
            {
                m_bCannonball = value;
                if (m_bCannonball == true)
                {
                    this.m_fCannonballTimer = BALL_CANNONBALL_DURATION;
                }
                else
                {
                    this.m_fCannonballTimer = 0.0f;
                }
            }
        }
        public float InfiniteLoopTimer
        {
            get { return m_fInfiniteLoopTimer; }
            set { m_fInfiniteLoopTimer = value; }
        }
        /// <summary>
        /// Setting this to 0 also cancels a pending refill blink. Any other value is simply stored.
        /// </summary>
        public int NBHitsWithoutHurting
        {
            get { return m_iNbHitsWithoutHurting; }
            set 
            {
                m_iNbHitsWithoutHurting = value;
                if(m_iNbHitsWithoutHurting == 0)
                {
                    this.m_bWillRefill = false;
                }
            }
        }

        /// <summary>
        /// Unlocks Fragile on any assignment of 50 or more. Internal resets write
        /// m_iFragileBounceNb directly and skip this setter.
        /// </summary>
        public int NBHitsWithoutHurtingForFragile
        {
            get { return m_iFragileBounceNb; }
            set
            {
                m_iFragileBounceNb = value;
                if (m_iFragileBounceNb >= 50)
                {
                    AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.Fragile);
                }
            }
        }

        /// <summary>
        /// A strong ball uses animation 2 or 6 and passes 2 instead of 1 to Block.DoHit.
        /// </summary>
        public bool Strongball
        {
            get;
            set;
        }

        /// <summary>
        /// Held state, used after Reset and by a magnetizing paddle: velocity zero, sprite shown,
        /// body disabled. On exit the body is enabled again and Link is cleared, so Throw reads
        /// Link before it changes state.
        /// </summary>
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_body.LinearVelocity = Vector2.Zero;
                        Animator.Visible = true;
                        BodyComponent.Enabled = false;
                    }
                    break;
                case FSM.StateStep.Exit:
                {
                    BodyComponent.Enabled = true;
                    Link = null;
                }
                    break;
            }
        }

        /// <summary>
        /// The moving state. Each update, in order: achievement timer, refill blink, bump
        /// countdown, speed ramp and cannonball countdown. Then a direction is chosen, either
        /// steered or angle-limited, scaled by the base speed plus any bump boost, and written to
        /// the body. Leaving the screen ends cannonball mode and moves to StateDeath.
        /// </summary>
        public void StateRoll(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_bRolling = true;
                        m_fBumpedTimer = 0.0f;
                        Link = null;
                    }
                    break;
                case FSM.StateStep.Update:
                {
                    UpdateInfiniteLoopAchievement(i_gameTime);
                    HandleRefillBlink(i_gameTime);

                    //Handle bump timer
                    if (m_fBumpedTimer > 0.0f)
                    {
                        m_fBumpedTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    //Handle speed increment when rolling
                    if (m_fCurrentSpeed < GetMaxSpeed())
                    {
                        // Example: on the middle difficulty (120 to 240) the rate is 1.2 per
                        // second, so after 50 s of rolling the base speed is 180. The result never
                        // goes past the maximum.
                        m_fCurrentSpeed += m_speedIncrement * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fCurrentSpeed > GetMaxSpeed())
                        {
                            m_fCurrentSpeed = GetMaxSpeed();
                        }
                    }

                    if (m_fCannonballTimer > 0.0f)
                    {
                        m_fCannonballTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fCannonballTimer <= 0.0f)
                        {
                            Cannonball = false;
                        }
                    }
                    
                    // A velocity of length 0.1 or less is left unnormalized.
                    Vector2 direction = m_body.LinearVelocity;
                    if (direction.Length() > 0.1f)
                    {
                        direction.Normalize();
                    }

                    // While steering time remains, the direction is lerped toward the controller
                    // stick, with the stick's Y flipped to match the body. Example: at
                    // BALL_CONTROL_SPEED of 9 and a 1/60 s frame, it moves 15% of the way per
                    // update. The angle limits below are skipped while steering.
                    if (m_fControlTimer > 0.0f)
                    {

                        m_fControlTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fControlTimer <= 0.0f)
                        {
                            Control(null);
                        }

                        if (m_controller != null)
                        {
                            Vector2 targetDir = m_controller.GetDirection(true);                            
                            if (targetDir.Length() > 0.0f)
                            {
                                targetDir.Y = -targetDir.Y;
                                targetDir.Normalize();
                                direction = Vector2.Lerp(direction, targetDir, Ball.BALL_CONTROL_SPEED * (float)i_gameTime.ElapsedGameTime.TotalSeconds);
                            }
                        }
                    }
                    else // Normal rolling processus
                    {
                        // Keeps the ball from traveling too close to either axis, working in
                        // degrees with Y flipped. If |X|>|Y| and the angle is within 16 degrees of
                        // ±90, it is pushed out to 74 or 106 with its sign kept. Otherwise, within
                        // 5 degrees of 0 or ±180, it is pushed to 5 or 175. Example: 85 becomes
                        // 74, and -178 becomes -175.
                        Vector2 tempDir = direction;
                        tempDir.Y = -tempDir.Y;
                        float angle = SyrirenMath.RadianToDegree(SyrirenMath.AngleFromVector2(tempDir));
                        float newAngle = angle;
                        if (Math.Abs(direction.X) > Math.Abs(direction.Y))
                        {
                            float angleAbs = Math.Abs(angle);
                            if (angleAbs > 90.0f - BALL_MINANGLE_X &&
                                angleAbs < 90.0f + BALL_MINANGLE_X)
                            {
                                if (angleAbs < 90.0f)
                                {
                                    newAngle = 90.0f - BALL_MINANGLE_X;
                                }
                                else
                                {
                                    newAngle = 90.0f + BALL_MINANGLE_X;
                                }
                                newAngle *= Math.Sign(angle);
                            }
                        }
                        else
                        {
                            float angleAbs = Math.Abs(angle);
                            if (angleAbs > 180.0f - BALL_MINANGLE_Y ||
                                angleAbs < 0.0f + BALL_MINANGLE_Y)
                            {

                                if (angleAbs < 90.0f)
                                {
                                    newAngle = 0.0f + BALL_MINANGLE_Y;
                                }
                                else
                                {
                                    newAngle = 180.0f - BALL_MINANGLE_Y;
                                }
                                if (angle != 0.0f) //If the angle == 180 and newAngle == 180, we will get a newAngle == -180, which is the same direction but the multiplication change the normalization of the newDirection which make the ball go faster than usual.
                                {
                                    newAngle *= Math.Sign(angle);
                                }
                            }
                        }
                        // Converts back and flips Y again. The result has unit length, so the
                        // velocity below has exactly l_newSpeed.
                        direction = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(newAngle));
                        direction.Y = -direction.Y;
                    }

                    // The bump boost only affects this update's velocity and is never added to
                    // m_fCurrentSpeed, so it fades as the timer runs down.
                    float l_newSpeed = m_fCurrentSpeed;
                    if (m_fBumpedTimer > 0.0f)
                    {
                        float l_speedIncrement = (m_fBumpedTimer / Ball.BALL_BUMPED_DURATION) * this.BumperSpeedIncrement;
                        l_newSpeed += l_speedIncrement;
                    }

                    m_body.LinearVelocity = direction * l_newSpeed;

                    // Leaving the visible screen is how a rolling ball is lost.
                    if (!IsVisibleOnScreen())
                    {
                        Cannonball = false;
                        m_fsm.ChangeState(StateDeath);
                    }
                }
                    break;
                // Exit resets the blink texture, ends steering, and clears m_bRolling so
                // DeflectTowards stops acting.
                case FSM.StateStep.Exit:
                    {
                        this.Animator.CurrentAnimationTexture = 0;
                        Control(null);
                        m_bRolling = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// On entry, stores the current Y as the limit for the Position setter and switches to
        /// placement masks. Each update shows the normal animation with the marker where
        /// CanPlaceBallHere allows, or animation 5 with no marker. Exit restores the masks and
        /// hides the marker.
        /// </summary>
        public void StatePlaceBall(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_fLimitPlaceUpper = Position.Y;
                        EnableCollisionDetectionWithObjects(false);
                        m_bPlaceBall = true;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        if (CanPlaceBallHere())
                        {
                            this.SetBallAnimation();
                            m_placeBallFX.Visible = true;
                        }
                        else
                        {
                            this.Animator.CurrentAnimation = 5;
                            m_placeBallFX.Visible = false;
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                    {
                        EnableCollisionDetectionWithObjects(true);
                        m_placeBallFX.Visible = false;
                        m_bPlaceBall = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// The body is stopped and disabled while the refill blink keeps running. Capture(false)
        /// leaves through StateRoll and sets the release velocity after the switch.
        /// </summary>
        public void StateCaptured(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_body.LinearVelocity = Vector2.Zero;
                        BodyComponent.Enabled = false;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        HandleRefillBlink(i_gameTime);
                    }
                    break;
                case FSM.StateStep.Exit:
                    {
                        BodyComponent.Enabled = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Stops, hides and deactivates the ball, so IsDead becomes true. It also clears steering,
        /// slow, cannonball and both hit counters; SlowBall = false also resets the base speed to
        /// the difficulty minimum. With no Update or Exit work, the ball stays dead until Reset or
        /// another state change.
        /// </summary>
        public void StateDeath(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_body.LinearVelocity = Vector2.Zero;
                        Animator.Visible = false;
                        m_controller = null;
                        Active = false;
                        SlowBall = false;
                        Cannonball = false;

                        this.NBHitsWithoutHurting = 0;
                        this.m_iFragileBounceNb = 0;

                        AudioManager.Singleton.PlaySound((int)SoundIDs.BallLost);
                    }
                    break;
            }
        }

        /// <summary>
        /// Vanishes on HideBalls: clears steering, slow, cannonball and the counters, disables the
        /// body, plays animation 4 and sets m_bDisappeared so Tick leaves the animation alone. The
        /// ball stays Active until the animation finishes. Exit clears m_bDisappeared.
        /// </summary>
        public void StateHidden(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        this.NBHitsWithoutHurting = 0;
                        this.m_iFragileBounceNb = 0;
                        BodyComponent.Enabled = false;
                        m_controller = null;
                        SlowBall = false;
                        Cannonball = false;
                        m_bDisappeared = true;
                        AudioManager.Singleton.PlaySound((int)SoundIDs.BallVanish);
                        Animator.CurrentAnimation = 4;
                    }
                    break;
                case FSM.StateStep.Update:
                    {
                        if (Animator.Finished && Active)
                        {
                            Active = false;
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                    {
                        m_bDisappeared = false;
                    }
                    break;
            }
        }

        #endregion
        #region public properties
        public bool Disappeared
        {
            get { return m_bDisappeared; }
        }
        public bool PlacingBall
        {
            get { return m_bPlaceBall; }
        }
        /// <summary>
        /// Every assignment, even of the same value, resets the base speed to the matching minimum
        /// (60 when slow).
        /// </summary>
        public bool SlowBall
        {
            get { return m_bSlowBall; }
            set
            {
                m_bSlowBall = value;
                m_fCurrentSpeed = GetMinSpeed();
            }
        }
        public bool IsDead
        {
            get { return !Active; }
        }
        /// <summary>
        /// The ball is drawn on top while being placed.
        /// </summary>
        public override PrioritySettings.Priority ObjectPriority
        {
            get
            {
                if (m_bPlaceBall)
                    return PrioritySettings.Priority.TopMost;

                return base.ObjectPriority;
            }
        }
        /// <summary>
        /// During placement, Y is clamped to at most m_fLimitPlaceUpper, the Y at which placement
        /// began. Outside placement the value is used as given.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }

            set
            {
                if (m_bPlaceBall)
                {
                    if (value.Y > m_fLimitPlaceUpper)
                        value.Y = m_fLimitPlaceUpper;
                }
                base.Position = value;
            }
        }
        #endregion
        #region private attributes

        /// <summary>
        /// Per-tick flags cleared in Tick: a contact already counted as a bounce, and a hit spark
        /// already played.
        /// </summary>
        private bool m_bBounced;
        private bool m_bPlayedHitSpark;
        private bool m_bSlowBall;
        /// <summary>
        /// True only inside StatePlaceBall. It controls the Position clamp, the draw priority, hit
        /// handling in PostPostCollision and the animation in Tick.
        /// </summary>
        private bool m_bPlaceBall;
        private bool m_bDisappeared;
        private bool m_bRolling;
        private CircleShape m_dynamicShape;
        /// <summary>
        /// The box fixture (Cat13) and the circle fixture (Cat12); their masks are swapped by
        /// EnableCollisionDetectionWithObjects.
        /// </summary>
        private Fixture m_ballPaddleFixture;
        private Fixture m_ballRoundFixture;

        private const float BALL_BUMPED_DURATION = 2f;

        /// <summary>
        /// Indexed by GameInfo.Singleton.Save.m_difficulty, which must therefore be 0, 1 or 2.
        /// </summary>
        private static readonly float[] BALL_MIN_SPEED = { 90.0f, 120.0f, 150.0f };
        private static readonly float[] BALL_MAX_SPEED = { 180.0f, 240.0f, 300.0f };

        private float m_bumperSpeedIncrement = 100.0f; // unit/sec

        /// <summary>
        /// Base speed, set by Reset, SlowBall, Control, FastBall and Throw and raised by StateRoll.
        /// m_speedIncrement is the per-second ramp fixed in Init.
        /// </summary>
        private float m_fCurrentSpeed;
        private float m_speedIncrement;

        private float m_fBumpedTimer = 0.0f;

        /// <summary>
        /// Angles in degrees: BounceTop maps offsets into 6 to 54, and side hits use 70.
        /// </summary>
        private const float BALL_MIN_BOUNCE_ANGLE = 6f;
        private const float BALL_MAX_BOUNCE_ANGLE = 54f;
        private const float BALL_EXTREME_BOUNCE_ANGLE = 70f;
        private const float BALL_TIME_TO_REACH_MAX_SPEED = 100.0f; // in sec
        private const float BALL_SLOWBALL_MINSPEED = 60.0f;

        private bool m_bCannonball = false;
        private float m_fCannonballTimer = 0.0f;
        private const float BALL_CANNONBALL_DURATION = 2.0f;
        /// <summary>
        /// Steering lasts 2.5 s and lerps at 9 per second. DeflectTowards moves X 80% of the way
        /// toward its target.
        /// </summary>
        private const float BALL_CONTROL_DURATION = 2.5f;
        private const float BALL_CONTROL_SPEED = 9.0f;

        private MainController m_controller;
        private const float BALL_DEFLECT_RATIO = 0.8f;
        private float m_fControlTimer = 0;

        /// <summary>
        /// Margins in degrees used by the StateRoll angle limits.
        /// </summary>
        private const float BALL_MINANGLE_X = 16.0f;
        private const float BALL_MINANGLE_Y = 5.0f;

        private const int BALL_HITSPARK_POOL_SIZE = 4;

        #region for leak handling

        /// <summary>
        /// The two hit counters are zeroed by Reset, StateDeath, StateHidden, Cat14 contacts and
        /// Character hits that removed a heart.
        /// </summary>
        private int m_iNbHitsWithoutHurting = 0;
        private float m_fInfiniteLoopTimer = 0; //Handle infinite loop achievement
        private int m_iFragileBounceNb = 0; 

        #endregion

        #region FX

        /// <summary>
        /// Spark pools of BALL_HITSPARK_POOL_SIZE entries, filled by SpawnFX and used by
        /// PlayHitSpark. The strings are the content paths the effects load.
        /// </summary>
        FX[] m_bigSparkFX = new FX[BALL_HITSPARK_POOL_SIZE];
        FX[] m_smallSparkFX = new FX[BALL_HITSPARK_POOL_SIZE];
        private const string BALL_SMALLHITSPARK = "2d\\Animations\\FX\\HitsparkSmall\\Hitsparksmall";
        private const string BALL_BIGHITSPARK = "2d\\Animations\\FX\\HitsparkBig\\Hitsparkbig";

        /// <summary>
        /// Looping effects: the wings show while steering and the marker while placing. Uninit
        /// stops both and drops them.
        /// </summary>
        FX m_wingFX;
        FX m_placeBallFX;
        private const string BALL_WINGFX = "2d\\Animations\\FX\\Wings\\Wings";
        private const string BALL_PLACEBALL_FX = "2d\\Animations\\FX\\PlaceBall\\Placeball";

        #endregion

        /// <summary>
        /// The Y at which placement began; the Position setter keeps Y at or below it.
        /// </summary>
        private float m_fLimitPlaceUpper;

        /// <summary>
        /// The block chosen in PostCollision and its contact, used up by SolveBlockHit.
        /// </summary>
        private Contact m_blockContact = null;
        private Block m_blockHit = null;

        /// <summary>
        /// Flag for a pending refill blink, and the blink countdown.
        /// </summary>
        private bool m_bWillRefill = false;
        private const float BALL_REFILL_BLINK_DURATION = 0.0167f;
        private float m_fRefillBlinkTimer = 0.0f;


        #endregion
    }
}
