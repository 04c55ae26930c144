/*
 * Makes an NPC wander inside a rectangle. After a random pause in idle it tries a random
 * neighbouring tile, and while walking it keeps stepping in the same direction for a random number
 * of tiles. Every candidate tile must lie inside WalkZone and pass CanGoToTargetTilePos before it
 * becomes m_vTargetPosition. SetDirection keeps the facing animation and flip in step with the
 * direction and the idle or walking flags. Talking and idle animations come from NPC, with extra
 * idles starting at animation 6.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.System.FSM;
using Syriren.Engine.Graphics;
using Syriren.Engine.Scene;

namespace Syriren.Game.Actor
{
    public class WalkingNPC : NPC
    {
        /// <summary>
        /// World-space rectangle, not relative to the NPC; the default covers every non-negative
        /// coordinate.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle m_walkZone = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
        [Description("Zone allowed to walk")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [Category("Instance")]
        public Rectangle WalkZone
        {
            get
            {
                return m_walkZone;
            }
            set
            {
                m_walkZone = value;
            }
        }

        /// <summary>
        /// Always restarts facing down in the idle state.
        /// </summary>
        public override void Reset()
        {
 	        base.Reset();
            m_direction = PlayerDirection.Down;
            m_fsm.SetState(new FSM.State(StateIdle));
        }

        /// <summary>
        /// Picks the idle or walk animation for the new direction from WALKINGNPC_ANIMINFO. If
        /// neither flag is set the current animation is kept, but the flip is always taken from the
        /// table. The animation is only assigned when it changes.
        /// </summary>
        void SetDirection(PlayerDirection l_newDirection)
        {
            m_direction = l_newDirection;

            int anim = Animator.CurrentAnimation;
            if (m_bIdle)
            {
                anim = WALKINGNPC_ANIMINFO[(int)m_direction].m_idleAnimID;
            }
            else if (m_bWalking)
            {
                anim = WALKINGNPC_ANIMINFO[(int)m_direction].m_walkAnimID;
            }
            if (Animator.CurrentAnimation != anim)
            {
                Animator.CurrentAnimation = anim;
            }
           
            Animator.HorizontalFlipped = WALKINGNPC_ANIMINFO[(int)m_direction].m_bFlipHorizontal;
        }

        /// <summary>
        /// Indexed by (int)PlayerDirection; the last two entries share their animation numbers and
        /// differ only in the flip flag.
        /// </summary>
        static TileActor.AnimInfo[] WALKINGNPC_ANIMINFO = new TileActor.AnimInfo[]
                {
                    new TileActor.AnimInfo(2, 5, false),
                    new TileActor.AnimInfo(0, 3, false),
                    new TileActor.AnimInfo(1, 4, true),
                    new TileActor.AnimInfo(1, 4, false),
                };

        protected override int GetBaseIdleAnim()
        {
            // Animations 0 to 5 belong to the direction table, so extra idles start at 6.
            return 6;
        }

        private const int WALKINGNPC_MAX_IDLE_DURATION = 8;
        private const int WALKINGNPC_MIN_EXTRA_STEP = 4;
        private const int WALKINGNPC_MAX_EXTRA_STEP = 8;

        /// <summary>
        /// Seconds of pause left in idle before wandering, drawn from the extra-step range 4 to 8.
        /// </summary>
        float m_fLocalTimer;
        /// <summary>
        /// Tries one random neighbouring tile. Example: from tile (4, 7) with iXorY 1 and iNegOrPos
        /// 0 the candidate is (4, 6), so direction.Y is -1 and the NPC faces Up. If the tile is
        /// outside the zone or blocked nothing changes, and because the idle timer stays at or
        /// below 0, another tile is tried on the next update.
        /// </summary>
        void FindNewDirection()
        {
            Vector2 tryTargetTile = m_vCurrentTilePosition;

            // 0 = x, 1 = y
            int iXorY = SyrirenMath.GetRandom(0, 1);


            // 0 = -1, 1 = 1
            int iNegOrPos = SyrirenMath.GetRandom(0, 1);

            if (iXorY == 0)
            {
                tryTargetTile.X += iNegOrPos == 0 ? -1 : 1;
            }
            else
            {
                tryTargetTile.Y += iNegOrPos == 0 ? -1 : 1;
            }


            // ok now check if in map bounds, and collision box
            if (IsInWalkingZone(tryTargetTile)
                && CanGoToTargetTilePos(tryTargetTile))
            {
                // ok
                // which direction??
                Vector2 direction = tryTargetTile - m_vCurrentTilePosition;

                if (direction.X > 0)
                {
                    SetDirection(PlayerDirection.Right);
                }
                else if (direction.X < 0)
                {
                    SetDirection(PlayerDirection.Left);
                }
                else if (direction.Y > 0)
                {
                    SetDirection(PlayerDirection.Down);
                }
                else
                {
                    SetDirection(PlayerDirection.Up);
                }

                m_vTargetPosition = tryTargetTile;
            }
        }

        /// <summary>
        /// Tests the tile's world position against WalkZone; XNA's Rectangle.Contains includes the
        /// left and top edges but not the right and bottom ones.
        /// </summary>
        bool IsInWalkingZone(Vector2 i_vTargetPos)
        {
            Vector2 realPos = GetPositionFromTile(i_vTargetPos);

            return WalkZone.Contains((int)realPos.X, (int)realPos.Y);
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                Renderer renderer = Renderer.Singleton;
                Rectangle rc = WalkZone;
                // WalkZone is in world coordinates, so only the camera offset is removed before
                // drawing.
                rc.X -= (int)Scene2d.Active.GameCamera.Position2D.X;
                rc.Y -= (int)Scene2d.Active.GameCamera.Position2D.Y;
                renderer.DrawRectangle(rc, Color.Aquamarine);
            }
        }

        #region States
        public override void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                // Enter
                case FSM.StateStep.Enter:

                    // The base enter runs first and sets m_bReadyToTalk; it does not force
                    // animation 0 for walking NPCs, and SetDirection then restores the idle
                    // animation for the current facing.
                    base.StateIdle(i_stateStep, i_gameTime);
                    SetDirection(m_direction);
                    m_fLocalTimer = SyrirenMath.GetRandom(WALKINGNPC_MIN_EXTRA_STEP,
                        WALKINGNPC_MAX_EXTRA_STEP);
                    break;

                // Run
                case FSM.StateStep.Update:

                    if (m_fLocalTimer > 0)
                    {
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        FindNewDirection();
                    }
                    // The base update still runs, so NPC's idle-animation timer keeps counting
                    // while the wander pause runs.
                    base.StateIdle(i_stateStep, i_gameTime);
                    break;                

                // Leave
                case FSM.StateStep.Exit:
                    base.StateIdle(i_stateStep, i_gameTime);
                    break;                
            }
        }

        /// <summary>
        /// Tiles left to continue in the current direction during this walk.
        /// </summary>
        int m_iStepsToTake;
        public override void StateWalk(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                // Enter
                case FSM.StateStep.Enter:
                    base.StateWalk(i_stateStep, i_gameTime);
                    SetDirection(m_direction);
                    m_iStepsToTake = SyrirenMath.GetRandom(WALKINGNPC_MIN_EXTRA_STEP,
                        WALKINGNPC_MAX_EXTRA_STEP);
                    break;

                // Run
                case FSM.StateStep.Update:
                    // A step is only taken once the previous target is reached. The counter drops
                    // before the checks, so a blocked tile still uses up a step and leaves the
                    // target unchanged.
                    if (ReachedTargetPosition() && m_iStepsToTake > 0)
                    {
                        --m_iStepsToTake;
                        Vector2 tryTargetTile = m_vCurrentTilePosition;
                        switch (m_direction)
                        {
                            case PlayerDirection.Up:
                                tryTargetTile.Y -= 1;
                                break;
                            case PlayerDirection.Down:
                                tryTargetTile.Y += 1;
                                break;
                            case PlayerDirection.Left:
                                tryTargetTile.X -= 1;
                                break;
                            case PlayerDirection.Right:
                                tryTargetTile.X += 1;
                                break;
                        }

                        // ok now check if in map bounds, and collision box
                        if (IsInWalkingZone(tryTargetTile)
                            && CanGoToTargetTilePos(tryTargetTile))
                        {
                            m_vTargetPosition = tryTargetTile;
                        }
                    }
                    // Runs after the target is extended, so the base walk sees the new target in
                    // the same frame.
                    base.StateWalk(i_stateStep, i_gameTime);
                    break;

                // Leave
                case FSM.StateStep.Exit:
                    base.StateWalk(i_stateStep, i_gameTime);
                    break;
            }
        }
        #endregion
        
    }
}
