/*
 * Moves a boss along a figure-eight path around the point it occupies when reset, and runs a state
 * machine that switches between flying, deflecting, slashing, pointing and blowing up. Reset
 * records that centre, then spawns one slash projectile and one shrink pickup and leaves both
 * inactive so the attack states can reuse them. Tick counts down the slash cooldown, and StateFly
 * spends it only when IsAlignedToPaddle passes, then chooses StateSlash or StatePoint. Once HP
 * reaches zero, StateFly flies the boss to a fixed death position, and StateBlowUp then flashes,
 * unlocks an achievement and changes to StateDead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.ComponentModel;
using Syriren.Engine;
using Syriren.Engine.Graphics;
using Syriren.System.FSM;
using Syriren.Game;
using Syriren.System.Helper;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Projectiles;
using FarseerPhysics.Dynamics;
using Syriren.Game.Actor.Pickups;
using Syriren.Engine.Audio;
using Syriren.Engine.System.Achievements;

namespace Syriren.Game.Actor
{
    public class GrimReaper : Boss
    {
        //states

        //slash state
        //template of projectile
        const string GRIMREAPER_SLASH_TEMPLATE = "2d\\Actor2d\\Projectiles\\Slash";
        //frame id when projectile appears on screen
        const int GRIMREAPER_SLASH_PROJECTILE_FRAME = 8;
        /// <summary>
        /// Added to the boss position when the reused projectile is placed at the slash frame.
        /// </summary>
        static Vector3 GRIMREAPER_SLASH_OFFSET = new Vector3(0.0f, 14.0f, 0.0f);
        //time delay
        const float GRIMREAPER_SLASH_DELAY = 4.0f;
        //required offset
        const float GRIMREAPER_REQUIRED_OFFSET_SLASH = 10.0f;

        //deflect state
        const float GRIMREAPER_DEFLECT_DISTANCE = 40.0f;

        //point state
        //frame id when pickup appears on screen
        const int GRIMREAPER_POINT_PROJECTILE_FRAME = 9;
        //point offset for pickup templates
        static Vector3 GRIMREAPER_POINT_PROJECTILE_OFFSET = new Vector3(0.0f, 14.0f, 0.0f);

        //state fly vars
        const float GRIMREAPER_FLY_SPEED = 80.0f;
        /// <summary>
        /// Units per second per second added to m_fCurrentSpeed; from rest the boss reaches
        /// GRIMREAPER_FLY_SPEED after 80 / 60 ≈ 1.33 s.
        /// </summary>
        const float GRIMREAPER_FLY_ACCEL = 60.0f;
        //func state
        const float GRIMREAPER_FLY_TO_DEATH = 40.0f;
        /// <summary>
        /// Fixed target of the dying flight; StateFly switches to StateBlowUp once PassedTarget
        /// reports this point as reached.
        /// </summary>
        static Vector2 GRIMREAPER_DEATH_POS = new Vector2(140.0f, 130.0f);

        //general
        static Dictionary<int, Color> GRIMREAPER_FLASH = new Dictionary<int, Color>()
	    {
		    {2, Color.White},
		    {4, Color.White},
		    {5, Color.Black},
		    {7, Color.White},
		    {11, Color.White},
		    {13,Color.Black},
		    {16, Color.Black},
		    {17, Color.White},
		    {19, Color.White},
	        {21, Color.White},
	    };

        /// <summary>
        /// Returns false; when HP drops to zero, StateFly's own branch flies the boss to
        /// GRIMREAPER_DEATH_POS and then enters StateBlowUp.
        /// </summary>
        protected override bool DirectlyGoToDeathState
        {
            get
            {
                return false;
            }
        }
        [Category("Class"), GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class), Description("Displacement zone for figure 8.")]
        public Vector2 DisplacementZone
        {
            get { return m_vDisplacementZone; }
            set { m_vDisplacementZone = value; }
        }

        //extra vars
        private Vector2 m_vCenterPos = Vector2.Zero;
        /// <summary>
        /// Half-widths of the figure eight: X swings ±40 around the centre and Y swings ±30.
        /// </summary>
        private Vector2 m_vDisplacementZone = new Vector2(40.0f, 30.0f);

        /// <summary>
        /// Seconds left before a slash or point may start; it is refilled to GRIMREAPER_SLASH_DELAY
        /// when an attack check passes.
        /// </summary>
        private float m_fSlashDelay = 0.0f;
        /// <summary>
        /// Phase along the figure eight in degrees; StateFly wraps it back below 360.
        /// </summary>
        private float m_fCurrentDegree = 0.0f;
        /// <summary>
        /// The single slash projectile created in Reset; StateSlash resets and repositions it
        /// instead of spawning a new one.
        /// </summary>
        private Projectile m_projectile = null;
        private Pickup m_pickup = null;

        //speed of movement
        private float m_fCurrentSpeed = 0.0f;
        #region GameObject Extensions

        public override void Init()
        {
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();

            // The centre is taken from wherever the boss stands before the move; phase 0 maps to
            // an offset of (0, 0), so the boss stays on that centre.
            m_vCenterPos = Position2D;
            m_fCurrentDegree = 0.0f;
            Position2D = PositionFromEightForm(m_fCurrentDegree);

            m_fsm.SetState((FSM.State)StateFly);

            m_fSlashDelay = GRIMREAPER_SLASH_DELAY;

            //slash projectile
            m_projectile = Projectile.Spawn(GRIMREAPER_SLASH_TEMPLATE, this.Position + GRIMREAPER_SLASH_OFFSET, new Vector2(0.0f, 1.0f), false);
            // Kept inactive until the slash frame; StateFly only picks the slash while this
            // projectile reports Dead.
            m_projectile.Active = false;

            //pickup template
            m_pickup = (Pickup)GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[(int)PickupTypes.PickupType.Shrink], Vector3.Zero);
            // Stays inactive until StatePoint resets it; StateFly does not enter StatePoint while
            // it is active.
            m_pickup.Active = false;
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            //we are not dead or not dying
            if (HP > 0)
            {
                // The cooldown only runs after the game has started, so no attack can fire during
                // the intro.
                if (GameInfo.Singleton.GameStarted && m_fSlashDelay > 0.0f)
                    m_fSlashDelay -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;

                // Movement comes from setting Position2D directly along the curve, so physics
                // velocity is cleared to keep the body from drifting.
                BodyComponent.LinearVelocity = Vector2.Zero;
            }
        }
        public override void Render()
        {
            base.Render();
        }

        public override void RenderEditor()
        {
     	    base.RenderEditor();
            if (Selected)
            {
                float degreeStartDebug = 0.0f;

                // Forty 9-degree segments cover the full 360-degree loop, drawing the whole path
                // the boss will follow.
                for (int i = 0; i < 40; ++i)
                {
                    Vector2 a = PositionFromEightForm(degreeStartDebug);
                    degreeStartDebug += 9.0f;
                    Vector2 b = PositionFromEightForm(degreeStartDebug);

                    Renderer.Singleton.DrawLine(a, b, Color.Red);
                }
            }
        }

        public override void DoHit(Ball i_ball, FarseerPhysics.Dynamics.Contacts.Contact i_contact, int i_damage)
        {
            // The contact normal is compared with straight up; when fixture A is the ball the
            // normal is negated, so the dot is measured the same way whichever fixture comes
            // first.
            Vector2 dir = new Vector2(0.0f, -1.0f);
            float dot = 0.0f;
            if (i_contact != null)
            {
                dot = SyrirenMath.Dot(dir, i_contact.Manifold.LocalNormal);
                if ((((int)i_contact.FixtureA.CollisionCategories & (int)CollisionCategory.Ball)) != 0)
                    dot = -dot;
            }

            // While animation 3 plays (the deflect set by StateDeflect), a hit deals damage only
            // if the dot is at least 0.5; a null contact always passes through to base.DoHit.
            if (Animator.CurrentAnimation != 3 || dot >= 0.5f || i_contact == null)
                base.DoHit(i_ball, i_contact, i_damage);
        }

        #endregion

        #region Extra

        private Vector2 PositionFromEightForm(float degrees)
        {
            Vector2 position = Vector2.Zero;

            // This factor is 2π/180, twice the usual degree-to-radian factor, so angle runs twice
            // as fast as the input degrees.
            float MathPIFix = MathHelper.TwoPi / 180.0f;

            float angle = MathPIFix * degrees;

            // sin(2·angle/4) is sin(angle/2), a plain degree-to-radian sine, so X completes one
            // cycle per 360 degrees while Y below completes two, tracing a figure eight; at 45
            // degrees and zone (40, 30) the offset is about (28.3, 30).
            position.X = DisplacementZone.X * (float)Math.Sin(2.0f * angle / 4.0f);
            position.Y = DisplacementZone.Y * (float)Math.Sin(angle);

            return position + m_vCenterPos;
        }

        #endregion

        #region States
        public void StateFly(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Animator.CurrentAnimation = 1;
                        // Speed restarts at zero each time the state is entered, so the boss
                        // accelerates again after every attack or deflect.
                        m_fCurrentSpeed = 0.0f;

                        if (HP <= 0)
                        {
                            // Entered while dying: the boss heads for the death point at
                            // GRIMREAPER_FLY_TO_DEATH instead of following the curve.
                            Vector2 direction = GRIMREAPER_DEATH_POS - Position2D;
                            direction.Normalize();

                            SetMoveSpeed(direction * GRIMREAPER_FLY_TO_DEATH);
                        }
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        //if we are dying
                        if (HP <= 0)
                        {
                            if (PassedTarget(GRIMREAPER_DEATH_POS))
                            {
                                m_fsm.ChangeState((FSM.State)StateBlowUp);
                            }
                            else
                            {
                                // The direction is recomputed every frame so the flight stays
                                // aimed at the death point as the boss moves.
                                Vector2 direction = GRIMREAPER_DEATH_POS - Position2D;
                                direction.Normalize();

                                SetMoveSpeed(direction * GRIMREAPER_FLY_TO_DEATH);
                            }
                            return;
                        }
                        else
                        {
                            if (m_fCurrentSpeed < GRIMREAPER_FLY_SPEED)
                            {
                                m_fCurrentSpeed += (float)i_gameTime.ElapsedGameTime.TotalSeconds * GRIMREAPER_FLY_ACCEL;
                                if (m_fCurrentSpeed > GRIMREAPER_FLY_SPEED)
                                    m_fCurrentSpeed = GRIMREAPER_FLY_SPEED;
                            }

                            // Speed is in degrees per second; at full speed 80, one loop of the
                            // figure eight takes 4.5 s.
                            m_fCurrentDegree += (float)(i_gameTime.ElapsedGameTime.TotalSeconds * m_fCurrentSpeed);
                            if (m_fCurrentDegree > 360.0f)
                                m_fCurrentDegree -= 360.0f;

                            Position2D = PositionFromEightForm(m_fCurrentDegree);
                        }

                        // A deflect takes precedence over an attack in the same frame.
                        if (BallGoingTowards(GRIMREAPER_DEFLECT_DISTANCE, false))
                        {
                            m_fsm.ChangeState((FSM.State)StateDeflect);
                            return;
                        }
                        if (m_fSlashDelay <= 0.0f && IsAlignedToPaddle(GRIMREAPER_REQUIRED_OFFSET_SLASH))
                        {
                            // The cooldown is refilled as soon as the check passes, even if
                            // neither attack state is entered below.
                            m_fSlashDelay = GRIMREAPER_SLASH_DELAY;

                            //randomly make a choice of a state
                            if (SyrirenMath.GetRandom(0, 1) == 1 && m_projectile.Dead)
                                m_fsm.ChangeState((FSM.State)StateSlash);
                            else
                            {
                                if (!m_pickup.Active)
                                    m_fsm.ChangeState((FSM.State)StatePoint);
                            }
                        }

                        break;
                    }
                case FSM.StateStep.Exit:
                    // Clears the velocity set by SetMoveSpeed on the dying path so it does not
                    // carry over into the next state.
                    m_body.LinearVelocity = Vector2.Zero;
                    break;
            }
        }
        public void StateDeflect(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 3;
                    Animator.CycleOnLastFrame = true;

                    AudioManager.Singleton.PlaySound((int)SoundIDs.GrimReaperDeflect);
                    break;
                case FSM.StateStep.Update:
                    // The boss returns to flying only when the deflect animation ends.
                    if (Animator.Finished)
                        m_fsm.ChangeState((FSM.State)StateFly);
                    break;
            }
        }
        public void StateSlash(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 4;
                    Animator.CycleOnLastFrame = true;

                    AudioManager.Singleton.PlaySound((int)SoundIDs.GrimReaperSlash);
                    break;
                case FSM.StateStep.Update:
                    // JustChangedFrames limits the spawn to the one frame on which frame 8 is
                    // reached, so the projectile is not reset again while that frame is held.
                    if (Animator.JustChangedFrames && Animator.CurrentFrameID == GRIMREAPER_SLASH_PROJECTILE_FRAME)
                    {
                        m_projectile.Reset();
                        m_projectile.Position = this.Position + GRIMREAPER_SLASH_OFFSET;
                        // Returning here skips the Finished check for this frame.
                        return;
                    }
                    if (Animator.Finished)
                        m_fsm.ChangeState((FSM.State)StateFly);

                    break;
            }
        }
        public void StatePoint(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 2;
                    Animator.CycleOnLastFrame = true;

                    AudioManager.Singleton.PlaySound((int)SoundIDs.GrimReaperPoint);
                    break;
                case FSM.StateStep.Update:
                    // As with the slash, the pickup is placed only on the frame change into frame
                    // 9, offset from the boss like the slash projectile.
                    if (Animator.JustChangedFrames && Animator.CurrentFrameID == GRIMREAPER_POINT_PROJECTILE_FRAME)
                    {
                        Vector3 position = this.Position + GRIMREAPER_POINT_PROJECTILE_OFFSET; ;

                        m_pickup.Reset();
                        m_pickup.Position = position;
                        return;
                    }
                    if (Animator.Finished)
                        m_fsm.ChangeState((FSM.State)StateFly);

                    break;
            }
        }
        public override void StateBlowUp(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // The base state runs first, then the boss-specific animation, sound and flash are
            // applied over it.
            base.StateBlowUp(i_stateStep, i_gameTime);
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 0;
                    Animator.CycleOnLastFrame = true;

                    // Disabling the body stops further collisions while the blow-up animation
                    // plays.
                    BodyComponent.Enabled = false;

                    AudioManager.Singleton.PlaySound((int)SoundIDs.GrimReaperBlowUp);
                    break;
                case FSM.StateStep.Update:
                    // Runs on every update so the flash follows the frames listed in
                    // GRIMREAPER_FLASH.
                    ApplyFlash(GRIMREAPER_FLASH);
                    if (Animator.Finished)
                    {
                        // The achievement is unlocked once, at the end of the blow-up, right
                        // before the change to StateDead.
                        AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.CheatDeath);
                        m_fsm.ChangeState((FSM.State)StateDead);
                    }
                    break;
            }
        }
        #endregion
    }
}
