/*
 * As a MainController for a computer-controlled Character, produces a movement direction that
 * steers away from the scene's boss. On early calls, GetDirection searches Scene2d.Active for a
 * Boss. Once one is found, each call checks whether the owner is within panic range, or whether
 * the direction timer has expired. In either case it asks GetNewDirection for a fresh direction
 * based on the boss-to-owner vector. Tick only counts the timers down, so it has to run every
 * frame for panic and direction changes to recur. GetDirection returns the direction held before
 * the call, so a newly chosen one takes effect on the next call.
 */
using System;
using Microsoft.Xna.Framework;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Pickups;
using Syriren.Game.Actor.Projectiles;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics;
using Syriren.Engine.Audio;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Microsoft.Xna.Framework.Graphics;

namespace Syriren.Game.Controller
{
    public class AIController : MainController
    {
        private const float AICONTROLLER_REMEMBER_COL_DURATION = 3.0F;
        /// <summary>
        /// Seconds a chosen direction is kept before GetDirection picks a new one, even when far
        /// from the boss.
        /// </summary>
        private const float AICONTROLLER_DIRECTION_DURATION = 45.0F;
        /// <summary>
        /// Seconds during which a new panic turn is allowed only if the owner is moving toward the
        /// boss.
        /// </summary>
        private const float AICONTROLLER_PANICK_DURATION = 30.0F;
        /// <summary>
        /// Distance from the boss within which the owner panics and turns away.
        /// </summary>
        private const float AICONTROLLER_PANICK_RANGE = 90.0F;

        private float m_fPanickTimer = 0.0F;
        private float m_fDirectionTimer = 0.0F;
        private float m_fCollisionTimer = 0.0F;
        private Vector2 m_vDirection = Vector2.Zero;
        private Vector2 m_vLastCollision = Vector2.Zero;

        /// <summary>
        /// Cached boss; it stays null and the search repeats on every call until a Boss is found.
        /// </summary>
        private GameObject2d m_boss = null;
        private Character m_owner = null;

        //------------------------------------------------------------------------
        public AIController( Character i_owner )
        {
            m_owner = i_owner;

        }
        //------------------------------------------------------------------------
        public override void Tick( GameTime i_gameTime )
        {
            // Each active timer counts down by the frame time and may end slightly below zero.
            float fElapsedTime = (float)( i_gameTime.ElapsedGameTime.TotalSeconds );

            if ( m_fPanickTimer > 0.0F )
            {
                m_fPanickTimer -= fElapsedTime;
            }

            if ( m_fDirectionTimer > 0.0F )
            {
                m_fDirectionTimer -= fElapsedTime;
            }

            if ( m_fCollisionTimer > 0.0F )
            {
                m_fCollisionTimer -= fElapsedTime;
            }
        }
        //------------------------------------------------------------------------
        public override Vector2 GetDirection( bool i_bGetMouseDelta )
        {
            // The value is captured before any update below, so a direction chosen during this
            // call is returned only by the next call.
            Vector2 vResult = m_vDirection;

            if (m_boss == null)
            {
                // Scans the whole list and keeps the last Boss found.
                for (int i = 0; i < Scene2d.Active.GameObject2dList.Count; ++i )
                {
                    GameObject2d go = Scene2d.Active.GameObject2dList[i].m_gameObject;
                    if ( go is Boss )
                    {
                        m_boss = go;
                    }
                }

                // Without a boss to flee, the direction is fully random and changes on every call
                // until a boss is found.
                GetNewDirection( Vector2.Zero );
            }
            else
            {
                Vector2 vBossPos = m_boss.Position2D;
                Vector2 vPos = m_owner.Position2D;

                // is in panick zone ?
                Vector2 vNewDir = vPos - vBossPos;
                // vNewDir points from the boss to the owner. A negative dot product means the
                // current direction heads toward the boss.
                float fIsGoingAway = SyrirenMath.Dot( m_vDirection, vNewDir );
                // A new panic turn is allowed when the panic timer has run out, or at any time
                // while the owner is moving toward the boss.
                if ( m_fPanickTimer <= 0.0F || fIsGoingAway < 0.0F )
                {
                    float fDist = vNewDir.Length();
                    if ( fDist <= AICONTROLLER_PANICK_RANGE )
                    {
                        m_fPanickTimer = AICONTROLLER_PANICK_DURATION;

                        // get the new dir
                        GetNewDirection( vNewDir );
                    }
                }

                // direction reset
                if ( m_fDirectionTimer <= 0.0F )
                {
                    // When the 45-second timer expires, a direction away from the boss is chosen
                    // whatever the distance.
                    GetNewDirection( vNewDir );
                }
            }

            return vResult;
        }
        //------------------------------------------------------------------------
        public void GetNewDirection( Vector2 i_vCollisionDir )
        {
            // Every call restarts the 45-second direction timer, including panic turns.
            Vector2 vNewDir = Vector2.Zero;
            m_fDirectionTimer = AICONTROLLER_DIRECTION_DURATION;

            // total random
            if ( i_vCollisionDir == Vector2.Zero )
            {
                // Each component is an independent GetRandom(-1, 1) draw, so the result is not
                // normalized.
                vNewDir = new Vector2( SyrirenMath.GetRandom( -1, 1 ), SyrirenMath.GetRandom( -1, 1 ) );
            }
            // use a reverse direction for the one you just stuck to another collision
            else if ( m_fCollisionTimer > 0.0F )
            {
                if ( global::System.Math.Abs( m_vLastCollision.X ) > global::System.Math.Abs( m_vLastCollision.Y ) )
                {
                    vNewDir.X = global::System.Math.Sign( m_vLastCollision.X ) * 1;
                    vNewDir.Y = global::System.Math.Sign( i_vCollisionDir.Y ) * 1;
                }
                else
                {
                    vNewDir.X = global::System.Math.Sign( i_vCollisionDir.X ) * 1;
                    vNewDir.Y = global::System.Math.Sign( m_vLastCollision.Y ) * 1;
                }
            }
            // compute direction
            else
            {
                // The dominant axis of the away vector gets its sign and the other axis is random.
                // Example: (50, -20) gives X = 1 with a random Y. A tie such as (5, 5) goes to the
                // Y branch.
                if ( global::System.Math.Abs( i_vCollisionDir.X ) > global::System.Math.Abs( i_vCollisionDir.Y ) )
                {
                    vNewDir.X = global::System.Math.Sign( i_vCollisionDir.X ) * 1;
                    vNewDir.Y = SyrirenMath.GetRandom( -1, 1 );
                }
                else
                {
                    vNewDir.X = SyrirenMath.GetRandom( -1, 1 );
                    vNewDir.Y = global::System.Math.Sign( i_vCollisionDir.Y ) * 1;
                }
            }

            // unleash!
            m_vDirection = vNewDir;
        }
    }
}
