/*
 * A physics-driven projectile that flies in a straight line until it hits something or leaves the
 * screen. Spawn builds one from a template, then SetFriendly sets its collision filter and
 * Direction sets its heading. Reset puts the state machine in StateIdle, which keeps the body's
 * velocity at Direction * Speed. Any collision moves it to StateDead, which plays the explode
 * animation and then clears Active. The hit sound plays at most once per life, and only when the
 * struck body belongs to a Character whose RemovedHeart is set.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Localisation;
using Syriren.System.FSM;
using System.ComponentModel;
namespace Syriren.Game.Actor.Projectiles
{
	public class Projectile : Actor2d
	{
		/// <summary>
		/// Animation indices given to Animator.CurrentAnimation: explode in StateDead, turning
		/// while in flight.
		/// </summary>
		private const int PROJECTILE_ANIM_EXPLODE	= 0;
		private const int PROJECTILE_ANIM_TURNING	= 1;
		private const int PROJECTILE_SFX_HIT		= (int)SoundIDs.HitEnemy;

		public enum ProjectileTypes
		{
			Fireball = 0,	// friendly
			Spit,			// enemy
			Tornado,		// friendly
			Energy,			// enemy
			DeathLaser,		// enemy Magikill
			Glue,
			ShrinkPaddle,
			Steal,
			DeathBall,
			Shield,
		}

		private CircleShape m_dynamicShape;
		/// <summary>
		/// Created in CreateBody; SetFriendly writes its collision filter, so it needs CreateBody
		/// to have run first.
		/// </summary>
		private Fixture m_fixture;
		/// <summary>
		/// Keeps the hit sound to one play per life; Reset clears it.
		/// </summary>
		private bool m_bPlayedHitSfx;

		#region Properties

		// Declaration in Syriren file
		private float m_fSpeed = 100.0f;
		[Category("Class"), Description("Travel speed"), GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
		public float Speed
		{
			get
			{
				return m_fSpeed;
			}
			set
			{
				m_fSpeed = value;
			}
		}

		// Declaration in Syriren file
		private ProjectileTypes m_type;
		[Category("Class"), 
		 Description("Type of projectile"), 
		 GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class), 
		 TypeConverter(typeof(EnumTypeConverter)),
		 EnumType(typeof(ProjectileTypes))]
		public int ProjectileType
		{
			get
			{
				return (int)m_type;
			}
			set
			{
				m_type = (ProjectileTypes)value;
			}
		}

		Vector2 m_vDirection = Vector2.Zero;
		
		public Vector2 Direction
		{
			get 
			{
				return m_vDirection;
			}
			set
			{
				m_vDirection = value;
				// Normalising makes Direction * Speed have length Speed, e.g. (3,4) becomes
				// (0.6,0.8), giving velocity (60,80) at speed 100. A zero vector is left as is, so
				// the projectile does not move.
				if (m_vDirection.Length() > 0.0f)
				{
					m_vDirection.Normalize();
				}
			}
		}

		public bool Dead
		{
			// True whenever inactive, which covers both leaving the screen and finishing the
			// explode animation.
			get { return !Active; }
		}
		#endregion

		public Projectile()
		{
		}

		public override void Init()
		{
			base.Init();
		}

		public override void Tick(GameTime gameTime)
		{
			base.Tick(gameTime);
		}

		public override void Reset()
		{
			base.Reset();

			m_bPlayedHitSfx = false;
			m_fsm.SetState(StateIdle);
		}

		public override void Render()
		{
			base.Render();
		}

		public override void CreateBody()
		{
			// The body sits at the actor position plus the collision box X,Y offset. Its circle
			// radius is half the box width, e.g. width 16 gives radius 8.
			m_vBodyOffset = new Vector2(CollisionBox.X, CollisionBox.Y);
			m_body = Scene2d.Active.CollisionManager.AddBody(Position2D + m_vBodyOffset, BodyType.Dynamic, this);
			
			m_dynamicShape = new CircleShape(CollisionBox.Width * 0.5f, 1.0f);
			m_fixture = m_body.CreateFixture(m_dynamicShape, this);
			m_fixture.Friction = 0.0f;
			m_fixture.Restitution = 0.0f;
			// This default category matches the friendly setting in SetFriendly.
			m_fixture.CollisionCategories = Category.Cat9;
		}

		public override void PostCollision(FarseerPhysics.Dynamics.Fixture i_fixture, Contact i_contact)
		{
			base.PostCollision(i_fixture, i_contact);

			// Every collision ends the flight, whatever was hit.
			m_fsm.ChangeState(StateDead);
		}

		public override void PostPostCollision(Fixture i_fixture, Contact i_contact)
		{
			base.PostPostCollision(i_fixture, i_contact);

			if (!m_bPlayedHitSfx)
			{
				// The sound depends on what was hit: it plays only when that body's user data is a
				// Character that just had RemovedHeart set.
				Body otherBody = i_fixture.Body;
				GameObject2d realUserData = (GameObject2d)otherBody.UserData;
				if (realUserData != null && realUserData is Character && ((Character)realUserData).RemovedHeart)
				{
					AudioManager.Singleton.PlaySound(PROJECTILE_SFX_HIT);
					m_bPlayedHitSfx = true;
				}
			}
		}

		public void SetFriendly(bool i_bFriendly)
		{
			// Friendly and enemy projectiles use different categories and targets, so each side's
			// shots hit only their own set of categories.
			if (i_bFriendly)
			{
				m_fixture.CollidesWith = Category.Cat1 | Category.Cat3 | Category.Cat4 | Category.Cat5 | Category.Cat14;
				m_fixture.CollisionCategories = Category.Cat9;
			}
			else
			{
				m_fixture.CollidesWith = Category.Cat1 | Category.Cat2;
				m_fixture.CollisionCategories = Category.Cat10;
			}
		}

		public static Projectile Spawn(string i_sTemplateName, Vector3 i_vPosition, Vector2 i_vDirection, bool i_bFriendly)
		{
			Projectile projectile = (Projectile)System.Helper.GameObjectSpawner.Spawn(i_sTemplateName, i_vPosition);
			// If the spawner returns null, that null is passed straight back to the caller.
			if (projectile != null)
			{
				projectile.SetFriendly(i_bFriendly);
				projectile.Direction = i_vDirection;
			}
			return projectile;
		}
		#region StateMachine
		public virtual void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					Active = true;
					Animator.CurrentAnimation = PROJECTILE_ANIM_TURNING;
					BodyComponent.LinearVelocity = Direction * Speed;
					break;
				}
			case FSM.StateStep.Update:
				{
					// Velocity is applied again on every update, so the body keeps moving at
					// Direction * Speed.
					BodyComponent.LinearVelocity = Direction * Speed;

					if (!IsVisibleOnScreen())
					{
						Active = false;
					}					
					break;
				}
			}
		}

		public virtual void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					// Disabling the body stops further physics movement while the explosion plays.
					BodyComponent.Enabled = false;
					Animator.CurrentAnimation = PROJECTILE_ANIM_EXPLODE;
					break;
				}
			case FSM.StateStep.Update:
				{
					if (Animator.Finished)
					{
						Active = false;
					}
					break;
				}
			}
		}
		#endregion
	}
}
