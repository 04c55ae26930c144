/*
 * A boss actor run by a state machine with wander, spit, hop, crush, spawn and blow-up states.
 * Reset builds reusable helpers (one spit projectile, four inactive slimes and a crush shadow
 * effect), measures the room's horizontal limits with raycasts, and enters wander. Wander is the
 * hub: a hit forces a crush or hop, HP at zero forces a hop to a fixed point followed by blow-up,
 * and otherwise a weighted roll picks the next action once the decision timer runs out. Spit,
 * spawn and ordinary hops return to wander, while crush continues into a hop. FoundHopSpot, its
 * raycast callback and StateHop share m_possiblePos, m_bHopSpotGood and m_vHopTo, and RemoveHearts
 * feeds the hit counter that unlocks spawning.
 */
using System;
using System.Collections.Generic;
using Syriren.Engine;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren.Engine.Graphics;
using Syriren.Engine.Audio;
using Syriren.Game.Actor.Pickups;
using Syriren.Engine.Effects;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Achievements;
using Syriren.Game.Actor.Projectiles;
using Syriren.Game.Actor.Enemy;
using FarseerPhysics.Dynamics;

using Microsoft.Xna.Framework;

namespace Syriren.Game.Actor
{
    /// <summary>
    /// Class for the daddy slime boss
    /// </summary>
    public class DaddySlime : Boss
    {
        #region members

        // Class' constants
        private const string DADDYSLIME_SLIME_TEMPLATE = "2d\\Actor2d\\Enemy\\Slime";
        /// <summary>
        /// Template for the single spit projectile that Reset creates and deactivates, and that
        /// StateSpit relaunches instead of spawning a new one each time.
        /// </summary>
        private const string DADDYSLIME_SPIT_TEMPLATE = "2d\\Actor2d\\Projectiles\\Spit";
        /// <summary>
        /// Added to the boss position both when the projectile is created and each time it is
        /// relaunched, so spit always starts at the same point relative to the body.
        /// </summary>
        private static Vector3 DADDYSLIME_SPIT_OFFSET = new Vector3(0, 14, 0);
        /// <summary>
        /// Fixed target for the final hop once HP reaches zero; because m_bHopToDeath is set,
        /// StateHop then goes to StateBlowUp instead of back to wander.
        /// </summary>
        private static Vector2 DADDYSLIME_DEATH_POS = new Vector2(136, 112);

        /// <summary>
        /// Tolerance passed to IsAlignedToPaddle; the spit weight joins the wander roll only when
        /// this check passes and the previous spit is dead.
        /// </summary>
        private const float DADDYSLIME_DIFF_TO_SPIT = 48;

        /// <summary>
        /// Passed to ApplyFlash on every update of the blow-up state.
        /// </summary>
        private static Dictionary<int, Color> DADDYSLIME_FLASH = new Dictionary<int, Color>()
        {
            { 18, Color.White },
            { 20, Color.White },
            { 22, Color.Black },
            { 23, Color.White },
            { 24, Color.Black }
        };

        // Wander state
        private const float DADDYSLIME_DECISION_TIME = 1.0f;

        // Spawning
        private const int DADDYSLIME_NB_HITS_BEFORE_SPAWN = 3;
        /// <summary>
        /// Frame IDs of the Spawn animation at which one slime is released, so a single pass of the
        /// animation can release up to four slimes, matching the size of the slime pool.
        /// </summary>
        private static readonly int[] DADDYSLIME_SPAWN_ANIM_FRAME = { 0, 3, 6, 9 };
        /// <summary>
        /// Frame of the spitting animation at which the projectile is reset and placed at the mouth
        /// offset.
        /// </summary>
        private const int DADDYSLIME_SPIT_FRAME = 6;
        /// <summary>
        /// Decremented in RemoveHearts with no lower bound, so extra hits can push it below zero.
        /// Wander only checks that it is at most zero, and leaving StateSpawn restores it.
        /// </summary>
        private int m_iNbHitsLeftToSpawn;

