/*
 * A ghost enemy that alternates between hovering in place and drifting in a random direction, and
 * now and then vanishes and reappears elsewhere inside a rectangular zone. Its behaviour runs as
 * three state callbacks (idle, fly and teleport) that hand control to each other through
 * base.m_fsm. Tick counts down a teleport timer, and the idle state checks it. Any hit that the
 * base RemoveHearts does not report as true also forces a teleport. Leaving the teleport state
 * rearms the timer with a new random delay, so hit-triggered and timed teleports share one
 * cooldown.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics;

namespace Syriren.Game.Actor.Enemy
{
	public class Ghost : AI
	{
		/// <summary>
		/// World-space rectangle that FindSpot searches when the ghost reappears. It can be set per
		/// instance, and RenderEditor outlines it for the selected ghost.
		/// </summary>
		[global::System.ComponentModel.Description("Zone allowed to teleport")]
		[global::System.ComponentModel.Category("Instance")]
		[global::Syriren.Engine.GameObjectAttributes(global::Syriren.Engine.GameObjectAttributes.PropertyScope.PS_Instance)]
		public global::Microsoft.Xna.Framework.Rectangle TeleportZone
		{
			get
			{
				return this.m_teleportZone;
			}
			set
			{
				this.m_teleportZone = value;
			}
		}

		public override void Reset()
		{
			base.Reset();
			// Arms the first timed teleport with a random delay from GetRandom(2, 5), counted down
			// in Tick.
			this.m_fTeleportTimer = (float)global::Syriren.SyrirenMath.GetRandom(GHOST_TELEPORT_DELAY_MIN, GHOST_TELEPORT_DELAY_MAX);
			base.m_fsm.SetState(new global::Syriren.System.FSM.FSM.State(this.StateIdle));
		}

		public override void Tick(global::Microsoft.Xna.Framework.GameTime gameTime)
		{
			base.Tick(gameTime);
			// The timer only counts down while positive and is not clamped, so it can end slightly
			// below zero. It stays there until StateTeleport's Exit rearms it.
			if (this.m_fTeleportTimer > 0f)
			{
				this.m_fTeleportTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
		}

		public override bool RemoveHearts(int i_iHearts)
		{
			// A true result from the base call is passed straight through. On false the ghost
			// teleports away from the hit and reports false.
			if (base.RemoveHearts(i_iHearts))
			{
				return true;
			}
			base.m_fsm.ChangeState(new global::Syriren.System.FSM.FSM.State(this.StateTeleport));
			return false;
		}

		public override void RenderEditor()
		{
			base.RenderEditor();
			if (base.Selected)
			{
				global::Syriren.Engine.Graphics.Renderer renderer = global::Syriren.Engine.Graphics.Renderer.Singleton;
				// Rectangle is a struct, so this is a copy, and the camera offset below never
				// changes m_teleportZone.
				global::Microsoft.Xna.Framework.Rectangle teleportZone = this.TeleportZone;
				global::Microsoft.Xna.Framework.Vector3 position = global::Syriren.Engine.Scene.Scene2d.Active.GameCamera.Position;
				// Converts world coordinates to screen coordinates. With the default zone X of 48
				// and a camera X of 20, the outline is drawn at X 28.
				teleportZone.X -= (int)position.X;
				teleportZone.Y -= (int)position.Y;
				renderer.DrawRectangle(teleportZone, global::Microsoft.Xna.Framework.Color.Brown);
			}
		}

		public void StateIdle(global::Syriren.System.FSM.FSM.StateStep i_stateStep, global::Microsoft.Xna.Framework.GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Enter:
				base.Animator.CurrentAnimation = 1;
				this.m_fLocalTimer = GHOST_IDLE_DURATION;
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Update:
				this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				// Speed is zeroed on every update rather than once on Enter, so the ghost stays
				// still while idle.
				base.SetMoveSpeed(Vector2.Zero);
				// The teleport check comes first, so when both timers run out on the same frame
				// the ghost teleports instead of flying.
				if (this.m_fTeleportTimer <= 0f)
				{
					base.m_fsm.ChangeState(new global::Syriren.System.FSM.FSM.State(this.StateTeleport));
					return;
				}
				if (this.m_fLocalTimer <= 0f)
				{
					base.m_fsm.ChangeState(new global::Syriren.System.FSM.FSM.State(this.StateFly));
					return;
				}
				break;
			case global::Syriren.System.FSM.FSM.StateStep.Exit:
				break;
			}
		}

		public void StateFly(global::Syriren.System.FSM.FSM.StateStep i_stateStep, global::Microsoft.Xna.Framework.GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Enter:
			{
				base.Animator.CurrentAnimation = 1;
				this.m_fLocalTimer = GHOST_FLY_DURATION;
				float degrees = 0f;
				// At Y 160 or below, the direction is limited to the 225–315 degree band instead
				// of a full circle. The default zone's bottom edge (40 + 120) is also 160.
				if (base.Position.Y >= 160f)
				{
					degrees = (float)global::Syriren.SyrirenMath.GetRandom(225, 315);
				}
				else
				{
					degrees = (float)global::Syriren.SyrirenMath.GetRandom(0, 360);
				}
				float radians = MathHelper.ToRadians(degrees);
				base.SetMoveSpeed(global::Syriren.SyrirenMath.Vector2FromAngle(radians) * GHOST_FLY_SPEED);
				return;
			}
			case global::Syriren.System.FSM.FSM.StateStep.Update:
				this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				// The flight also ends early when the ghost is past Y 160 and its body velocity
				// still has a positive Y.
				if (this.m_fLocalTimer <= 0f || (base.BodyComponent.LinearVelocity.Y > 0f && base.Position.Y >= 160f))
				{
					base.m_fsm.ChangeState(new global::Syriren.System.FSM.FSM.State(this.StateIdle));
					return;
				}
				break;
			case global::Syriren.System.FSM.FSM.StateStep.Exit:
				break;
			}
		}

		public void StateTeleport(global::Syriren.System.FSM.FSM.StateStep i_stateStep, global::Microsoft.Xna.Framework.GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Enter:
				base.Animator.CurrentAnimation = 3;
				base.Animator.CycleOnLastFrame = true;
				base.SetMoveSpeed(Vector2.Zero);
				// The physics body and shadow are switched off for the whole teleport. Exit
				// switches them back on.
				base.BodyComponent.Enabled = false;
				this.ShowShadow = false;
				AudioManager.Singleton.PlaySound((int)SoundIDs.GhostTeleport);
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Update:
				base.SetMoveSpeed(Vector2.Zero);
				// The teleport plays two animations in sequence. When animation 3 finishes, the
				// ghost is moved and animation 2 starts. When animation 2 finishes, the ghost
				// returns to idle.
				if (base.Animator.Finished)
				{
					if (base.Animator.CurrentAnimation == 3)
					{
						// Searches a 6 × 6 split of the teleport zone, using the ghost's collision
						// box, for a spot at least 30 units away.
						base.Position2D = this.FindSpot(GHOST_TELEPORT_SPLITS, GHOST_TELEPORT_SPLITS, this.m_teleportZone, base.BoxUpSphereCollision(), GHOST_MIN_TELEPORT_DIST);
						base.Animator.CurrentAnimation = 2;
						base.Animator.CycleOnLastFrame = true;
						return;
					}
					base.m_fsm.ChangeState(new global::Syriren.System.FSM.FSM.State(this.StateIdle));
					return;
				}
				break;
			case global::Syriren.System.FSM.FSM.StateStep.Exit:
				// Rearming the timer here covers teleports started by a hit as well as timed ones.
				this.m_fTeleportTimer = (float)global::Syriren.SyrirenMath.GetRandom(GHOST_TELEPORT_DELAY_MIN, GHOST_TELEPORT_DELAY_MAX);
				base.BodyComponent.Enabled = true;
				this.ShowShadow = true;
				break;
			}
		}

		public override void StateDead(global::Syriren.System.FSM.FSM.StateStep i_stateStep, global::Microsoft.Xna.Framework.GameTime i_gameTime)
		{
			// The base dead-state logic runs before the ghost sets its own animation, stops moving
			// and plays the death sound.
			base.StateDead(i_stateStep, i_gameTime);
			switch (i_stateStep)
			{
			default:
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Enter:
				base.Animator.CurrentAnimation = 0;
				base.Animator.CycleOnLastFrame = true;
				base.SetMoveSpeed(Vector2.Zero);
				AudioManager.Singleton.PlaySound((int)SoundIDs.EnemyDeath);
				return;
			case global::Syriren.System.FSM.FSM.StateStep.Update:
			case global::Syriren.System.FSM.FSM.StateStep.Exit:
				break;
			}
		}

		private const float GHOST_IDLE_DURATION = 2f;

		/// <summary>
		/// Shared by StateIdle and StateFly, and reloaded on each Enter.
		/// </summary>
		private float m_fLocalTimer;

		private const float GHOST_FLY_DURATION = 2f;

		private const float GHOST_FLY_SPEED = 15f;

		private const int GHOST_TELEPORT_SPLITS = 6;

		private const int GHOST_TELEPORT_DELAY_MIN = 2;

		private const int GHOST_TELEPORT_DELAY_MAX = 5;

		private const float GHOST_MIN_TELEPORT_DIST = 30f;

		private float m_fTeleportTimer;

		private global::Microsoft.Xna.Framework.Rectangle m_teleportZone = new global::Microsoft.Xna.Framework.Rectangle(48, 40, 190, 120);
	}
}
