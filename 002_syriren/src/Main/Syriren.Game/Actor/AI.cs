/*
 * Enemy behaviour built on Character: the actor switches itself off once it leaves the screen (a
 * Boss never does), takes damage from balls, from Cat9/Cat12 fixtures and from Destroyed messages,
 * bounces its own velocity off other surfaces, and is knocked back when it touches a Cat2 fixture.
 * The knock-back runs as a pushback FSM state and then hands control to m_donePushBackState, which
 * derived classes must set for any knock-back to happen. SetMoveSpeed keeps the body velocity and
 * m_vCurrentVelocity in step, so the bounce and slow-down logic reads the last commanded speed.
 * Derived AI can use the helpers to spot incoming balls, pick a free spot and detect overshoot.
 */
using System;
using Microsoft.Xna.Framework;
using Syriren.Engine.Scene;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using System.ComponentModel;
using Syriren.Engine;
using Syriren.Engine.Messaging;
using Syriren.System.FSM;
using Syriren.Engine.Graphics.Playfield;
using FarseerPhysics.Collision;
using Syriren.Game.Actor.Projectiles;
using Syriren.Engine.Audio;

namespace Syriren.Game.Actor
{
	public class AI : Character
	{
		/// <summary>
		/// Seconds of immunity after a Destroyed message, so the same event cannot deal its 3
		/// damage again on the next frames.
		/// </summary>
		const float AI_CANNONBALL_HIT_DURATION = 0.4f;
        protected const int AI_DANGER_ZONE = 160;
        /// <summary>
        /// Total pushback time in seconds. During its last AI_PUSHBACK_SLOW_DOWN_DURATION the speed
        /// decays on every update.
        /// </summary>
        const float AI_PUSHBACK_DURATION = 0.15f;
		const float AI_PUSHBACK_SLOW_DOWN_DURATION = 0.1f;
        /// <summary>
        /// Scales the pushback direction: (0.2, -0.8) * 300 gives a launch velocity of (±60, -240).
        /// </summary>
        const float AI_PUSHBACK_SPEED = 300f;


		/// <summary>
		/// Remaining immunity time in seconds. Any value above zero means ImmuneToCannonball; Tick
		/// counts it down and clamps it at zero.
		/// </summary>
		float m_fJustGotCannonballed = 0f;
		/// <summary>
		/// Countdown used only by StatePushBack.
		/// </summary>
		float m_fLocalTimer = 0f;

        /// <summary>
        /// State entered when a pushback ends. While it is null, Cat2 contacts still produce no
        /// physical response but never start a pushback.
        /// </summary>
        protected Syriren.System.FSM.FSM.State m_donePushBackState = null;

		/// <summary>
		/// True from pushback Enter to Exit, which blocks a second knock-back while one is running.
		/// </summary>
		Boolean m_bPushedBack = false;
		

        /// <summary>
        /// Last velocity set through SetMoveSpeed. PostCollision reflects it and StatePushBack
        /// decays it, so writing the body velocity directly would leave both working from a stale
        /// value.
        /// </summary>
        protected Vector2 m_vCurrentVelocity = Vector2.Zero;


        public AI()
            : base()
        {
        }
  
        protected Boolean ImmuneToCannonball { get { return m_fJustGotCannonballed > 0f; } }

        /// <summary>
        /// A derived class returns false here to keep its shadow visible in StateDead.
        /// </summary>
        protected virtual Boolean HideShadowOnDeath { get { return true; } }

        #region GameObject

        public override void Init()
        {
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();
            // Reset turns the actor back on, since Tick may have switched it off while it was off
            // screen.
            Active = true;
			m_fJustGotCannonballed = 0f;		
			m_bPushedBack = false;

        }

       public override void Tick(GameTime i_gameTime)
       {
           base.Tick(i_gameTime);

		   // Counts immunity down by frame time; for example, 0.4 s at 60 fps lasts about 24
		   // ticks.
		   if (m_fJustGotCannonballed>0f)
		   {
			   m_fJustGotCannonballed -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
			   if (m_fJustGotCannonballed<=0f)
			   {
				   m_fJustGotCannonballed = 0f;
			   }
		   }

           if (Active == true)
           {
               // Do not deactivate the boss!
               if (!(this is Boss))
               {
                   // Leaving the screen switches the actor off; within this class only Reset turns
                   // it back on.
                   if (IsVisibleOnScreen() == false)
                   {
                       Active = false;
                   }
               }
           }
       }

