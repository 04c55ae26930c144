/*
 * Runs a flying boss that circles an ellipse, fires a laser when lined up with the paddle, turns
 * to stone when struck outside a laser attack, and on death flies to a fixed point and bursts into
 * a pool of eyeballs. Reset anchors the ellipse to the spawn position. It also spawns one reusable
 * laser projectile and forty inactive EyeBall objects that are kept for the death burst. Control
 * moves through m_fsm. StateFly hands off to StateLaser, or RemoveHearts switches it to
 * StateStone, and both of those return to StateFly. With HP at zero, StateFly steers to
 * EYEOFBEHOLDER_DEATH_POS, then StateBlowUp runs and ends in StateDead. m_bLasering and m_bStoned
 * are set on state entry and cleared on exit. They decide whether a hit petrifies the boss,
 * whether collisions are processed, and whether the boss can be run through.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics;
using Syriren.Engine.Audio;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren.Engine.System.Achievements;
using Syriren.Game.Actor.Projectiles;
using Syriren.Game.Actor.Enemy;

namespace Syriren.Game.Actor
{
    public class EyeOfBeholder : Boss
    {
        /// <summary>
        /// Template path handed to Projectile.Spawn; the laser is spawned once in Reset and reused
        /// on every shot.
        /// </summary>
        private const string EYEOFBEHOLDER_LASER_TEMPLATE = "2d\\Actor2d\\Projectiles\\Laser";
        /// <summary>
        /// Seconds between laser attempts, counted down in StateFly and reloaded each time a laser
        /// fires.
        /// </summary>
        private const float EYEOFBEHOLDER_LASER_DELAY = 3.0F;
        /// <summary>
        /// Added to the boss position to place the laser, 14 units along +Y from the boss.
        /// </summary>
        private static Vector3 EYEOFBEHOLDER_LASER_OFFSET = new Vector3( 0.0F, 14.0F, 0.0F);
        /// <summary>
        /// Tolerance handed to IsAlignedToPaddle before a laser may start.
        /// </summary>
        private const float EYEOFBEHOLDER_LAYER_OFFSET = 10.0F;
        /// <summary>
        /// Seconds the stone-idle animation must wait before the stone-end animation starts.
        /// </summary>
        private const float EYEOFBEHOLDER_STONE_CYCLE_DURATION = 3.0F;
        /// <summary>
        /// Top angular speed on the ellipse, in degrees per second; a full lap at this speed takes
        /// 4.5 s.
        /// </summary>
        private const float EYEOFBEHOLDER_FLY_SPEED = 80.0F;
        /// <summary>
        /// Angular acceleration in degrees per second squared; from rest the boss reaches 80 after
        /// about 1.33 s.
        /// </summary>
        private const float EYEOFBEHOLDER_FLY_ACCEL = 60.0F;
        /// <summary>
        /// Straight-line speed used while flying to the death position.
        /// </summary>
        private const float EYEOFBEHOLDER_FLY_TO_DEATH = 40.0F;
        /// <summary>
        /// Point the dying boss flies to before StateBlowUp starts.
        /// </summary>
        private static Vector2 EYEOFBEHOLDER_DEATH_POS = new Vector2( 140.0F, 130.0F );
        /// <summary>
        /// Size of the eyeball pool created in SpawnEyeballs and released in StateBlowUp.
        /// </summary>
        private const int EYEOFBEHOLDER_EYEBALLS_POOL = 40;
        private const string EYEOFBEHOLDER_EYEBALL_TEMPLATE = "2d\\Actor2d\\Enemy\\EyeBall";
        /// <summary>
        /// Frame ID of the death animation on which every pooled eyeball is triggered.
        /// </summary>
        private const int EYEOFBEHOLDER_BLOWUP_FRAME = 22;

        /// <summary>
        /// Maps int keys to colors and is handed to ApplyFlash on every StateBlowUp update.
        /// </summary>
        private static Dictionary<int, Color> EYEOFBEHOLDER_FLASH =
            new Dictionary<int, Color>()
        {
            { 16, Color.White },
            { 17, Color.Black },
            { 19, Color.White },
            { 21, Color.Black },
            { 23, Color.White },
        };

        /// <summary>
        /// Stone-idle countdown, set in StateStone. Tick also reads it to decide whether to drain
        /// m_fLaserDelay.
        /// </summary>
        private float m_fLocalTimer;
        private float m_fLaserDelay;
        private float m_fCurrentDegree;
        private bool m_bStoned = false;
        private bool m_bLasering = false;
        /// <summary>
        /// Current angular speed in degrees per second; reset to 0 each time StateFly is entered,
        /// so the boss speeds up again after every laser or stone phase.
        /// </summary>
        private float m_fCurrentSpeed;
        /// <summary>
        /// Center of the flight ellipse, fixed in Reset.
        /// </summary>
        private Vector2 m_vCenterPos = Vector2.Zero;
        private Projectile m_projectile;
        /// <summary>
        /// Full width and height of the ellipse, so the semi-axes are 90 and 30.
        /// </summary>
        private static Vector2 EYEOFBEHOLDER_ZONE = new Vector2( 180.0F, 60.0F );
        private EyeBall[] m_eyeballs = new EyeBall[EYEOFBEHOLDER_EYEBALLS_POOL];
        protected override bool DirectlyGoToDeathState { get { return false; } }
        /// <summary>
        /// Returns false only while stoned and not ImmuneToCannonball.
        /// </summary>
        public override bool CanRunThrough { get { return !m_bStoned || ImmuneToCannonball; } }

        /// <summary>
        /// Creates the object when starting the scene
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Spawn the object in a scene.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_bLasering = false;
            m_bStoned = false;
            // Each spawn begins in the flying state with both attack flags cleared.
            m_fsm.SetState( new FSM.State( this.StateFly ) );

            m_vCenterPos = Position2D;
            // Example: spawning at (100, 50) gives a center of (100, 80), half the zone height
            // below the spawn point.
            m_vCenterPos.Y += EYEOFBEHOLDER_ZONE.Y * 0.5F;

            m_fCurrentDegree = 270.0F;
            // At 270 degrees, cos is 0 and sin is -1, so the position becomes (center.X, center.Y
            // - 30), which is the spawn point again. The boss starts its orbit from where it was
            // placed.
            Position2D = PositionFromEllipse( m_fCurrentDegree );

            m_fLaserDelay = EYEOFBEHOLDER_LASER_DELAY;
            
            // The laser is created once, aimed along (0, 1) and switched off right away;
            // StateLaser later resets and repositions it.
            m_projectile = Projectile.Spawn( EYEOFBEHOLDER_LASER_TEMPLATE, Position + EYEOFBEHOLDER_LASER_OFFSET, new Vector2( 0.0F, 1.0F ), false );
            m_projectile.Active = false;

            // Must run after Position is final, because each eyeball is spawned at the boss
            // position.
            SpawnEyeballs();
        }
        //------------------------------------------------------------------------
        private void SpawnEyeballs()
        {
            for ( int i = 0; i < EYEOFBEHOLDER_EYEBALLS_POOL; ++i )
            {
                m_eyeballs[i] = (EyeBall)GameObjectSpawner.Spawn( EYEOFBEHOLDER_EYEBALL_TEMPLATE, Position );
                // Eyeballs stay inactive until StateBlowUp triggers them.
                m_eyeballs[i].Active = false;
            }
        }
        //------------------------------------------------------------------------
        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            // While the game has started and m_fLocalTimer is above zero, the laser delay also
            // drains here. This is in addition to the drain in StateFly.
            if ( GameInfo.Singleton.GameStarted && m_fLocalTimer > 0.0F )
            {
                m_fLaserDelay -= (float)( i_gameTime.ElapsedGameTime.TotalSeconds );
            }

            if ( HP > 0 )
            {
                // While alive, physics velocity is cleared every tick, because StateFly moves the
                // boss by setting Position2D directly. At HP zero, velocity is no longer cleared
                // here.
                BodyComponent.LinearVelocity = Vector2.Zero;
            }
        }

        public override void Render()
        {
            base.Render();
        }

        /// <summary>
        /// Returns center + (90 cos a, 30 sin a). Example: 0 degrees gives (center.X + 90,
        /// center.Y), and 90 degrees gives (center.X, center.Y + 30).
        /// </summary>
        private Vector2 PositionFromEllipse( float degrees )
        {
            float degToRad = (float)( Math.PI ) / 180;
            float posX = m_vCenterPos.X + ( EYEOFBEHOLDER_ZONE.X / 2.0F ) * (float)( Math.Cos( degToRad * ( degrees ) ) );
            float posY = m_vCenterPos.Y + ( EYEOFBEHOLDER_ZONE.Y / 2.0F ) * (float)( Math.Sin( degToRad * ( degrees ) ) );

            return new Vector2( posX, posY );
        }

        public override void PostCollision(Fixture i_fixture, FarseerPhysics.Dynamics.Contacts.Contact i_contact)
        {
            // While stoned, collisions skip the base handling entirely.
            if (m_bStoned == false)
                base.PostCollision(i_fixture, i_contact);
        }

        public override bool RemoveHearts(int i_iHearts)
        {
            // A true result from the base call is passed straight back.
            if ( base.RemoveHearts( i_iHearts ) )
            {
                return true;
            }

            if (!m_bLasering )
            {
                // Otherwise the boss turns to stone. This is skipped while a laser attack is
                // running, so the laser always finishes.
                m_fsm.ChangeState(new FSM.State(StateStone));
            }

            return false;
        }

        //------------------------------------------------------------------------
        public void StateFly( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)eEnemySprite.EYE_FLY;
                    // Speed restarts from 0 on every entry.
                    m_fCurrentSpeed = 0.0F;
                    if ( HP <= 0 )
                    {
                        // With HP at zero, entering the state aims the boss at the death point at
                        // a constant 40 units per second.
                        Vector2 vVelocity = EYEOFBEHOLDER_DEATH_POS - Position2D;
                        vVelocity.Normalize();
                        SetMoveSpeed( vVelocity * EYEOFBEHOLDER_FLY_TO_DEATH );
                    }
                    break;
                // do the job
                case FSM.StateStep.Update:
                    if ( HP <= 0 )
                    {
                        // Once the death point is reached or passed, the blow-up starts. Until
                        // then the heading is recomputed every frame so the boss stays on target.
                        if ( PassedTarget( EYEOFBEHOLDER_DEATH_POS ) )
                        {
                            m_fsm.ChangeState( new FSM.State( StateBlowUp ) );
                        }
                        else
                        {
                            Vector2 vVelocity = EYEOFBEHOLDER_DEATH_POS - Position2D;
                            vVelocity.Normalize();
                            SetMoveSpeed( vVelocity * EYEOFBEHOLDER_FLY_TO_DEATH );
                        }
                    }
                    else
                    {
                        if ( m_fCurrentSpeed < EYEOFBEHOLDER_FLY_SPEED )
                        {
                            // Example: at 60 degrees per second squared and a 1/60 s frame, speed
                            // rises by 1.0 per frame. It is then capped at 80.
                            m_fCurrentSpeed += (float)( i_gameTime.ElapsedGameTime.TotalSeconds ) * EYEOFBEHOLDER_FLY_ACCEL;
                            if ( m_fCurrentSpeed > EYEOFBEHOLDER_FLY_SPEED )
                            {
                                m_fCurrentSpeed = EYEOFBEHOLDER_FLY_SPEED;
                            }
                        }

                        m_fCurrentDegree += (float)( i_gameTime.ElapsedGameTime.TotalSeconds * m_fCurrentSpeed );
                        if ( m_fCurrentDegree > 360.0F )
                        {
                            // Wraps the angle so it stays within 0 to 360. At most one lap is
                            // subtracted per frame.
                            m_fCurrentDegree -= 360.0F;
                        }

                        Position2D = PositionFromEllipse( m_fCurrentDegree );

                        if ( m_fLaserDelay <= 0.0F )
                        {
                            // A laser starts only once the delay has run out, the boss is lined up
                            // with the paddle within 10 units, and the previous laser projectile
                            // is dead. Until then the delay stays at or below 0 and the check
                            // repeats each frame.
                            if ( IsAlignedToPaddle( EYEOFBEHOLDER_LAYER_OFFSET ) && m_projectile.Dead )
                            {
                                m_fLaserDelay = EYEOFBEHOLDER_LASER_DELAY;
                                m_fsm.ChangeState( new FSM.State( this.StateLaser ) );
                            }
                        }
                        else
                        {
                            m_fLaserDelay -= (float)( i_gameTime.ElapsedGameTime.TotalSeconds );
                        }
                    }
                    break;
                // the state ended
                case FSM.StateStep.Exit:
                    // Clears any velocity set during the flight so the next state starts from
                    // rest.
                    m_body.LinearVelocity = Vector2.Zero;
                    break;
            }
        }

        //------------------------------------------------------------------------
        public void StateLaser( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)eEnemySprite.EYE_LASER_START;
                    Animator.CycleOnLastFrame = true; 
                    // Marks the attack as running, so RemoveHearts will not switch to StateStone
                    // until the attack ends.
                    m_bLasering = true;

                    AudioManager.Singleton.PlaySound( (int)SoundIDs.EyeOfBeholderLaserStart );
                    break;
                // do the job
                case FSM.StateStep.Update:
                    if ( Animator.Finished )
                    {
                        // When the wind-up animation finishes, the beam animation starts and the
                        // shared projectile is reset and placed at the offset. When the beam
                        // animation finishes, the boss returns to flight.
                        if ( Animator.CurrentAnimation == (int)eEnemySprite.EYE_LASER_START )
                        {
                            Animator.CurrentAnimation = (int)eEnemySprite.EYE_LASER;
                            Animator.CycleOnLastFrame = true;

                            // spawn the laser
                            m_projectile.Reset();
                            m_projectile.Position = Position + EYEOFBEHOLDER_LASER_OFFSET;

                            AudioManager.Singleton.PlaySound( (int)SoundIDs.EyeOfBeholderLaser );
                        }
                        else
                        {
                            m_fsm.ChangeState( new FSM.State( this.StateFly ) );
                        }
                    }
                    break;
                // the state ended
                case FSM.StateStep.Exit:
                    // Cleared on every exit so petrification becomes possible again.
                    m_bLasering = false;
                    break;
            }
        }

        //------------------------------------------------------------------------
        public void StateStone( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    // While the boss is stoned, PostCollision ignores contacts and CanRunThrough
                    // returns false unless the boss is ImmuneToCannonball.
                    m_bStoned = true;
                    Animator.CurrentAnimation = (int)eEnemySprite.EYE_STONE_START;
                    Animator.CycleOnLastFrame = true;

                    AudioManager.Singleton.PlaySound( (int)SoundIDs.EyeOfBeholderStone );
                    break;
                // do the job
                case FSM.StateStep.Update:
                    if ( m_fLocalTimer > 0.0F )
                    {
                        // The countdown runs on every update but only matters once the idle
                        // animation has been loaded with 3 seconds.
                        m_fLocalTimer -= (float)( i_gameTime.ElapsedGameTime.TotalSeconds );
                    }
                    if ( Animator.Finished )
                    {
                        // Sequence: the start animation finishes and the idle animation loads the
                        // 3-second timer. When idle finishes and the timer is spent, the end
                        // animation plays. When the end animation finishes, the boss returns to
                        // flight.
                        if ( Animator.CurrentAnimation == (int)eEnemySprite.EYE_STONE_START )
                        {
                            Animator.CurrentAnimation = (int)eEnemySprite.EYE_STONE_IDLE;
                            Animator.CycleOnLastFrame = true;
                            m_fLocalTimer = EYEOFBEHOLDER_STONE_CYCLE_DURATION;
                        }
                        else if ( Animator.CurrentAnimation == (int)eEnemySprite.EYE_STONE_IDLE )
                        {
                            if ( m_fLocalTimer <= 0.0F )
                            {
                                Animator.CurrentAnimation = (int)eEnemySprite.EYE_STONE_END;
                                Animator.CycleOnLastFrame = true;
                            }
                        }
                        else
                        {
                            m_fsm.ChangeState( new FSM.State( this.StateFly ) );
                        }
                    }
                    break;
                // the state ended
                case FSM.StateStep.Exit:
                    // Cleared on exit so collisions and run-through checks return to normal.
                    m_bStoned = false;
                    break;
            }
        }

        //------------------------------------------------------------------------
        public override void StateBlowUp( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // The base blow-up logic runs first on every step, then the boss-specific animation
            // and effects.
            base.StateBlowUp( i_stateStep, i_gameTime );

            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)eEnemySprite.EYE_DIED;
                    Animator.CycleOnLastFrame = true;
                    // Disables the physics body, so the boss takes no more physics contacts during
                    // the death animation.
                    BodyComponent.Enabled = false;

                    AudioManager.Singleton.PlaySound( (int)SoundIDs.EyeOfBeholderDead );
                    break;
                // do the job
                case FSM.StateStep.Update:
                    ApplyFlash(EYEOFBEHOLDER_FLASH);
                    // JustChangedFrames limits this to the single frame on which frame 22 appears,
                    // so each eyeball is triggered once. Each eyeball is moved to the boss
                    // position after DoBossExplode is called on it.
                    if ( Animator.JustChangedFrames && Animator.CurrentFrameID == EYEOFBEHOLDER_BLOWUP_FRAME )
                    {
                        for ( int i = 0; i < EYEOFBEHOLDER_EYEBALLS_POOL; ++i )
                        {
                            m_eyeballs[i].DoBossExplode();
                            m_eyeballs[i].Position = Position;
                        }
                    }
                    else if ( Animator.Finished )
                    {
                        // The achievement unlocks when the death animation completes, just before
                        // the final dead state.
                        AchievementManager.Singleton.UnlockAchievement( (int)Syriren.Game.Data.AchievementsData.AchievementID.Perseus );
                        m_fsm.ChangeState( new FSM.State( StateDead ) );
                    }
                    break;
            }
        }
    }
}
