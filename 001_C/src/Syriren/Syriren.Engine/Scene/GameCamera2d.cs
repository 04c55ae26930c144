/*
 * Scene camera that follows the average position of a set of game objects, keeps itself inside the
 * playfield minus the HUD, and adds a shrinking random shake offset. Building one makes it the
 * active scene's camera. UpdateLink recomputes the follow position through the clamping Position
 * setter. Tick advances the shake timer.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Syriren.Engine.Graphics;

namespace Syriren.Engine.Scene
{
	public class GameCamera2d : GameObject2d
	{
		public GameCamera2d()
		{
			// The GameCamera setter removes any previous camera from the game object layer, so
			// constructing a camera replaces the active scene's current one.
			Scene2d.Active.GameCamera = this;
		}

		private float m_fShakeTimer = 0f;

		/// <summary>
		/// Objects whose averaged position the camera tracks.
		/// </summary>
		private List<GameObject2d> m_follow = new List<GameObject2d>();
		/// <summary>
		/// m_vShake is the remaining amplitude; it drops by m_vShakeOffsetPerTick per second, not
		/// per tick.
		/// </summary>
		private Vector2 m_vShake = Vector2.Zero;
		private Vector2 m_vShakeOffset = Vector2.Zero;
		private Vector2 m_vShakeOffsetPerTick = Vector2.Zero;

		public virtual Rectangle View
		{
			get
			{
				Vector2 pos = this.Position2D;
				Vector2 size = Renderer.Singleton.ScreenSize;
				return new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
			}
		}

		public override Vector3 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				Vector3 pos = value;
				// A position of exactly zero is not applied, and the stored position stays as it
				// was.
				if (pos != Vector3.Zero)
				{
					Vector2 screenSize = Constants.GAME_SCREENSIZE;
					// The visible width is the game screen width minus the scene offset on both
					// sides, and below minus the HUD width.
					screenSize.X -= Scene2d.Active.Offset.X * 2;

					Graphics.Playfield.TileLayer collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
					// Playfield size in pixels, taken as the collision layer's tile count times
					// its tile scale.
					Vector2 playfieldSize = (collisionLayer.Size * collisionLayer.TileScale);

					Vector2 maxPos;
					HUD.GameHUD HUD = Scene2d.Active.HUD;
					int leftOffset = 0;
					if (HUD != null)
					{
						screenSize.X -= HUD.Width;
						if (HUD.OnRightSide)
						{
						}
						else
						{
							// A left-side HUD lets the camera go negative by the HUD width plus
							// the offset, so the playfield's left edge can sit right of the HUD.
							leftOffset = HUD.Width + (int)Scene2d.Active.Offset.X;
						}
					}

					// The upper limit is floored at zero, so a playfield narrower than the view
					// pins the camera at 0; a 640-pixel playfield with a 288-pixel view allows up
					// to 352.
					maxPos.X = Math.Max(0, playfieldSize.X - screenSize.X);
					maxPos.Y = Math.Max(0, playfieldSize.Y - screenSize.Y);

					pos.X = SyrirenMath.ClampValue(pos.X, -leftOffset, maxPos.X);
					pos.Y = SyrirenMath.ClampValue(pos.Y, 0, maxPos.Y);
					pos.Z = 0;

					base.Position = pos;
				}
			}
		}

		public Boolean IsShaking
		{
			get
			{
				return m_fShakeTimer > 0;
			}
		}

		public Vector2 ShakeOffset
		{
			get
			{
				return m_vShakeOffset;
			}
		}

		public override void Init()
		{
			this.Position2D = Vector2.Zero;
			base.Init();
		}

		public override void Reset()
		{
			base.Reset();
			UpdateLink();
		}

		public override void Uninit()
		{
			// Iterates backwards because RemoveFollow removes entries from m_follow.
			for (int i = m_follow.Count - 1; i >= 0; --i)
			{
				RemoveFollow(m_follow[i]);
			}
			base.Uninit();
		}

		public override void Tick(GameTime i_gameTime)
		{
			base.Tick(i_gameTime);
			UpdateCameraShake(i_gameTime);
		}

		public void ApplyCameraShake(Vector2 i_vInitialCameraShake, float i_fDuration)
		{
			m_fShakeTimer = i_fDuration;
			m_vShake = i_vInitialCameraShake;
			// The per-second decrease makes the amplitude reach zero when the duration runs out;
			// (8,4) over 0.5 s loses (16,8) per second.
			m_vShakeOffsetPerTick = m_vShake / i_fDuration;
			m_vShakeOffset = i_vInitialCameraShake;
		}

		private void UpdateCameraShake(GameTime i_gameTime)
		{
			if (m_fShakeTimer > 0)
			{
				m_fShakeTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

				if (m_fShakeTimer > 0)
				{
					m_vShake -= m_vShakeOffsetPerTick * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
					// Picks a random point in a rectangle spanning plus and minus the current
					// amplitude; an amplitude of (6,3) gives the rectangle (-6,-3,12,6).
					m_vShakeOffset = SyrirenMath.GetRandom(new Rectangle((int)-m_vShake.X, (int)-m_vShake.Y, (int)(m_vShake.X * 2), (int)(m_vShake.Y * 2)));
				}
			}
			else
			{
				// After the timer runs out, the offset is zeroed on the following tick.
				m_vShakeOffset = Vector2.Zero;
				m_fShakeTimer = 0;
			}
		}

		public override Boolean UpdateLink()
		{
			base.UpdateLink();

			UpdatePos();

			return this.Dirty;
		}

		private void UpdatePos()
		{
			// In editor mode the camera does not follow anything.
			if (!Context.ContextManager.Singleton().EditorMode && m_follow.Count > 0)
			{
				Vector3 followPos = Vector3.Zero;
				int follows = 0;

				for (int i = 0; i < m_follow.Count; ++i)
				{
					if (m_follow[i].Active)
					{
						followPos += m_follow[i].Position;
						++follows;
					}
				}

				// Inactive followed objects are left out of the average, and if none is active the
				// camera does not move.
				if (follows > 0) 
				{
					followPos /= follows;

					// look into upper left
					Vector2 screenHalfSize = Constants.GAME_SCREENSIZE * 0.5f;
					HUD.GameHUD HUD = Scene2d.Active.HUD;
					int leftOffset = 0;
					if (HUD != null)
					{
						leftOffset = HUD.Width;
					}
					// The followed point is shifted by half the screen, less the scene offset and
					// half the HUD width, so it lands mid-view; a half-width of 160 with offset 16
					// and HUD 32 shifts X by 128.
					screenHalfSize.X -= Scene2d.Active.Offset.X + leftOffset * 0.5f;
					followPos.X -= screenHalfSize.X;
					followPos.Y -= screenHalfSize.Y;

					// Goes through the clamping setter.
					Position = followPos;
				}
			}
		}

		public void AddFollow(GameObject2d i_objectToFollow)
		{
			// Adding the same object twice gives it double weight in the average, and the camera
			// is also added to its Child list twice.
			i_objectToFollow.Child.Add(this);
			m_follow.Add(i_objectToFollow);
		}

		public void RemoveFollow(GameObject2d i_objectToRemove)
		{
			i_objectToRemove.Child.Remove(this);
			m_follow.Remove(i_objectToRemove);
		}

		
		public override String GetEditorTexture()
		{
			return @"Editor\Objects\Camera";
		}
	}
}