        #endregion

        /// <summary>
        /// Returns true when any active Ball (or any Projectile too, if i_bDeflectProjectile is
        /// set) is below this actor, moving up (negative Y velocity), closer than i_fDistanceToTest
        /// and aimed at it. Aimed means the unit vector from the ball to the actor and the ball's
        /// unit velocity have a dot product above 0.8, an angle under about 37 degrees. A ball
        /// straight below moving straight up gives a dot of 1.
        /// </summary>
        protected Boolean BallGoingTowards(Single i_fDistanceToTest, Boolean i_bDeflectProjectile)
        {
            foreach (GameObjectLayer.GameObjectData l_gameObjData in Scene2d.Active.GameObject2dList)
            {
                GameObject2d l_gameObject = l_gameObjData.m_gameObject;
                if (l_gameObject.Active)
                {
                    if (l_gameObject is Ball || (i_bDeflectProjectile && l_gameObject is Projectile))
                    {
                        Actor2d l_ball = (Actor2d)l_gameObject;
                        // Check that the ball is below...

                        if (l_ball.Position.Y > Position.Y && l_ball.BodyComponent.LinearVelocity.Y < 0)
                        {
                            Vector2 l_ABNormalized = Position2D - l_ball.Position2D;
                            Single l_fDistance = l_ABNormalized.Length();
                            // Normalizes only non-zero vectors, so a zero vector stays zero, gives
                            // a dot of 0 and fails the test.
                            if (l_fDistance > 0f)
                                l_ABNormalized.Normalize();

                            Vector2 l_ballDirection = l_ball.BodyComponent.LinearVelocity;
                            if (l_ballDirection.Length() > 0f)
                                l_ballDirection.Normalize();

                            Single l_fDot = SyrirenMath.Dot(l_ABNormalized, l_ballDirection);
                            if (l_fDot > 0.8f && l_fDistance < i_fDistanceToTest)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

		/// <summary>
		/// Received a message 
		/// </summary>
		/// <param name="i_sender"></param>
		/// <param name="i_messageType"></param>
		/// <param name="i_param"></param>
		public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
		{
			base.ProcessMessage(i_sender, i_messageType, i_param);
			switch( i_messageType )
			{
				// A Destroyed message counts as a 3-damage hit unless one landed within the last
				// 0.4 s. The immunity window is set before DoHit runs.
				case (int)MessageType.Destroyed:
					// cannon ball hit?
					if (!ImmuneToCannonball)
					{
						m_fJustGotCannonballed = AI_CANNONBALL_HIT_DURATION;
                        DoHit(null, null, 3);
					}
					break;
			}
		}
        /// <summary>
        /// The actor was hit.  Time to deduct life, play sound, blinking, etc.
        /// </summary>
        /// <param name="i_ball"></param>
        /// <param name="i_contact"></param>
        public override void DoHit(Ball i_ball, Contact i_contact, Int32 i_damage)
        {
            base.DoHit(i_ball, i_contact, i_damage);
        }

        public override void PostCollision(Fixture i_fixture, Contact i_contact)
        {
            base.PostCollision(i_fixture, i_contact);

            // Nothing happens while Flashing or when the other fixture has no body.
            if (i_fixture != null && i_fixture.Body!=null && !Flashing)
            {
                // A Cat9 or Cat12 contact deals damage: a Ball deals 2 if Strongball and 1
                // otherwise; any other object in those categories deals 1 with no ball passed.
                if ((i_fixture.CollisionCategories & (Category.Cat9 | Category.Cat12)) != 0)
                {
                    Body l_body = i_fixture.Body;
                    GameObject2d l_userData = (GameObject2d)l_body.UserData;
                    if (l_userData is Ball)
                    {
                        Ball l_ball = (Ball)l_userData;
                        DoHit(l_ball, i_contact, l_ball.Strongball ? 2 : 1);
                    }
                    else
                    {
                        DoHit(null, i_contact, 1);
                    }
                } else {

                    // Any other contact bounces the actor. If its velocity points against the
                    // manifold normal (negative dot), the velocity component on the normal's
                    // dominant axis is flipped. Example: velocity (50, 20) with normal (-1, 0)
                    // gives a dot of -50; X dominates, so the new speed is (-50, 20).
                    Single l_dot = SyrirenMath.Dot(m_vCurrentVelocity, i_contact.Manifold.LocalNormal);

                    if (l_dot < 0)
                    {
                        Vector2 l_vNewSpeed = m_vCurrentVelocity;

                        if (Math.Abs(i_contact.Manifold.LocalNormal.X) > Math.Abs(i_contact.Manifold.LocalNormal.Y))
                        {
                            l_vNewSpeed.X = -l_vNewSpeed.X;
                        }
                        else
                        {
                            l_vNewSpeed.Y = -l_vNewSpeed.Y;
                        }

                        // Goes through SetMoveSpeed, so the next bounce starts from this reflected
                        // velocity.
                        SetMoveSpeed(l_vNewSpeed);
                    }

                }
            }
        }

        // Treating player collision at a higher level
        public override Boolean OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, Contact contact)
        {
            // Takes the object of whichever fixture is in Cat2, checking fixture A first.
            GameObject2d l_playerCollidedWith = null;
            if ((i_fixtureA.CollisionCategories & Category.Cat2) != 0)
            {
                l_playerCollidedWith = (GameObject2d)i_fixtureA.Body.UserData;
            }
            else
            {
                if ((i_fixtureB.CollisionCategories & Category.Cat2) != 0)
                {
                    
                    l_playerCollidedWith = (GameObject2d)i_fixtureB.Body.UserData;
                }
            }
            if(l_playerCollidedWith!=null)
            {

                // A pushback needs the actor alive, not already pushed back, and
                // m_donePushBackState set.
                if (!Dead && !m_bPushedBack) // Can only be pushed once...
                {
                    if (m_donePushBackState != null)
                    {
                        // You hit a goblin!
                        Vector2 l_pushBackDirection = new Vector2(0.2f, -0.8f);
                        // ... that goblin hits you back!
                        if (Position.X < l_playerCollidedWith.Position.X)
                            l_pushBackDirection.X = -l_pushBackDirection.X;

                        // The X sign was flipped when this actor is left of the other object, so
                        // it is thrown away from it horizontally while Y stays negative.
                        SetMoveSpeed(l_pushBackDirection * AI_PUSHBACK_SPEED);
                        m_fsm.ChangeState(new FSM.State(StatePushBack));
                    }
                }

                // Do not generate a "real" collision with the player...
                return false;
            }
 
            // Contacts without a Cat2 fixture get the normal Character handling.
            return base.OnCollision(i_fixtureA, i_fixtureB, contact);
        }

        /// <summary>
        /// The single path for velocity changes that bounce and pushback logic depend on.
        /// </summary>
        protected void SetMoveSpeed(Vector2 i_vSpeed)
        {
            m_body.LinearVelocity = i_vSpeed;
            m_vCurrentVelocity = i_vSpeed;
        }


        /// <summary>
        /// Builds a square from CollisionBox, using its width for both sides and shifted up and
        /// left by half the width. A box at (100, 50) with width 20 gives (90, 40, 20, 20).
        /// </summary>
        protected Rectangle BoxUpSphereCollision()
        {
            return new Rectangle(
                CollisionBox.X - (int)(CollisionBox.Width * 0.5f), 
                CollisionBox.Y - (int)(CollisionBox.Width * 0.5f),
                CollisionBox.Width, CollisionBox.Width);
        }

        /// <summary>
        /// Splits i_zone into an i_arrayX by i_arrayY grid and returns the corner of the first cell
        /// that meets three conditions: an empty collision tile, farther than i_minDistance from
        /// the actor, and no fixture overlapping i_regionToOccupy placed relative to that corner.
        /// Cell size uses integer division of the zone size.
        /// </summary>
        public Vector2 FindSpot(int i_arrayX, int i_arrayY, Rectangle i_zone, Rectangle i_regionToOccupy, Single i_minDistance)
        {
            TileLayer l_mapLayer = Scene2d.Active.Playfield.CollisionLayer;

            int l_iTotalNumberOfCells = i_arrayX*i_arrayY;
            Vector2 l_vSpotSize = new Vector2(i_zone.Width / i_arrayX, i_zone.Height / i_arrayY);

            // Starts at a random cell and scans linearly with wraparound, so every cell is tried
            // exactly once.
            int l_iCurrentIndex = SyrirenMath.GetRandom(0, l_iTotalNumberOfCells - 1);

            for (int i = 0; i < l_iTotalNumberOfCells; i++)
            {
                // Maps an index to a cell: y = index % arrayY, x = index / arrayY. With arrayY =
                // 3, index 7 is column 2, row 1.
                int yIndex = l_iCurrentIndex % i_arrayY;
                int xIndex = (l_iCurrentIndex - yIndex) / i_arrayY;

                Vector2 l_vGunNest = new Vector2(i_zone.X + xIndex * l_vSpotSize.X, i_zone.Y + yIndex * l_vSpotSize.Y);

                Tile l_tile = l_mapLayer.GetTileAtPosition(l_vGunNest);

                // A missing tile or tile id 0 counts as empty.
                if (l_tile == null || l_tile.tileId == 0)
                {                    
                    if ((Position2D - l_vGunNest).Length() > i_minDistance)
                    {
                        // The tile position is empty... 
                        // Let's do a collision test on our rectangle, we don't want any tile or entity intersecting with the gun nest
                        AABB l_collisionBox = new AABB();

                        l_collisionBox.LowerBound = l_vGunNest + new Vector2(i_regionToOccupy.X, i_regionToOccupy.Y);
                        l_collisionBox.UpperBound = l_collisionBox.LowerBound +  new Vector2(i_regionToOccupy.Width, i_regionToOccupy.Height);

						Boolean l_spotValid = true;

						// Any fixture overlapping the box invalidates the spot; returning false
						// stops the query at the first hit.
						Scene2d.Active.CollisionManager.CollisionWorld.QueryAABB((fixture) =>
						{
							l_spotValid = false;
							return false;
						}, ref l_collisionBox);

                        if (l_spotValid) // The following 'if' is true if there are no fixture in the collision box
                        {
                            return l_vGunNest;
                        }
                    }
                }

                l_iCurrentIndex++;
                if (l_iCurrentIndex >= l_iTotalNumberOfCells)
                    l_iCurrentIndex = 0;
            }

            // When no cell passes, the actor's current position is returned.
            return Position2D;
        }

        /// <summary>
        /// Returns false while the body still moves toward i_vTarget on any axis, and true
        /// otherwise, including at zero velocity. Moving right at X = 90 toward X = 100 gives
        /// false; at X = 105 it gives true unless Y is still approaching.
        /// </summary>
        protected bool PassedTarget(Vector2 i_vTarget)
        {
            Vector2 l_velocity = m_body.LinearVelocity;
            Vector3 l_position = Position;

            if(l_velocity.X>0 && l_position.X<i_vTarget.X)                
                    return false;
            if (l_velocity.X < 0 && l_position.X > i_vTarget.X)
                return false;
            if (l_velocity.Y > 0 && l_position.Y < i_vTarget.Y)
                return false;
            if (l_velocity.Y < 0 && l_position.Y > i_vTarget.Y)
                return false;

            return true;
        }

        public virtual void StatePushBack(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter: 
                    m_fLocalTimer = AI_PUSHBACK_DURATION;
                    m_bPushedBack = true;
					AudioManager.Singleton.PlaySound((int)SoundIDs.EnemyPushBack);
                    break;

                case FSM.StateStep.Update:
                    m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                    // Once under 0.1 s remain, speed is multiplied by 0.7 on each update, so the
                    // decay depends on frame count: after 5 updates about 17% remains (0.7^5 ≈
                    // 0.168).
                    if (m_fLocalTimer < AI_PUSHBACK_SLOW_DOWN_DURATION)
                    {
                        SetMoveSpeed(m_vCurrentVelocity * 0.7f);
                    }

                    if (m_fLocalTimer <= 0)
                    {
                        // When time runs out, control goes to m_donePushBackState. Exit then
                        // clears m_bPushedBack, so a later contact can push again.
                        m_fsm.ChangeState(m_donePushBackState);
                    }
                    
                    break;

                case FSM.StateStep.Exit: m_bPushedBack = false; 
                break;
            }
        }
       
        public virtual void StateMoveTo(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    break;

                case FSM.StateStep.Update:
                    break;

                case FSM.StateStep.Exit:
                break;
            }
        }

        /// <summary>
        /// Base death handling runs first; on Enter the shadow is hidden when HideShadowOnDeath is
        /// true.
        /// </summary>
        public override void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            base.StateDead(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    if (HideShadowOnDeath)
                        ShowShadow = false;
                    break;
                case FSM.StateStep.Exit:
                case FSM.StateStep.Update:                    
                   break;

            }

        }

    }
}
