/*
 * Flying object that follows a cosine path between the nearest Cat1 fixtures while moving steadily
 * in Y. It drops pooled pickups at intervals and marks itself for removal once past the screen
 * height. Init runs in order: the animated object and base first, then FindLimits raycasts from
 * the player paddle (or the fairy) to set the path's centre and amplitude, then SpawnPickups fills
 * one inactive pool per drop entry. The fly state advances a path time each tick, places the fairy
 * with CalculatePosOnSineWave and calls DropItem on a timer inside the drop zone. RenderEditor
 * draws the same path for a selected fairy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Scene;
using Syriren.Game.Actor.Pickups;
using Syriren.System.FSM;
using Syriren.System.Helper;

// enums
using DataType = Syriren.Game.Actor.Pickups.PickupTypes.PickupType;

namespace Syriren.Game.Actor
{
    public class Fairy : GameObject2d
    {
		/// <summary>
		/// One row of the weighted drop table: DropRate is the chance out of 100, and PoolSize is
		/// how many pickups of that type are created up front.
		/// </summary>
		private struct DropInfo
		{
			public int				DropRate;
			public DataType			PickupType;
			public int				PoolSize;

			public DropInfo(int i_iDropRate, DataType i_pickupType, int i_iPoolSize)
			{
				DropRate		= i_iDropRate;
				PickupType		= i_pickupType;
				PoolSize		= i_iPoolSize;
			}
		}

        /// <summary>
        /// The rates sum to 100, and DropItem walks them cumulatively; row order also indexes
        /// m_pickups.
        /// </summary>
        static readonly DropInfo[] FAIRY_DROP_INFO = new DropInfo[]
        {
            new DropInfo(40,	DataType.Coin,		4),
			new DropInfo(24,	DataType.Gem,		3),
			new DropInfo(24,	DataType.Potion,	3),
			new DropInfo(12,	DataType.Life,		1)
        };

        /// <summary>
        /// Pulls each path limit 16 units in from the fixture hit.
        /// </summary>
        const float FAIRY_PATH_ACCEPTANCE = 16f;
        /// <summary>
        /// Path-time units per second. The angle is twice the path time in degrees, so one full
        /// left-right cycle takes 180 units, about 5.1 seconds.
        /// </summary>
        const float FAIRY_SPEED = 35.0f;
        /// <summary>
        /// Y moves half a unit per path-time unit, which is 17.5 units per second at FAIRY_SPEED.
        /// </summary>
        const float FAIRY_Y_MOD = 0.5f;
        const float FAIRY_DROP_ITEM_DELAY = 0.5f;
        const float FAIRY_DROP_ZONE = 10 * 18;

        /// <summary>
        /// Half the lane width; X swings from m_vInitialPos.X minus this to m_vInitialPos.X plus
        /// it.
        /// </summary>
        float m_fAmplitude;
        /// <summary>
        /// Path time at spawn. Y is measured from it, so the fairy starts at m_vInitialPos.Y.
        /// </summary>
        float m_fInitialTime;
        float m_fCurrentTime;
        float m_fLocalTimer;
        Vector2 m_vInitialPos = Vector2.Zero;

        AnimatedObject2d m_animatedObject = new AnimatedObject2d();

        FSM m_fsm = new FSM();

        /// <summary>
        /// One pool per FAIRY_DROP_INFO row, at the same index.
        /// </summary>
        List <List<GameObject2d>> m_pickups = new List<List<GameObject2d>>();

        public Fairy()
        {
        }

		[Category("Class")]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
		[Description("Animation Set")]
		public string AnimationSet
		{
			get { return m_animatedObject.AnimationSetPath; }
			set { m_animatedObject.AnimationSetPath = value; }
		}

        public override void Init()
        {
            m_animatedObject.Init();

            base.Init();
            
            FindLimits();

            m_fsm.Init();

            SpawnPickups();
        }

        public override void Tick(GameTime gameTime)
        {
            m_animatedObject.Tick(gameTime);

            base.Tick(gameTime);

            m_fsm.Tick(gameTime);
        }

        public override void Uninit()
        {
            m_animatedObject.Uninit();

            base.Uninit();

            m_fsm.Uninit();
        }

        public override Vector3 Position
        {
            get { return base.Position; }
            set 
            { 
                // Keeps the animated sprite at the object's position.
                m_animatedObject.SetPosition(value);
                base.Position = value;
            }
        }

        public override void Reset()
        {
            base.Reset();

            m_animatedObject.Reset();

            // Each Reset restarts flying, which also resets the drop timer.
            m_fsm.ChangeState(new FSM.State(StateFly));
        }

        public override Rectangle GetSelectionZone()
        {
            return m_animatedObject.GetCurrentFrameRect();
        }

        private void SpawnPickups()
        {
            m_pickups.Clear();

			for (int i = 0; i < FAIRY_DROP_INFO.Length; ++i )
            {
				m_pickups.Add(new List<GameObject2d>());

				for (int n = 0; n < FAIRY_DROP_INFO[i].PoolSize; ++n)
				{
					// Pickups are spawned once here and deactivated, then reused by DropItem, so
					// no objects are created while flying.
					GameObject2d pickup = GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[(int)FAIRY_DROP_INFO[i].PickupType], this.Position);
					pickup.Active = false;

					m_pickups[i].Add(pickup);
				}
            }
        }

        private void FindLimits()
        {
            // Fallback limits kept when a ray hits no Cat1 fixture.
            int l_leftSide = 0;
            int l_rightSide = 300;

            Vector2 l_rayStart = Position2D;
            // Rays start from the paddle when the player is a Paddle, so the lane is measured at
            // the paddle's height instead of the fairy's.
            Paddle p = GameInfo.Singleton.Player as Paddle;
            if (p != null)
            {
                l_rayStart = p.Position2D;
            }
            Vector2 l_rayEnd = l_rayStart;

            l_rayEnd.X = 0;
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(
                delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
                {
                    // Returning -1 skips non-Cat1 fixtures. Returning the fraction clips the ray,
                    // so later callbacks only report closer hits and the value left comes from the
                    // nearest one.
                    if ((fixture.CollisionCategories & Category.Cat1) != 0)
                    {
                        l_leftSide = (int)(point.X + FAIRY_PATH_ACCEPTANCE);
                        return fraction;
                    }
                    else
                    {
                        return -1;
                    }
                },
                l_rayStart,
                l_rayEnd);

            l_rayEnd.X = Constants.GAME_SCREENSIZE.X;
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(
                delegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
                {
                    if ((fixture.CollisionCategories & Category.Cat1) != 0)
                    {
                        l_rightSide = (int)(point.X - FAIRY_PATH_ACCEPTANCE);
                        return fraction;
                    }
                    else
                    {
                        return -1;
                    }
                },
                l_rayStart,
                l_rayEnd);

            
            // For example, limits of 20 and 280 give an amplitude of 130 and a centre of 150.
            m_fAmplitude = (float)( l_rightSide - l_leftSide) / 2;
            m_vInitialPos.X = l_leftSide + m_fAmplitude;
            m_vInitialPos.Y = Position.Y;

            CalculateInitialTime();
        }

        void CalculateInitialTime()
        {
            // Inverts the X formula in CalculatePosOnSineWave: acos gives radians, which are
            // halved and converted to degrees so that 2t degrees matches. At X 150 with centre
            // 150, acos(0) is 90 degrees, so t is 45. The clamp keeps acos defined when the fairy
            // starts outside the path.
            m_fCurrentTime = (float)(((Math.Acos((double)MathHelper.Clamp((Position.X - m_vInitialPos.X) / m_fAmplitude, -1f, 1f))) / 2) / (float)(Math.PI / 180));

            m_fCurrentTime = Math.Max(0, m_fCurrentTime);

            m_fInitialTime = m_fCurrentTime;
        }

        Vector2 CalculatePosOnSineWave(float i_fTime)
        {
            Vector2 l_pos = Vector2.Zero;

            // Multiplying by pi/90 turns the time into an angle of two degrees per unit, in
            // radians, so the cosine repeats every 180 units.
            float l_fDegAngle = (float) (Math.PI / 90) * i_fTime;

            l_pos.X = m_vInitialPos.X + m_fAmplitude * (float)Math.Cos(l_fDegAngle);
            // For example, 10 time units after start, Y is 5 units past m_vInitialPos.Y.
            l_pos.Y = (i_fTime - m_fInitialTime) * FAIRY_Y_MOD + m_vInitialPos.Y;

            return l_pos;
        }

        void DropItem()
        {
            // Each row's rate is subtracted from the roll in turn: a roll of 50 fails Coin (40),
            // leaves 10 and picks Gem (24).
            int l_iRand = SyrirenMath.GetRandom(0, 100);

            for (int i = 0; i < FAIRY_DROP_INFO.Length; ++i )
            {
				if (l_iRand < FAIRY_DROP_INFO[i].DropRate)
                {
                    // If every pickup of the chosen type is active, the loop falls through. The
                    // roll then goes negative, so the next row with a free pickup is taken.
                    for (int n = 0; n < m_pickups[i].Count; ++n)
                    {
                        if (!m_pickups[i][n].Active)
                        {
                            m_pickups[i][n].Reset();
                            m_pickups[i][n].Position = Position;
                            return;
                        }
                    }
                }

				l_iRand -= FAIRY_DROP_INFO[i].DropRate;
            }
        }

		public override void Render()
		{
			m_animatedObject.Render(GetRenderPriority());

			base.Render();
		}

        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                Renderer renderer = Renderer.Singleton;

                // Recomputes from the current editor position, so the preview follows the fairy as
                // it is moved.
                m_vInitialPos.Y = Position.Y;
                CalculateInitialTime();

                Vector2 l_currDrawPos = Position2D;
                Vector2 l_nexPos = Vector2.Zero;
                // Draws in 5-unit steps up to path time 270.
                for (float i = m_fCurrentTime; i < 270; i += 5.0f)
                {
                    l_nexPos = CalculatePosOnSineWave(i);
                    renderer.DrawLine(l_currDrawPos, l_nexPos, Color.Red);
                    l_currDrawPos = l_nexPos;
                }
            }
        }

        public void StateFly(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_fLocalTimer = FAIRY_DROP_ITEM_DELAY;
                    break;
                case FSM.StateStep.Update:
                        
                    // Position is set before the time advances, so the first Update places the
                    // fairy at its spawn point.
                    Position2D = CalculatePosOnSineWave(m_fCurrentTime);

                    m_fCurrentTime += (float)i_gameTime.ElapsedGameTime.TotalSeconds * FAIRY_SPEED;

                    // Items drop only while Y is at or below 180.
                    if (Position.Y <= FAIRY_DROP_ZONE)
                    {
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fLocalTimer < 0)
                        {
                            DropItem();
                            m_fLocalTimer = FAIRY_DROP_ITEM_DELAY;
                        }
                    }
                    if (Position.Y > Constants.GAME_SCREENSIZE.Y + 50)
                    {
                        MarkForRemove = true;
                    }
                    break;
            }
        }
    }
}