        // Spitting
        private const int DADDYSLIME_CHANCE_TO_HOP = 4;
        /// <summary>
        /// These three values are weights for the timed wander roll. Rolls 0 to 4 hop, a roll of 5
        /// crushes, and anything higher spits.
        /// </summary>
        private const int DADDYSLIME_CHANCE_TO_CRUSH = 1;
        private const int DADDYSLIME_CHANCE_TO_SPIT = 8;
        
        // Hopping
        private const float DADDYSLIME_WANDER_SPEED = 20.0f;
        /// <summary>
        /// With 8 directions the candidate spots are 45 degrees apart on a circle of this radius
        /// around the body.
        /// </summary>
        private const float DADDYSLIME_HOP_DISTANCE = 65;
        private const int DADDYSLIME_HOP_NB_DIRECTIONS = 8;
        /// <summary>
        /// A hop is split into this many jumps; StateHop divides the total distance by it when
        /// computing the jump speed.
        /// </summary>
        private const int DADDYSLIME_NB_HOPS = 3;
        private int m_iHopsLeft;
        /// <summary>
        /// Candidate landing points from the most recent FoundHopSpot call, rebuilt on every call,
        /// including the calls made from RenderDebug.
        /// </summary>
        private List<Vector2> m_possiblePos = new List<Vector2>();
        /// <summary>
        /// Current hop target. A zero vector means no target for RenderDebug, and StateHop's exit
        /// resets it to zero.
        /// </summary>
        private Vector2 m_vHopTo = Vector2.Zero;
        /// <summary>
        /// Scratch flag shared with SlimeRayCastCallback: it is set before a candidate's raycast,
        /// cleared by any blocking hit, and read right after.
        /// </summary>
        private bool m_bHopSpotGood;

        // Spawning slime
        private const int DADDYSLIME_SPAWN_ANGLE_MIN = -135;
        /// <summary>
        /// Spawn launch angles are drawn in degrees from this range, then converted to a direction.
        /// </summary>
        private const int DADDYSLIME_SPAWN_ANGLE_MAX = 135;
        private const int DADDYSLIME_SPAWN_MIN_POWER = 30;
        private const int DADDYSLIME_SPAWN_MAX_POWER = 90;

        private const int DADDYSLIME_MIN_SLIMES_TO_SPAWN = 4;
        /// <summary>
        /// Because the minimum and maximum are equal, every spawn pass aims to release exactly four
        /// slimes.
        /// </summary>
        private const int DADDYSLIME_MAX_SLIMES_TO_SPAWN = 4;

        // Crushing
        private const string DADDYSLIME_CRUSH_SHADOW_FX = "2d\\Animations\\FX\\DaddySlimeShadow\\Daddyslimeshadow";
        /// <summary>
        /// Frame of the landing animation at which the camera shakes and the paddle can be killed.
        /// </summary>
        private const int DADDYSLIME_CRUSH_FRAME = 8;
        /// <summary>
        /// Distance from the boss position within which the paddle dies at the crush frame.
        /// </summary>
        private const float DADDYSLIME_CRUSH_DISTANCE = 20;

        // Local attributes
        float m_fLocalTimer;

        /// <summary>
        /// Slimes still to release in the current spawn pass; it is decremented at each release
        /// frame even when no inactive slime is available.
        /// </summary>
        int m_iSlimesToSpawn;

        /// <summary>
        /// Chooses where StateHop goes after the last jump: blow-up when true, wander when false.
        /// </summary>
        bool m_bHopToDeath;

        /// <summary>
        /// Speed for each jump, computed once on entering StateHop so that three jumps together
        /// cover the distance to the target.
        /// </summary>
        float m_vHopSpeed;

        /// <summary>
        /// Horizontal clamp limits for the crush landing. FindLimits sets both; if a ray hits no
        /// level fixture, the starting values 300 and 0 remain.
        /// </summary>
        private int m_iLeftSide = 300;
        private int m_iRightSide;

        /// <summary>
        /// Fixed pool of four slimes, filled once in Reset. Active marks the slimes that are out,
        /// which AllSlimesDead and StateSpawn rely on.
        /// </summary>
        Slime[] m_slimes = new Slime[4];

        /// <summary>
        /// Its Dead flag must be true before spitting can be rolled, so only one spit is out at a
        /// time.
        /// </summary>
        Projectile m_projectile;

