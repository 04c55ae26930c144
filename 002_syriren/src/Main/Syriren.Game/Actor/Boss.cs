/*
 * Base for boss enemies. On Reset it caches the first Paddle found in the playfield's object
 * layer, and IsAlignedToPaddle reads it for subclasses. ApplyFlash, NoMoreEnemies and
 * KillAllEnemies act on the active scene. The blow-up runs through StateBlowUp: on Enter it kills
 * every other AI and sets m_bBlowUp, then each Update calls DoBlowUp, which spawns the configured
 * pickup when the animation reaches DropFrame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren.Engine.Scene;
using Syriren.Game.Actor.Pickups;

// enums
using DataType = Syriren.Game.Actor.Pickups.PickupTypes.PickupType;
using Syriren.Engine.Graphics.Playfield;

namespace Syriren.Game.Actor
{
    public class Boss : AI
    {
        protected Paddle m_paddle = null;

		private int										m_dropFrame = 0;

		/// <summary>
		/// Exposed as int so the editor's EnumTypeConverter can list DataType names; the setter
		/// casts the int straight back to DataType.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
		[EnumType(typeof(DataType))]
		[Category("Class")]
		[Description("Drop type on death")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public int DropType
		{
			get { return (int)m_dropType; }
			set { m_dropType = (DataType)value; }
		}

		[Description("Frame to spawn drop")]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
		[Category("Class")]
		public int DropFrame
		{
			get { return m_dropFrame; }
			set { m_dropFrame = value; }
		}

		/// <summary>
		/// Defaults to AmuletBlue; DoBlowUp only spawns types declared before PotionHealthBig in
		/// the enum.
		/// </summary>
		private DataType								m_dropType = DataType.AmuletBlue;
		protected bool									m_bBlowUp = false;

		public Boss()
		{
		}

        public override void Init()
        {
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();
			m_bBlowUp = false;

			// Find the paddle

			foreach (GameObjectLayer.GameObjectData l_data in Scene2d.Active.Playfield.GOLayer.GameObject2dList)
			{
				// Only the first Paddle found is kept, because the loop stops there.
				if (l_data.m_gameObject is Paddle)
				{
					m_paddle = l_data.m_gameObject as Paddle;
					break;
				}
			}

        }

        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        protected bool IsAlignedToPaddle(float i_vOffset)
        {
            if (m_paddle == null)
            {
                return false;
            }

            // Compares X only: with the paddle at X 100 and an offset of 8, a boss at X 105 is
            // aligned and one at 108 is not.
            return Math.Abs(m_paddle.Position.X - Position.X) < i_vOffset;
        }
        
        protected void ApplyFlash(Dictionary<int, Color> i_flashInfo)
        {
            // Only frames listed in the dictionary change the scene's flash color; other frames
            // leave the last color set.
            if (i_flashInfo.ContainsKey(Animator.CurrentFrameID))
            {
                Color l_color = i_flashInfo[Animator.CurrentFrameID];
                Scene2d.Active.FlashColor = l_color;
            }
        }

        protected bool NoMoreEnemies()
        {
            Scene2d l_currScene = Scene2d.Active;

            foreach (GameObjectLayer.GameObjectData l_data in l_currScene.GameObject2dList)
            {
                // The boss skips itself, so it never counts as a remaining enemy.
                if ((l_data.m_gameObject is AI) && ((l_data.m_gameObject as AI) != this))
                {
                    AI l_ai = l_data.m_gameObject as AI;
                    if (!l_ai.Dead && l_ai.Active)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected void KillAllEnemies()
        {
            Scene2d l_currScene = Scene2d.Active;

            foreach (GameObjectLayer.GameObjectData l_data in l_currScene.GameObject2dList)
            {
                if ((l_data.m_gameObject is AI) && ((l_data.m_gameObject as AI) != this))
                {
                    AI l_ai = l_data.m_gameObject as AI;
                    // Each other AI is hit with int.MaxValue damage and no source objects, whether
                    // or not it is already dead or inactive.
                    l_ai.DoHit(null, null, int.MaxValue);
                }
            }
        }

        protected void DoBlowUp()
        {
            // JustChangedFrames limits the drop to the one tick the animation enters DropFrame, so
            // nothing is spawned again while that frame holds.
            if (Animator.JustChangedFrames && Animator.CurrentFrameID == DropFrame)
            {
                ShowShadow = false;
	            if (DropType < (int)DataType.PotionHealthBig)
	            {
		            bool	l_bItemSpawned = false;

		            if (DropType >= (int)DataType.AmuletBlue && DropType <= (int)DataType.AmuletYellow)
		            {
			            // Amulets index the save's picked-up flags from AmuletBlue, so an amulet
			            // the player already has is not spawned again; the flag array follows the
			            // enum order.
			            l_bItemSpawned = GameInfo.Singleton.Save.m_amuletPickedUp[DropType - (int)DataType.AmuletBlue];
		            }

		            if (!l_bItemSpawned)
		            {
			            GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[DropType], Position); 
		            }
	            }
            }
        }

		public virtual void StateBlowUp(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
				case FSM.StateStep.Enter:
					KillAllEnemies();
					m_bBlowUp = true;
					break;
				case FSM.StateStep.Update:
					DoBlowUp();
					break;
				case FSM.StateStep.Exit:
					m_bBlowUp = false;
					break;
			}
		}

    }
}
