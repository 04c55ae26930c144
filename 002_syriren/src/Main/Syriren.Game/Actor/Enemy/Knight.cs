/*
 * Drives a knight enemy through a state machine: it wanders along one axis at a time, raises a
 * guard when a ball heads toward it, can be summoned with a teleport-in, and on death spawns a
 * Life pickup. Every state method receives Enter, Update and Exit steps from m_fsm. Walk, deflect
 * and teleport-in pass control to one another through ChangeState, and push-back returns to walk
 * through m_donePushBackState. m_bDeflect is the shared guard flag: StateDeflect raises it on
 * Enter and clears it on Exit, Reset clears it, and DoHit and CanRunThrough both read it.
 * m_fLocalTimer serves as both the walk-direction countdown and the deflect countdown, so each of
 * those states sets it again when it starts using it.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics;
using Syriren.Engine.Audio;
using Syriren.System.FSM;
using Syriren.System.Helper;
using Syriren.Engine.System;
using Syriren.Game.Actor.Pickups;

namespace Syriren.Game.Actor.Enemy
{
    public class Knight : AI
    {
        /// <summary>
        /// Seconds a walk direction lasts before StateWalk calls SetDirection again.
        /// </summary>
        private const float KNIGHT_DIRECTION_DURATION = 4.0F;
        /// <summary>
        /// Multiplies the unit direction from SetDirection, so the knight moves at 15 units per
        /// second along one axis.
        /// </summary>
        private const float KNIGHT_WALK_SPEED = 15.0F;
        /// <summary>
        /// Seconds the deflect-fail animation plays before StateDeflect switches to the success
        /// animation.
        /// </summary>
        private const float KNIGHT_DEFLECT_CYCLE_DURATION = 0.25F;
        /// <summary>
        /// Distance handed to BallGoingTowards when deciding whether to enter StateDeflect.
        /// </summary>
        private const float KNIGHT_DEFLECT_DISTANCE = 40.0F;

        /// <summary>
        /// Reused by StateWalk (direction countdown) and StateDeflect (fail countdown); each state
        /// reloads it before counting down.
        /// </summary>
        private float m_fLocalTimer;
        private bool m_bDeflect = false;

        /// <summary>
        /// Returns false only while guarding and not ImmuneToCannonball; in every other case the
        /// knight can be run through.
        /// </summary>
        public override bool CanRunThrough { get { return !m_bDeflect || ImmuneToCannonball; } }

        /// <summary>
        /// Creates the object when starting the scene
        /// </summary>
        public override void Init()
        {
            base.Init();

            // when finished getting pushed backed
            m_donePushBackState = StateWalk;
        }

        /// <summary>
        /// Spawn the object in a scene.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Clears the guard so a respawned knight starts unguarded and takes hits normally.
            m_bDeflect = false;

            // A plain spawn begins walking; Summon replaces this state right afterward.
            m_fsm.SetState( new FSM.State( this.StateWalk ) );
        }

        public void Summon( Vector3 i_vPos )
        {
            // Reset runs first so that the walk state it selects is then replaced by the
            // teleport-in below.
            Reset();

            this.Position = i_vPos;

            m_fsm.SetState( StateTeleportIn );
        }
        //------------------------------------------------------------------------
        public override void DoHit( Ball i_ball, FarseerPhysics.Dynamics.Contacts.Contact i_contact, int i_damage ) 
        {
            // prevent pulling and hit
            Vector2 vUp = new Vector2( 0.0F, -1.0F );
            // Stays 0 when there is no contact. Otherwise it becomes the dot product of the
            // contact normal with (0,-1).
            float fCollisionDot = 0.0F;
            if ( i_contact != null)
            {
                // Example: a local normal of (0,-1) gives 1.0 and a normal of (0,1) gives -1.0.
                fCollisionDot = SyrirenMath.Dot( vUp, i_contact.Manifold.LocalNormal );
                // Reverses the sign when FixtureA carries Cat12 or Cat13, so the guard test below
                // reads the normal in the opposite direction for those contacts.
                if ( ( i_contact.FixtureA.CollisionCategories & ( FarseerPhysics.Dynamics.Category.Cat12 | FarseerPhysics.Dynamics.Category.Cat13 ) ) != 0 )
                {
                    fCollisionDot = -fCollisionDot;
                }
            }

            // deflect !
            if ( !m_bDeflect || fCollisionDot >= 0.3F || i_contact == null )
            {
                // The hit is applied when the knight is not guarding, when there is no contact, or
                // when the adjusted dot is at least 0.3. While guarding, a hit with a dot of -1.0
                // or 0.2 is dropped, and one with 1.0 lands.
                base.DoHit( i_ball, i_contact, i_damage );
            }
        }
        /// <summary>
        /// Chooses a new walk velocity and restarts the 4-second direction timer.
        /// </summary>
        private void SetDirection()
        {
            Vector2 vDir = Vector2.Zero;
            m_fLocalTimer = KNIGHT_DIRECTION_DURATION;

            // At Y 160 or more, the knight is always sent toward smaller Y, which keeps it above
            // that line.
            if ( Position.Y >= 160.0F )
            {
                vDir.Y = -1.0F;
            }
            else
            {
                // Two GetRandom(0, 1) draws: i picks the axis (0 for X, otherwise Y) and j picks
                // the sign (0 for negative, otherwise positive).
                int i = SyrirenMath.GetRandom( 0, 1 );
                int j = SyrirenMath.GetRandom( 0, 1 );
                if ( i == 0 )
                {
                    vDir.X = ( j == 0 ) ? -1.0F : 1.0F;
                }
                else
                {
                    vDir.Y = ( j == 0 ) ? -1.0F : 1.0F;
                }
            }

            // The velocity has exactly one nonzero component, so the speed is 15 along X or along
            // Y.
            SetMoveSpeed( vDir * KNIGHT_WALK_SPEED );
        }

        public void StateWalk( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    // Shows the front walk animation until the first Update picks the right one
                    // from the velocity.
                    Animator.CurrentAnimation = (int)eEnemySprite.KNI_WALK_FRONT;
                    SetDirection();
                    break;
                // do the job
                case FSM.StateStep.Update:
                    // restore velocity after hit
                    SetMoveSpeed( m_vCurrentVelocity );

                    // direction reset
                    m_fLocalTimer -= (float)( i_gameTime.ElapsedGameTime.TotalSeconds );
                    // A new direction is picked when 4 seconds have passed, or at once when the
                    // knight is past Y 160 and not moving toward smaller Y. That sends it back up
                    // even after a hit pushed it down.
                    if ( m_fLocalTimer <= 0.0F || ( BodyComponent.LinearVelocity.Y >= 0.0F && Position.Y > 160.0F ) )
                    {
                        SetDirection();
                    }

                    // animation
                    if ( BodyComponent.LinearVelocity.X != 0.0F )
                    {
                        if ( Animator.CurrentAnimation != (int)eEnemySprite.KNI_WALK_SIDE )
                        {
                            Animator.CurrentAnimation = (int)eEnemySprite.KNI_WALK_SIDE;
                        }

                        // A positive X velocity plays the side sprite unflipped, and a negative
                        // one mirrors it.
                        Animator.HorizontalFlipped = ( BodyComponent.LinearVelocity.X > 0.0F ) ? false : true;
                    }
                    else if ( BodyComponent.LinearVelocity.Y >= 0.0F )
                    {
                        // A zero or positive Y velocity, with no X movement, uses the front
                        // sprite.
                        if ( Animator.CurrentAnimation != (int)eEnemySprite.KNI_WALK_FRONT )
                        {
                            Animator.CurrentAnimation = (int)eEnemySprite.KNI_WALK_FRONT;
                        }
                    }
                    else
                    {
                        if ( Animator.CurrentAnimation != (int)eEnemySprite.KNI_WALK_BACK )
                        {
                            // A negative Y velocity, which moves toward smaller Y, uses the back
                            // sprite.
                            Animator.CurrentAnimation = (int)eEnemySprite.KNI_WALK_BACK;
                        }
                    }

                    // Checked last in each Update, after the velocity and animation are set, so
                    // the guard starts on the same frame the ball is detected.
                    if ( BallGoingTowards( KNIGHT_DEFLECT_DISTANCE, true ) )
                    {
                        m_fsm.ChangeState( new FSM.State( this.StateDeflect ) );
                    }
                    break;
            }
        }
        //------------------------------------------------------------------------
        public void StateDeflect( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    // CycleOnLastFrame is set here and is set again only for the success
                    // animation. The fail animation keeps this setting.
                    Animator.CurrentAnimation = (int)eEnemySprite.KNI_DEFLECT;
                    Animator.CycleOnLastFrame = true;
                    m_fLocalTimer = KNIGHT_DEFLECT_CYCLE_DURATION;
                    // Raising the flag makes DoHit filter hits by contact normal and makes
                    // CanRunThrough return false.
                    m_bDeflect = true;
                    break;
                // do the job
                case FSM.StateStep.Update:
                    // Holds the knight in place every frame while it guards.
                    SetMoveSpeed( Vector2.Zero );
                    if ( Animator.Finished )
                    {
                        if ( Animator.CurrentAnimation == (int)eEnemySprite.KNI_DEFLECT )
                        {
                            // Sequence: the guard-raise animation finishes, then the fail
                            // animation plays, then after 0.25 s the success animation plays, then
                            // the knight walks again.
                            Animator.CurrentAnimation = (int)eEnemySprite.KNI_DEFLECT_FAIL;
                        }
                        else if ( Animator.CurrentAnimation == (int)eEnemySprite.KNI_DEFLECT_SUCCESS )
                        {
                            // The success animation has finished, so the knight resumes walking;
                            // Enter picks a fresh direction.
                            m_fsm.ChangeState( new FSM.State( this.StateWalk ) );
                        }
                    }
                    else if ( Animator.CurrentAnimation == (int)eEnemySprite.KNI_DEFLECT_FAIL )
                    {
                        // The countdown advances only on frames where the fail animation is
                        // current and Animator.Finished is false.
                        m_fLocalTimer -= (float)( i_gameTime.ElapsedGameTime.TotalSeconds );
                        if (m_fLocalTimer <= 0.0F)
                        {
                            Animator.CurrentAnimation = (int)eEnemySprite.KNI_DEFLECT_SUCCESS;
                            Animator.CycleOnLastFrame = true;
                        }
                    }
                    break;
                // the state ended
                case FSM.StateStep.Exit:
                    // Lowering the guard on Exit covers every way out of this state, including a
                    // change made by another state such as push-back.
                    m_bDeflect = false;
                    break;
            }
        }
        //------------------------------------------------------------------------
        public override void StatePushBack( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            base.StatePushBack( i_stateStep, i_gameTime );

            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    // The base push-back logic runs first, then the hit sprite is applied on
                    // entry.
                    Animator.CurrentAnimation = (int)eEnemySprite.KNI_HIT;
                    break;
            }
        }
        //------------------------------------------------------------------------
        public void StateTeleportIn( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            // step into the state
            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = (int)eEnemySprite.KNI_TELEPORT;
                    // While teleporting in, the shadow is hidden and the physics body is disabled,
                    // so the knight is neither drawn with a shadow nor moved by the physics body.
                    ShowShadow = false;
                    BodyComponent.Enabled = false;
                    SetMoveSpeed( Vector2.Zero );
                    break;
                // do the job
                case FSM.StateStep.Update:
                    if ( Animator.Finished )
                    {
                        // The knight starts walking only after the teleport animation completes.
                        m_fsm.ChangeState( new FSM.State( this.StateWalk ) );
                    }
                    break;
                // the state ended
                case FSM.StateStep.Exit:
                    ShowShadow = true;
                    // Exit turns the shadow and the body back on, whichever state follows.
                    BodyComponent.Enabled = true;
                    break;
            }
        }
        //------------------------------------------------------------------------
        public override void StateDead( FSM.StateStep i_stateStep, GameTime i_gameTime )
        {
            base.StateDead( i_stateStep, i_gameTime );

            switch ( i_stateStep )
            {
                case FSM.StateStep.Enter:
                    // Plays the death animation once, held by CycleOnLastFrame, and stops
                    // movement.
                    Animator.CurrentAnimation = (int)eEnemySprite.KNI_DIED;
                    Animator.CycleOnLastFrame = true;
                    SetMoveSpeed( Vector2.Zero );

                    // create the explosion and spawn it
                    GameObjectSpawner.Spawn( PickupTypes.m_pickupTemplates[(int)PickupTypes.PickupType.Life], Position );

                    // The death sound plays once, on entering the state, after the Life pickup is
                    // spawned at the knight's position.
                    AudioManager.Singleton.PlaySound( (int)SoundIDs.EnemyDeath );
                    break;
            }
        }
        //------------------------------------------------------------------------
    }
}
