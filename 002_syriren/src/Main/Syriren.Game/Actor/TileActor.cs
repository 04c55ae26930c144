/*
 * Moves an actor one grid cell at a time on the scene's collision tile layer.
 * m_vCurrentTilePosition is where the actor stands and m_vTargetPosition where it is headed. When
 * they differ, StateIdle switches to StateWalk, and PostTick drives the body at WalkSpeed along
 * m_direction, snapping it onto the target's pixel position once reached or passed; StateWalk then
 * returns to idle. CanGoToTargetTilePos tests a target against solid tiles and other actors'
 * target footprints, so a cell another actor is walking into already counts as taken.
 */
using System;
using FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Dynamics;
using Syriren.Engine;
using Syriren.System.FSM;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics;
using Syriren.Engine.Messaging;
using Syriren.Engine.Graphics.Playfield;
using FarseerPhysics.Collision;
using System.ComponentModel;
using Syriren.Engine.Audio;

namespace Syriren.Game.Actor
{
    /// <summary>
    /// Versions of the same actor
    /// </summary>
    public class TileActor : Character
    {
        /// <summary>
        /// Pairs an idle and a walk animation id with whether the sprite is flipped horizontally.
        /// </summary>
        protected struct AnimInfo
        {
            public int m_walkAnimID;
            public int m_idleAnimID;

            public Boolean m_bFlipHorizontal;

            public AnimInfo(int l_idleAnimID, int l_walkAnimID, bool l_bFlipHorizontal)
            {
                m_idleAnimID = l_idleAnimID;
                m_walkAnimID = l_walkAnimID;

                m_bFlipHorizontal = l_bFlipHorizontal;
            }
        }
        /// <summary>
        /// Count equals the number of real directions (4).
        /// </summary>
        public enum PlayerDirection
        {
            Up = 0,
            Down,
            Left,
            Right,
            Count
        }
        /// <summary>
        /// m_bIdle holds between StateIdle Enter and Exit, and m_bWalking between StateWalk Enter
        /// and Exit. m_bWalking gates UpdatePos in PostTick.
        /// </summary>
        protected Boolean m_bIdle = false;
        protected Boolean m_bWalking = false;
        /// <summary>
        /// Chooses the axis and sign of the walking velocity and which crossing test snaps the
        /// actor.
        /// </summary>
        protected PlayerDirection m_direction = PlayerDirection.Down;
        /// <summary>
        /// m_vCurrentTilePosition changes only on a snap or a teleport, and ReachedTargetPosition
        /// compares the two positions exactly.
        /// </summary>
        protected Vector2 m_vCurrentTilePosition = Vector2.Zero; // Take the Collision Layer as a reference for the tile Position
        protected Vector2 m_vTargetPosition = Vector2.Zero; // When not walking, Target Position and Current Position are the same

        /// <summary>
        /// Width and height of the footprint in tiles. Even values shift pixel positions by half a
        /// tile.
        /// </summary>
        protected Point m_vDimensions = new Point(2, 1); // Tiles occupied by this actor

        /// <summary>
        /// Speed along a single axis, written to the body velocity on every post-tick while
        /// walking.
        /// </summary>
        float m_fSpeed = 40f;

        public TileActor()
            : base()
        {
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class), Category("Class"),
            Description("Dimensions in tiles of collision")]
        public Point TileDimensions
        {
            get { return m_vDimensions; }
            set { m_vDimensions = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class), Category("Class"),
        Description("Walk Speed")]
        public float WalkSpeed
        {
            get { return m_fSpeed; }
            set { m_fSpeed = value; }
        }

        public PlayerDirection Direction
        {
            get { return m_direction; }
            
        }

        #region GameObject
        /// <summary>
        /// Re-snaps tile state to the current position through TeleportTo so no walk is triggered,
        /// faces Down, and forces Idle with SetState.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_bWalking = false;
            m_bIdle = false;