        /// <summary>
        /// Set by RemoveHearts and cleared on entering wander, so each hit triggers a single
        /// immediate crush-or-hop reaction.
        /// </summary>
        bool m_bJustHit;

        // Crush shadow for crush attack
        FX m_crushShadow;
        #endregion

        #region properties
        /// <summary>
        /// Whether or not we go directly to the death state.
        /// Used for DaddySlime who has death in wander
        /// </summary>
        protected override bool DirectlyGoToDeathState
        {
            // Death is handled from wander instead: the HP check there starts the death hop, which
            // ends in StateBlowUp.
            get { return false; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Called for initialization once
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Called at reset
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            
            m_iNbHitsLeftToSpawn = DADDYSLIME_NB_HITS_BEFORE_SPAWN;
            
            // The projectile is created once here and switched off; StateSpit brings it back with
            // Reset instead of spawning a new one.
            m_projectile = Projectile.Spawn(DADDYSLIME_SPIT_TEMPLATE, Position + DADDYSLIME_SPIT_OFFSET, new Vector2(0.0f, 1), false);
            m_projectile.Active = false;

            m_bJustHit = false;

            // The helpers must exist before the state machine starts, because wander reads
            // m_projectile.Dead and the slimes' Active flags.
            SpawnSlimes();
            SpawnCrushShadow();
            // Measures the room around the player's current position, so it depends on where the
            // player is at reset time.
            FindLimits();

            // Set the state machine
            m_fsm.SetState(StateWander);
        }

        /// <summary>
        /// Called at each tick
        /// </summary>
        /// <param name="gameTime">The elapsed time info</param>
        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        /// <summary>
        /// Renders
        /// </summary>
        public override void Render()
        {
            base.Render();
        }

        /// <summary>
        /// Render the debug info
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();
            
            // Rebuilds m_possiblePos as a side effect, so the red lines show the candidates from
            // the body's current position.
            FoundHopSpot();
            Vector2 pos = BodyComponent.Position;
            for (int i = 0; i < m_possiblePos.Count; ++i)
            {
                Renderer.Singleton.DrawLine(pos, m_possiblePos[i], Color.Red);
            }

            if (m_vHopTo.Length() > 0.0f)
            {
                Renderer.Singleton.DrawLine(pos, m_vHopTo, Color.Blue);
            }
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Spawns the different slimes
        /// </summary>
        private void SpawnSlimes()
        {
            // Every slime starts inactive and flagged as spawned; StateSpawn later reactivates
            // them through Reset and Launch.
            for (int i = 0; i < m_slimes.Length; ++i)
            {
                m_slimes[i] = (Slime)(GameObjectSpawner.Spawn(DADDYSLIME_SLIME_TEMPLATE, Position));
                m_slimes[i].Active = false;
                m_slimes[i].SpawnedSlime = true;
            }
        }

        /// <summary>
        /// Spawns the FX for the crush
        /// </summary>
        private void SpawnCrushShadow()
        {
            // The shadow stays hidden until the crush state drives its animation, and the crush
            // state's exit hides it again.
            m_crushShadow = new FX(this, DADDYSLIME_CRUSH_SHADOW_FX, Vector3.Zero, true, false, false);
            m_crushShadow.InstancePriority = (int)PrioritySettings.Priority.Bottom;
            m_crushShadow.Visible = false;
        }

        /// <summary>
        /// Checks if all slimes are dead
        /// </summary>
        /// <returns>True, if all slimes are dead</returns>
        private bool AllSlimesDead()
        {
            // Returns false on the first active slime. A slime counts as dead once it is inactive
            // again, which is also how StateSpawn finds a free slot.
            for (int i = 0; i < m_slimes.Length; ++i)
            {
                if (m_slimes[i].Active)
                {
                    return false;
                }
            }
            return true; 
        }

        /// <summary>
        /// Every hit counts toward the next spawn and flags a reaction for wander, before the base
        /// class removes the hearts.
        /// </summary>
        public override bool RemoveHearts(int i_iHearts)
        {
            m_bJustHit = true;
            --m_iNbHitsLeftToSpawn;
            return base.RemoveHearts(i_iHearts);
        }

        /// <summary>
        /// Find the limits of the boss room
        /// </summary>
        private void FindLimits()
        {
            // Starting from inverted values means a missing wall leaves left at 300 and right at 0
            // instead of the previous room's limits.
            m_iRightSide = 0;
            m_iLeftSide = 300;
            
            Vector2 pos = Position2D;

            // Rays start from the player when one exists, otherwise from the boss itself.
            Paddle player = (Paddle)GameInfo.Singleton.Player;
            if (player != null)
            {
                pos = player.Position2D;
            }

            Vector2 end = pos;
            end.X = 0;

            // In Farseer, returning -1 ignores a fixture and returning the fraction clips the ray,
            // so the nearest level fixture ends up setting the limit.
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(
                (fixture, point, normal, fraction) =>
                {
                    if ((fixture.CollisionCategories & CollisionCategory.Level) != 0)
                    {
                        // The limit is inset by half the boss width plus 4 so the body stays clear
                        // of the wall. For example, a wall hit at x=20 with a width of 32 gives a
                        // left limit of 20+16+4=40.
                        m_iLeftSide = (int)(point.X + (CollisionBox.Width / 2) + 4);
                        return fraction;
                    }
                    return -1.0f;
                }, pos, end);

            // The second ray runs from the same start point to the right edge of the screen.
            end.X = Constants.GAME_SCREENSIZE.X;
            Scene2d.Active.CollisionManager.CollisionWorld.RayCast(
                (fixture, point, normal, fraction) =>
                {
                    if ((fixture.CollisionCategories & CollisionCategory.Level) != 0)
                    {
                        m_iRightSide = (int)(point.X - ((CollisionBox.Width / 2) + 4));
                        return fraction;
                    }
                    return -1.0f;
                }, pos, end);
        }

        /// <summary>
        /// Tests eight spots at 0, 45, ..., 315 degrees, each 65 units from the body. It returns
        /// true when at least one is reachable and leaves the reachable spots in m_possiblePos.
        /// </summary>
        private bool FoundHopSpot()
        {
            // 360 / 8 = 45 degrees between candidates.
            int angleDoseToClear = 360 / DADDYSLIME_HOP_NB_DIRECTIONS;
            int currAngle = 0;

            Vector2 from = BodyComponent.Position;

            m_possiblePos.Clear();

            for (int i = 0; i < DADDYSLIME_HOP_NB_DIRECTIONS; ++i)
            {
                // For example, at 90 degrees from (100, 80) the candidate is about (100, 145); at
                // 0 degrees it is (165, 80).
                Vector2 to = new Vector2(DADDYSLIME_HOP_DISTANCE * (float)Math.Cos(MathHelper.ToRadians(currAngle)), DADDYSLIME_HOP_DISTANCE * (float)Math.Sin(MathHelper.ToRadians(currAngle))) + from;
                Vector2 d = to - from;
                d.Normalize();

                // The ray is extended past the spot by the body width along the hop direction, so
                // a wall just beyond the landing point also blocks it.
                d *= CollisionBox.Width;

                // Spots with Y of 160 or more are never raycast and never marked good, so they are
                // always rejected. For example, a 90-degree hop from Y=100 would land at 165 and
                // is dropped.
                if (to.Y < 160)
                {
                     m_bHopSpotGood = true;
                     // The flag is set to true just before the cast, so it stays true only if the
                     // callback reports no blocking fixture.
                     Scene2d.Active.CollisionManager.CollisionWorld.RayCast(SlimeRayCastCallback, from, to + d);
                }

                currAngle += angleDoseToClear;

                // The flag is cleared after use so the next candidate starts out not good.
                if (m_bHopSpotGood)
                {
                    m_possiblePos.Add(to);
                    m_bHopSpotGood = false;
                }
            }

            if (m_possiblePos.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Raycast callback method from Farseer
        /// </summary>
        public float SlimeRayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            // Any fixture that is not a pit blocks the hop, and returning 0 ends the cast. Pit
            // fixtures are skipped with -1, so the boss can hop over pits.
            if ((fixture.CollisionCategories & CollisionCategory.Pit) == 0)
            {
                m_bHopSpotGood = false;
                return 0.0f;
            }
            return -1;
        }
        #endregion

        #region FSM Methods

        #region Wander
        /// <summary>
        /// Checks run in priority order each update: death first, then the reaction to a hit, then
        /// the timed decision.
        /// </summary>
        public void StateWander(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)DaddySlimeAnimations.Wander;
                        m_fLocalTimer = DADDYSLIME_DECISION_TIME;
                        SetMoveSpeed(Vector2.Zero);
                        m_bJustHit = false;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        SetMoveSpeed(Vector2.Zero);

                        // The timer is set only on entering this state. Once it expires, a
                        // decision is attempted on every update until a state change happens.
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                        // HP at zero always wins over a pending hit reaction, so the boss heads
                        // for the death point.
                        if (HP <= 0)
                        {
                            m_bHopToDeath = true;
                            // Hops to the middle of the room
                            m_vHopTo = DADDYSLIME_DEATH_POS;
                            m_fsm.ChangeState(StateHop);
                        }
                        else if(m_bJustHit)
                        {
                            // A roll of 0 or 1 crushes; any higher roll tries a hop. If no hop
                            // spot is found, m_bJustHit stays set and the roll repeats on the next
                            // update.
                            int iAction = SyrirenMath.GetRandom(0, 2);
                            if (iAction <= DADDYSLIME_CHANCE_TO_CRUSH)
                            {
                                m_fsm.ChangeState(StateCrush);
                            }
                            else
                            {
                                if (FoundHopSpot())
                                {
                                    // Picks a random reachable spot; the index range 0 to Count-1
                                    // stays within the list.
                                    m_vHopTo = m_possiblePos[SyrirenMath.GetRandom(0, m_possiblePos.Count - 1)];
                                    m_bHopToDeath = false;
                                    m_fsm.ChangeState(StateHop);
                                }
                            }
                        }
                        else if (m_fLocalTimer <= 0 && GameInfo.Singleton.GameStarted)
                        {
                            // Does something
                            if (m_iNbHitsLeftToSpawn <= 0 && AllSlimesDead())
                            {
                                // Spawning needs both enough hits and an empty pool, so a new wave
                                // never starts while earlier slimes are still active.
                                m_fsm.ChangeState(StateSpawn);
                            }
                            else
                            {
                                // if we are aligned with the paddle, there is a chance we spit. Otherwise it is the same as hopping in the wander state.

                                int chanceToHop = DADDYSLIME_CHANCE_TO_HOP + DADDYSLIME_CHANCE_TO_CRUSH;
                                // Alignment alone is not enough: the previous spit must also be
                                // dead, so only one projectile is ever out.
                                if (IsAlignedToPaddle(DADDYSLIME_DIFF_TO_SPIT) && m_projectile.Dead)
                                {
                                    chanceToHop += DADDYSLIME_CHANCE_TO_SPIT;
                                }

                                // The roll runs from 0 to 5, or from 0 to 13 when spitting is
                                // allowed. Rolls 0 to 4 hop, 5 crushes, and 6 to 13 spit, so
                                // spitting needs the raised upper bound.
                                int iAction = SyrirenMath.GetRandom(0, chanceToHop);

                                if (iAction <= DADDYSLIME_CHANCE_TO_HOP)
                                {
                                    // When no spot is reachable the boss stays in wander, and
                                    // because the timer has not been refreshed it rolls again on
                                    // the next update.
                                    if (FoundHopSpot())
                                    {
                                        m_vHopTo = m_possiblePos[SyrirenMath.GetRandom(0, m_possiblePos.Count - 1)];
                                        m_bHopToDeath = false;
                                        m_fsm.ChangeState(StateHop);
                                    }
                                }
                                else if (iAction <= DADDYSLIME_CHANCE_TO_CRUSH + DADDYSLIME_CHANCE_TO_HOP)
                                {
                                    m_fsm.ChangeState(StateCrush);
                                }
                                else
                                {
                                    m_fsm.ChangeState(StateSpit);
                                }
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Spit

        /// <summary>
        /// Stands still while the spitting animation plays, fires once at the spit frame, and
        /// returns to wander when the animation finishes.
        /// </summary>
        public void StateSpit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)DaddySlimeAnimations.Spitting;
                        Animator.CycleOnLastFrame = true;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        SetMoveSpeed(Vector2.Zero);
                        
                        if (Animator.Finished)
                        {
                            m_fsm.ChangeState(StateWander);
                        }
                        else if (Animator.JustChangedFrames && Animator.CurrentFrameID == DADDYSLIME_SPIT_FRAME)
                        {
                            // Checking JustChangedFrames limits this to one launch per visit to
                            // the spit frame, even though the frame lasts several updates.
                            m_projectile.Reset();
                            m_projectile.Position = Position + DADDYSLIME_SPIT_OFFSET;

                            AudioManager.Singleton.PlaySound((int)SoundIDs.Spit);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Hop
        public void StateHop(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                     {
                         Animator.CurrentAnimation = (int)DaddySlimeAnimations.HopPrepare;
                         Animator.CycleOnLastFrame = true;
                         m_iHopsLeft = DADDYSLIME_NB_HOPS;

                         // The distance is measured once here, from the body to the target chosen
                         // before entering.
                         float length = (BodyComponent.Position - m_vHopTo).Length();

                         float duration = Animator.GetAnimationDuration((int)DaddySlimeAnimations.JumpLocomotion);

                         // The total distance is split over three jumps, each lasting one
                         // JumpLocomotion play. For example, 65 units with a duration of 0.5 gives
                         // 65 / 0.5 / 3, about 43.3.
                         m_vHopSpeed = length / duration / 3;
                     }
                     break;

                case FSM.StateStep.Update:
                     {
                         // During a jump the sprite faces the direction of travel, using the
                         // physics velocity.
                         if (Animator.CurrentAnimation == (int)DaddySlimeAnimations.JumpLocomotion)
                         {
                             Vector2 vel = m_body.LinearVelocity;
                             HorizontalFlipped = (vel.X < 0);
                         }

                         if (Animator.Finished)
                         {
                             if (Animator.CurrentAnimation == (int)DaddySlimeAnimations.HopPrepare)
                             {
                                 // play jump sound
                                 AudioManager.Singleton.PlaySound((int)SoundIDs.GenericSFX_GMedaddyslimehop);
                                 
                                 Animator.CurrentAnimation = (int)DaddySlimeAnimations.JumpLocomotion;
                                 Animator.CycleOnLastFrame = true;
                                 
                                 
                                 // The direction is recomputed before each jump from the current
                                 // position, so drift between jumps is corrected while the speed
                                 // stays the one computed on entry.
                                 Vector2 dir = m_vHopTo - BodyComponent.Position;
                                 // The length check avoids normalizing a zero vector when the body
                                 // is already on the target.
                                 if (dir.Length() > 0)
                                 {
                                     dir.Normalize();
                                 }
                                 SetMoveSpeed(dir * m_vHopSpeed);
                             }
                             else
                             {
                                 SetMoveSpeed(Vector2.Zero);
                                 // Each finished jump stops the body, then either prepares the
                                 // next jump or leaves once all three are done.
                                 --m_iHopsLeft;

                                 if (m_iHopsLeft > 0)
                                 {
                                     Animator.CurrentAnimation = (int)DaddySlimeAnimations.HopPrepare;
                                     Animator.CycleOnLastFrame = true;
                                 }
                                 else
                                 {
                                     if (m_bHopToDeath)
                                     {
                                         m_fsm.ChangeState(StateBlowUp);
                                     }
                                     else
                                     {
                                         m_fsm.ChangeState(StateWander);
                                     }
                                 }

                             }
                        }
                    }
                    break;
                
                // Exit
                case FSM.StateStep.Exit:
                    {
                        // Clearing the target here is what makes a zero m_vHopTo mean that no hop
                        // is under way.
                        SetMoveSpeed(Vector2.Zero);

                        m_vHopTo = Vector2.Zero;
                    }
                    break;

            }
        }
        #endregion

        #region Crush
        /// <summary>
        /// The boss disappears from physics, reappears on the paddle's position clamped to the room
        /// limits, and lands at the crush frame. It then leaves through a hop once a spot is found.
        /// </summary>
        public void StateCrush(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        ShowShadow = false;

                        BodyComponent.LinearVelocity = Vector2.Zero;
                        // The body is disabled for the whole crush so the teleport and landing
                        // ignore collisions; the exit step turns it back on.
                        BodyComponent.Enabled = false;

                        Animator.CurrentAnimation = (int)DaddySlimeAnimations.CrushPrepare;
                        m_crushShadow.Animator.CurrentAnimation = 0;
                        m_crushShadow.Animator.CycleOnLastFrame = true;

                        AudioManager.Singleton.PlaySound((int)SoundIDs.GenericSFX_GMedaddyslimecrushprep);
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        BodyComponent.LinearVelocity = Vector2.Zero;

                        if (Animator.CurrentAnimation == (int)DaddySlimeAnimations.CrushPrepare)
                        {
                            if (Animator.Finished)
                            {
                                // X is clamped between m_iLeftSide and m_iRightSide so the landing
                                // stays inside the room, while Y follows the paddle directly.
                                Position = new Vector3(
                                    SyrirenMath.ClampValue(m_paddle.Position.X, m_iLeftSide, m_iRightSide),
                                    m_paddle.Position.Y,
                                    0);

                                Animator.CurrentAnimation = (int)DaddySlimeAnimations.CrushLand;
                                // Advancing the shadow animation by one switches the effect from
                                // its prepare animation to its landing animation, in step with the
                                // boss.
                                m_crushShadow.Animator.CurrentAnimation++;
                                m_crushShadow.Animator.CycleOnLastFrame = true;
                            }
                        }
                        else // crush land
                        {
                            // The shake, the sound and the kill check happen once, on entering the
                            // crush frame.
                            if (Animator.JustChangedFrames && Animator.CurrentFrameID == DADDYSLIME_CRUSH_FRAME)
                            {
                                Scene2d.Active.GameCamera.ApplyCameraShake(new Vector2(0.0f, 5.0f), 0.3f);
                                AudioManager.Singleton.PlaySound((int)SoundIDs.BoulderHit);

                                if (m_paddle != null)
                                {
                                    // The distance is taken between 3D positions, and the boss's Z
                                    // was set to 0 at the teleport.
                                    float dist = (m_paddle.Position - Position).Length();
                                    if (dist <= DADDYSLIME_CRUSH_DISTANCE)
                                    {
                                        m_paddle.DoPickup(PickupTypes.PickupType.Death);
                                    }
                                }
                            }
                            else if (Animator.Finished)
                            {
                                // We found a hopspot, go to the hop state
                                if (FoundHopSpot())
                                {
                                    // When no spot is reachable the state is kept, and
                                    // FoundHopSpot is tried again on later updates while Finished
                                    // remains true.
                                    m_vHopTo = m_possiblePos[SyrirenMath.GetRandom(0, m_possiblePos.Count - 1)];
                                    m_bHopToDeath = false;
                                    m_fsm.ChangeState(StateHop);
                                }
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    {
                        // Restores what the enter step turned off: the boss's own shadow and its
                        // physics body.
                        ShowShadow = true;
                        BodyComponent.Enabled = true;
                        
                        m_crushShadow.Visible = false;
                    }
                    break;
            }
        }
        #endregion

        #region Spawn
        /// <summary>
        /// Moves from SpawnPrepare to Spawn to SpawnLand. During Spawn, slimes are released at the
        /// listed frames, and the state returns to wander after the landing.
        /// </summary>
        public void StateSpawn(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = (int)DaddySlimeAnimations.SpawnPrepare;
                        Animator.CycleOnLastFrame = true;
                        // Because the minimum and maximum are both 4, the count is always 4.
                        m_iSlimesToSpawn = SyrirenMath.GetRandom(DADDYSLIME_MIN_SLIMES_TO_SPAWN, DADDYSLIME_MAX_SLIMES_TO_SPAWN);
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        SetMoveSpeed(Vector2.Zero);
                        // The checks are ordered so that a finished SpawnPrepare starts Spawn, a
                        // finished SpawnLand leaves, and a finished Spawn lands only once every
                        // slime has been released.
                        if (Animator.Finished)
                        {
                            if (Animator.CurrentAnimation == (int)DaddySlimeAnimations.SpawnPrepare)
                            {
                                Animator.CurrentAnimation = (int)DaddySlimeAnimations.Spawn;
                            }
                            else if (Animator.CurrentAnimation == (int)DaddySlimeAnimations.SpawnLand)
                            {
                                m_fsm.ChangeState(StateWander);
                            }
                            else if (m_iSlimesToSpawn == 0)
                            {
                                Animator.CurrentAnimation = (int)DaddySlimeAnimations.SpawnLand;
                                Animator.CycleOnLastFrame = true;
                            }
                        }
                        else if(Animator.CurrentAnimation == (int)DaddySlimeAnimations.Spawn && Animator.JustChangedFrames && m_iSlimesToSpawn > 0)
                        {
                            // while we are spawning, if the frame change, a slime is released
                            bool inSpawnAnim = false; 
                            // Stops at the first listed frame that matches the current frame.
                            for( int i = 0; i < DADDYSLIME_SPAWN_ANIM_FRAME.Length && !inSpawnAnim; ++i)
                            {
                                if(Animator.CurrentFrameID == DADDYSLIME_SPAWN_ANIM_FRAME[i])
                                {
                                    inSpawnAnim = true;
                                }
                            }
                            
                            if(inSpawnAnim)
                            {
                             --m_iSlimesToSpawn;
                             
                             // spawn a slime
                                 Vector2 dir = SyrirenMath.Vector2FromAngle(SyrirenMath.DegreeToRadian(SyrirenMath.GetRandom(DADDYSLIME_SPAWN_ANGLE_MIN, DADDYSLIME_SPAWN_ANGLE_MAX)));
                                dir.Y = -dir.Y; // We have to do this because spawning a slime uses direction and not angles.                                                                                
                                // The strength is a random value from 30 to 90 that scales the
                                // unit direction.
                                dir *= SyrirenMath.GetRandom(DADDYSLIME_SPAWN_MIN_POWER, DADDYSLIME_SPAWN_MAX_POWER);

                                // Launches only the first inactive slime. If all four are active,
                                // nothing is launched but the count has still gone down.
                                for (int i = 0; i < m_slimes.Length; ++i)
                                {
                                    if (!m_slimes[i].Active)
                                    {
                                        AudioManager.Singleton.PlaySound((int)SoundIDs.GenericSFX_GMedaddyslimeslimerelease);
                                        m_slimes[i].Reset();
                                        m_slimes[i].Launch(dir);
                                        m_slimes[i].Position = Position;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                
                case FSM.StateStep.Exit:
                    {
                        // Resetting the counter on exit means the boss needs three new hits before
                        // it can spawn again.
                        m_iNbHitsLeftToSpawn = DADDYSLIME_NB_HITS_BEFORE_SPAWN;
                    }
                    break;
            }
        }
        #endregion


        #region BlowUp
        /// <summary>
        /// The base boss logic runs first on every step, and then the daddy slime's own death
        /// animation, sound and flashes are added.
        /// </summary>
        public override void StateBlowUp(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            base.StateBlowUp(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                // Init
                case FSM.StateStep.Enter:
                    {
                        // The animation holds on its last frame, so Finished can end the state
                        // while the body stays disabled.
                        Animator.CurrentAnimation = (int)DaddySlimeAnimations.HurtedDeath;
                        Animator.CycleOnLastFrame = true;
                        BodyComponent.Enabled = false;

                        AudioManager.Singleton.PlaySound((int)SoundIDs.GenericSFX_GMedaddyslimeblowup); 
                    }
                    break;

                // We process part 2 of dying
                case FSM.StateStep.Update:
                    {
                        // Apply flashing lights
                        ApplyFlash(DADDYSLIME_FLASH);

                        if (Animator.Finished)
                        {
                            // The achievement is unlocked when the death animation finishes, just
                            // before the switch to the dead state.
                            AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.JellyBeans);
                            m_fsm.ChangeState(StateDead);
                        }
                    }
                    break;
            }
        }

        #endregion

        #endregion
    }
}