            TeleportTo(Position2D);
            m_direction = PlayerDirection.Down;
            m_fsm.SetState(new FSM.State(StateIdle));
        }

        /// <summary>
        /// Because the collision world center on the middle of the bounding box
        /// and the Actor box is ceiled during computation, the box doesn't match when
        /// the dimensions are even
        /// </summary>
        /// <param name="l_vTargetPos"></param>
        /// <returns></returns>
        protected Vector2 GetTopLeftTileCorner(Vector2 l_vTargetPos)
        {
            Vector2 l_vTopLeft = Vector2.Zero;

            // The centre-to-corner offset per axis is ceil(dim / 2) - 1, so odd sizes are centred
            // and even sizes reach one tile further right or down. Dimensions (2, 1) give offset
            // (0, 0), (3, 3) give (1, 1), and (4, 2) give (1, 0).
            l_vTopLeft.X = l_vTargetPos.X - (float)(Math.Ceiling(m_vDimensions.X / 2.0f) - 1);
            l_vTopLeft.Y = l_vTargetPos.Y - (float)(Math.Ceiling(m_vDimensions.Y / 2.0f) - 1);

            return l_vTopLeft;
        }

        /// <summary>
        /// Draws a half-transparent red box on each tile of the target footprint, in screen space:
        /// the camera position and half a tile are subtracted. The outer loop steps columns in X,
        /// and Y restarts for each column.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();

            Renderer l_renderer = Renderer.Singleton;
            TileLayer tileLayer = Scene2d.Active.Playfield.CollisionLayer;
            if (tileLayer != null)
            {
                Color l_color = Color.Red;

                l_color.A = 128;

                int l_iScale = tileLayer.TileScale;
                Vector2 l_vCamPosition = Scene2d.Active.GameCamera.Position2D;

                Rectangle l_rect = new Rectangle(0, 0, l_iScale, l_iScale);

                Vector2 l_vTopLeftCorner = GetTopLeftTileCorner(m_vTargetPosition);

                l_rect.X = (int)(tileLayer.ConvertTileToCoord(l_vTopLeftCorner).X - l_vCamPosition.X - l_iScale / 2 + Scene2d.Active.Offset.X);
                for (Int32 x = 0; x < m_vDimensions.X; x++)
                {

                    l_rect.Y = (int)(tileLayer.ConvertTileToCoord(l_vTopLeftCorner).Y - l_vCamPosition.Y - l_iScale / 2);
                    for (Int32 y = 0; y < m_vDimensions.Y; y++)
                    {
                        l_renderer.DrawBox(l_rect, l_color);

                        l_rect.Y += l_iScale;
                    }

                    l_rect.X += l_iScale;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets both tile positions to the tile under i_vPos, so ReachedTargetPosition holds and no
        /// walk starts, then moves the body and its shadow.
        /// </summary>
        protected void TeleportTo(Vector2 i_vPos)
        {
            m_vCurrentTilePosition = GetTilePositionFromCoord(i_vPos);
            m_vTargetPosition = m_vCurrentTilePosition;
            Position2D = i_vPos;
            m_shadow.Animator.SetPosition(Position + m_shadow.FXOffset);
        }

        /// <summary>
        /// Footprint in tile units at the target position; other actors test against this.
        /// </summary>
        public Rectangle GetTileCollisionRect()
        {
            return GetTileCollisionRect(m_vTargetPosition);
        }

        private Rectangle GetTileCollisionRect(Vector2 l_vTargetPos)
        {
            Vector2 l_vTopLeft = GetTopLeftTileCorner(l_vTargetPos);
            return new Rectangle((int)l_vTopLeft.X, (int)l_vTopLeft.Y, m_vDimensions.X, m_vDimensions.Y);
        }

        /// <summary>
        /// Each tile under the proposed footprint is clamped into the layer and must have id 0.
        /// With no collision layer only the actor check runs. Overlapping another active
        /// TileActor's target footprint also blocks the move.
        /// </summary>
        protected Boolean CanGoToTargetTilePos(Vector2 l_vTargetPos)
        {
            Vector2 l_vTopLeft = GetTopLeftTileCorner(l_vTargetPos);

            TileLayer l_collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
            if (l_collisionLayer != null)
            {
                for (Int32 x = 0; x < m_vDimensions.X; x++)
                {
                    for (Int32 y = 0; y < m_vDimensions.Y; y++)
                    {
                        Vector2 l_vTarget = l_collisionLayer.ClampTilePosition(l_vTopLeft + new Vector2(x,y));

                        // TileMap is indexed column first, as [x][y].
                        Tile l_tile = l_collisionLayer.TileMap[(int)l_vTarget.X][(int)l_vTarget.Y];

                        if (l_tile.tileId > 0)
                            return false;
                    }
                }
            }

            TileActor l_actor = IsTargetIntersectingWithOtherActor(l_vTargetPos, false);
            if (l_actor != null)
                return false;

            return true;
        }

        /// <summary>
        /// l_bMustHaveSomethingToSay: NPC that doesn't have anything to say can be ignored by the intersection
        /// </summary>
        /// <param name="l_vTargetPos"></param>
        protected TileActor IsTargetIntersectingWithOtherActor(Vector2 l_vTargetPos, Boolean l_bMustHaveSomethingToSay)
        {

            // Returns the first active TileActor other than this one whose target footprint
            // overlaps the footprint at l_vTargetPos, or null if none. With the flag set, non-NPCs
            // and NPCs with nothing to say are skipped.
            Rectangle l_collisionRect = GetTileCollisionRect(l_vTargetPos);
            foreach (GameObjectLayer.GameObjectData l_gameObj in Scene2d.Active.Playfield.GOLayer.GameObject2dList)
            {
                if (l_gameObj.m_gameObject.Active && l_gameObj.m_gameObject != this
                    && l_gameObj.m_gameObject is TileActor)
                {
                    TileActor l_actor = (TileActor)l_gameObj.m_gameObject;
                    Rectangle l_actorCollisionRect = l_actor.GetTileCollisionRect();

                    Boolean l_bMustBeTested = true;

                    if(l_bMustHaveSomethingToSay)
                    {
                        NPC l_npc = null;
                        if (l_actor is NPC)
                            l_npc = (NPC)l_actor;

                        if (l_npc == null || !l_npc.HasSomethingToSay() )
                            l_bMustBeTested = false;
                    }

                    if (l_collisionRect.Intersects(l_actorCollisionRect) && l_bMustBeTested)
                        return l_actor;

                }
            }

            return null;
        }

        /// <summary>
        /// Without a collision layer every coordinate maps to tile (0, 0).
        /// </summary>
        private Vector2 GetTilePositionFromCoord(Vector2 i_vPosition)
        {
            TileLayer l_mapLayer = Scene2d.Active.Playfield.CollisionLayer;
            if (l_mapLayer != null)
                return l_mapLayer.ConvertCoordToTile(i_vPosition);
            return Vector2.Zero;
        }

        protected Vector2 GetPositionFromTile(Vector2 i_vPosition)
        {
            TileLayer l_map = Scene2d.Active.Playfield.CollisionLayer;
            if (l_map != null)
            {
                // For even dimensions the centre lies between two tiles, so the position is
                // shifted by TileScale / 2 - 1. With TileScale 16 and dimensions (2, 1), X grows
                // by 7 and Y is unchanged.
                Vector2 l_vNewPosition = l_map.ConvertTileToCoord(i_vPosition);

                // If we have an even number of dimensions along some axis, we need to shift the position by half a tile
                if (m_vDimensions.X % 2 == 0)
                    l_vNewPosition.X += (l_map.TileScale / 2 - 1); // -1 to account for the huge collision world coverage (CW doesn't cover the last pixel)
                if (m_vDimensions.Y % 2 == 0)
                    l_vNewPosition.Y += (l_map.TileScale / 2 - 1);

                return l_vNewPosition;
            }
                return Vector2.Zero;
        }

        protected Boolean ReachedTargetPosition()
        {
            return (m_vCurrentTilePosition == m_vTargetPosition);
        }

        /// <summary>
        /// Movement is applied after the main tick and only while StateWalk is active.
        /// </summary>
        public override void PostTick()
        {
            base.PostTick();

            if (m_bWalking)
            {
                UpdatePos();
            }
        }

        private void UpdatePos()
        {
            // Velocity comes from m_direction alone; the target is only used to decide where to
            // stop.
            Vector2 l_newSpeed = Vector2.Zero;

            TileLayer l_collisionLayer;

            switch (m_direction)
            {
                case PlayerDirection.Down: l_newSpeed = new Vector2(0, WalkSpeed); break;
                case PlayerDirection.Up: l_newSpeed = new Vector2(0, -WalkSpeed); break;
                case PlayerDirection.Left: l_newSpeed = new Vector2(-WalkSpeed, 0); break;
                case PlayerDirection.Right: l_newSpeed = new Vector2(WalkSpeed, 0); break;
            }

            BodyComponent.LinearVelocity = l_newSpeed;

            if (!ReachedTargetPosition())
            {
                l_collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
                if (l_collisionLayer != null)
                {
                    Vector2 l_vTargetPosition = GetPositionFromTile(m_vTargetPosition);
                    // Snaps once the body reaches or passes the target pixel along its direction.
                    // Copying the target into m_vCurrentTilePosition makes ReachedTargetPosition
                    // true, so StateWalk zeroes velocity and returns to idle.
                    switch (m_direction)
                    {
                        case PlayerDirection.Down:
                            if(Position.Y >= l_vTargetPosition.Y)
                            {
                                Position2D = l_vTargetPosition;
                                m_vCurrentTilePosition = m_vTargetPosition;
                            }
                            break;

                        case PlayerDirection.Up:
                            if (Position.Y <= l_vTargetPosition.Y)
                            {
                                Position2D = l_vTargetPosition;
                                m_vCurrentTilePosition = m_vTargetPosition;
                            }
                            break;

                        case PlayerDirection.Left:
                            if (Position.X <= l_vTargetPosition.X)
                            {
                                Position2D = l_vTargetPosition;
                                m_vCurrentTilePosition = m_vTargetPosition;
                            }
                            break;

                        case PlayerDirection.Right:
                            if (Position.X >=l_vTargetPosition.X)
                            {
                                Position2D = l_vTargetPosition;
                                m_vCurrentTilePosition = m_vTargetPosition;
                            }
                            break;
                    }


                }
            }
        }

        public virtual void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                                        
                                        // Stops the body and places it exactly on the current
                                        // tile's pixel position before updating child links.
                                        BodyComponent.LinearVelocity = Vector2.Zero;
                                        Position2D = GetPositionFromTile(m_vCurrentTilePosition);
                                        UpdateChildLink();
                                        m_bIdle = true;
                                        break;

                case FSM.StateStep.Update: 
                                        // Any difference between current and target tile starts a
                                        // walk, so setting m_vTargetPosition alone is enough to
                                        // move the actor.
                                        if (!ReachedTargetPosition())
                                        {
                                            m_fsm.ChangeState(new FSM.State(StateWalk));
                                        }
                                        break;

                case FSM.StateStep.Exit: m_bIdle = false;
                                        break;
            }
        }

        public virtual void StateWalk(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter: m_bWalking = true;
                    break;

                case FSM.StateStep.Update:
                    if (ReachedTargetPosition())
                    {
                        // Velocity is zeroed here because UpdatePos stops running once m_bWalking
                        // is cleared on Exit.
                        BodyComponent.LinearVelocity = Vector2.Zero;
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                    break;

                case FSM.StateStep.Exit: m_bWalking = false;
                    break;
            }
        }

    }

}
