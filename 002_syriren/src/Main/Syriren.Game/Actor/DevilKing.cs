/*
 * A boss actor run by a state machine. Reset builds a pool of three hidden projectiles, two
 * inactive knights and a hidden shield effect, then enters StateIdle. StateIdle waits a delay and
 * then randomly picks a teleport, slash, shoot or summon move. Slash and teleport moves, and the
 * death sequence, pass through StateTeleport: TeleportTo stores the follow-up state and target
 * point in shared fields, and StateTeleport reads them once its out and in animations finish. When
 * RemoveHearts reports success, the boss teleports to a fixed point and runs StateBlowUp, which
 * unlocks achievements and then enters StateDead.
 */
using System.Collections.Generic;
using Syriren.Engine;
using FarseerPhysics.Dynamics;
using Syriren.Engine.Scene;
using Microsoft.Xna.Framework;
using Syriren.Game.Actor.Projectiles;
using Syriren.Engine.Graphics;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using Syriren.System;
using Microsoft.Xna.Framework.Input;
using Syriren.System.Helper;
using Syriren.Game.Actor.Enemy;
using FarseerPhysics.Collision;
using Syriren.Engine.Effects;
using Syriren.Engine.Audio;
using Syriren.Engine.System.Achievements;
using FSM = Syriren.System.FSM;

namespace Syriren.Game.Actor
{
    public class DevilKing : Boss
    {
        /// <summary>
        /// Target point for the teleport that is under way. TeleportTo writes it, and StateTeleport
        /// reads it when the out animation ends.
        /// </summary>
        private Vector2 m_vTeleportTo = Vector2.Zero;

        private const int DEVILKING_PROJECTILE_POOL_SIZE = 3;
        private const string DEVILKING_KNIGHT_TEMPLATE = "2d\\Actor2d\\Enemy\\Knight";

        private const int DEVILKING_SUMMON_ZONE_SPLIT = 4;

        private const int DEVILKING_SHOOT_FRAME = 7;

        private const int DEVILKING_HIDE_SHADOW_TELEPORT_FRAME = 4;
        private const int DEVILKING_SHOW_SHADOW_TELEPORT_FRAME = 6;

        private const int DEVILKING_FIRST_SLASH_DMG_FRAME = 6;
        private const int DEVILKING_LAST_SLASH_DMG_FRAME = 9;

        /// <summary>
        /// Default slash hit box in scene coordinates: x 124 to 174, y 170 to 210. It lies around
        /// DEVILKING_SLASH_POS, and editor values can replace it.
        /// </summary>
        private Rectangle m_attackZone = new Rectangle(124, 170, 50, 40);

        private Rectangle m_summonZone = new Rectangle(60, 80, 170, 80);

        private const float DEVILKING_IDLE_DELAY = 3f;

        private const string DEVILKING_PROJECTILE_TEMPLATE = "2d\\Actor2d\\Projectiles\\Energy";


        private const string DEVILKING_SHIELD_FX = "2d\\Animations\\FX\\DevilKing\\Devilking";

        /// <summary>
        /// Index into DEVILKING_TELEPORT_POS for the boss's current resting spot. It starts at 0,
        /// which is (144, 80), and the slash move returns to it.
        /// </summary>
        private int m_iCurrentPos = 0;

        /// <summary>
        /// Projectiles are spawned once per Reset and then reused. StateShoot repositions and
        /// resets them and never spawns new ones.
        /// </summary>
        private Projectile[] m_projectile = new Projectile[DEVILKING_PROJECTILE_POOL_SIZE];

        /// <summary>
        /// Frame-ID-to-colour table that StateBlowUp passes to ApplyFlash on every update of the
        /// blow-up animation.
        /// </summary>
        private static Dictionary<int, Color> DEVILKING_FLASH = new Dictionary<int, Color>
        {
            { 47, Color.White },
            { 57, Color.Black }, { 58, Color.White }, { 59, Color.Black }, { 60, Color.White }, { 61, Color.Black }, { 64, Color.Black }
        };

        /// <summary>
        /// Frame IDs during the blow-up animation on which Render fills the whole screen with the
        /// given colour behind the boss.
        /// </summary>
        private static Dictionary<int, Color> DEVILKING_FLASH_UNDER = new Dictionary<int, Color>
        {
             { 50, Color.White }, { 52, Color.White }, { 54, Color.White }, { 56, Color.White }, { 62, Color.White }, { 65, Color.White }
        };

        private static Vector2 DEVILKING_DEATH_POS = new Vector2(140, 130);
        /// <summary>
        /// The three resting spots. Each entry of DEVILKING_SHOOT_TARGETS has the same X as the
        /// spot at the same index, with Y set to 192.
        /// </summary>
        private static Vector2[] DEVILKING_TELEPORT_POS = new Vector2[] { new Vector2(144, 80), new Vector2(56, 80), new Vector2(232, 80) };
        private static Vector2[] DEVILKING_SHOOT_TARGETS = new Vector2[] { new Vector2(144, 192), new Vector2(56, 192), new Vector2(232, 192) };

        /// <summary>
        /// StateSummon summons a knight when the animation reaches each of these frames. The array
        /// length also sets the size of the knight pool.
        /// </summary>
        private static readonly int[] DEVILKING_FRAMES_TO_SUMMON_KNIGHT = new int[] { 8, 14 };

        private static Vector3 DEVILKING_PROJECTILE_OFFSET = new Vector3(0, 14, 0);

        /// <summary>
        /// Follow-up state that StateTeleport enters once the in animation finishes. TeleportTo
        /// sets it.
        /// </summary>
        private FSM.FSM.State m_teleportState = null;

        private static Vector2 DEVILKING_SLASH_POS = new Vector2(144, 170);

        /// <summary>
        /// Idle countdown in seconds, set on entering StateIdle.
        /// </summary>
        private float m_fLocalTimer = 0f;

        private FX m_shieldFX;

        /// <summary>
        /// Knight pool with one entry per summon frame, so a full summon animation can fill it.
        /// </summary>
        private Enemy.Knight[] m_knights = new Enemy.Knight[DEVILKING_FRAMES_TO_SUMMON_KNIGHT.Length];

        protected override bool DirectlyGoToDeathState
        {
            get { return false; }
        }

        protected override bool HideShadowOnDeath
        {
            get { return false; }
        }

        [Description("Attack zone for slash")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        public Rectangle AttackZone
        {
            get { return m_attackZone; }
            set { m_attackZone = value; }
        }
    
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        [Description("Summon zone to summon knights")]
        public Rectangle SummonZone
        {
            get { return m_summonZone; }
            set { m_summonZone = value; }
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool DisableCollisionOnDeath
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds every pooled object before the state machine restarts, so entries left from an
        /// earlier Reset are replaced.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            SpawnFX();
            SpawnKnights();
            // Back to resting spot 0. A later slash returns here, so this must match the spot the
            // boss is actually at.
            m_iCurrentPos = 0;

            // The projectiles are spawned inactive at the origin. StateShoot gives them real
            // positions and directions when it fires.
            for (int i = 0; i < DEVILKING_PROJECTILE_POOL_SIZE; i++)
            {
                m_projectile[i] = Projectile.Spawn(DEVILKING_PROJECTILE_TEMPLATE, Vector3.Zero, new Vector2(0, 1f), false);
                m_projectile[i].Active = false;
            }

            m_fsm.SetState(new FSM.FSM.State(StateIdle));
        }

        public override void Tick(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Tick(gameTime);
            // Zeroing velocity after base.Tick means nothing in the physics world can push the
            // boss. It moves only through the Position2D assignment in StateTeleport.
            BodyComponent.LinearVelocity = Vector2.Zero;

            // Hides the shield effect once its animation has run out, until a ball contact selects
            // its animation again.
            if (m_shieldFX.Animator.Finished)
            {
                m_shieldFX.Visible = false;
            }
        }

        private void TeleportTo(FSM.FSM.State i_nextState, Vector2 i_vNextPos)
        {
            // Stores the state and point before the state change, because StateTeleport's Update
            // reads both.
            m_teleportState = i_nextState;
            m_vTeleportTo = i_vNextPos;
            m_fsm.ChangeState(new FSM.FSM.State(StateTeleport));
        }

        public override void PostCollision(Fixture i_fixture, FarseerPhysics.Dynamics.Contacts.Contact i_contact)
        {
            Category l_category = i_fixture.CollisionCategories;
            // While the boss is alive, only friendly projectiles of Shield type reach the base
            // damage handling, and every other friendly projectile is ignored. Once HP is 0, a
            // friendly-projectile contact falls through to the ball check below.
            if (HP > 0 && (l_category & CollisionCategory.FriendlyProjectile) != 0)
            {
                Body l_otherBody = i_fixture.Body;
                // Assumes every body carrying a friendly-projectile fixture stores a Projectile in
                // UserData.
                Projectile l_projectile = ((Projectile)l_otherBody.UserData);
                if (l_projectile.ProjectileType == (int)Projectile.ProjectileTypes.Shield)
                {
                    base.PostCollision(i_fixture, i_contact);
                }
            }
            else if ((l_category & CollisionCategory.Ball) != 0)
            {
                // Selects the shield effect's first animation on a ball contact, and Tick hides
                // the effect again when that animation reports Finished.
                m_shieldFX.Animator.CurrentAnimation = 0;
            }
        }

        private void SpawnKnights()
        {
            for (int i = 0; i < m_knights.Length; i++)
            {
                // Each knight is spawned at the origin and left inactive. SummonKnight later picks
                // an inactive or dead one to place.
                m_knights[i] = (Enemy.Knight)GameObjectSpawner.Spawn(DEVILKING_KNIGHT_TEMPLATE, Vector3.Zero);
                m_knights[i].Active = false;
            }
        }

        private void SpawnFX()
        {
            // Stops the previous shield effect before replacing it, so repeated Resets do not
            // leave an old effect playing.
            if (m_shieldFX != null)
            {
                m_shieldFX.Stop();
                m_shieldFX = null;
            }
            m_shieldFX = new FX(this, DEVILKING_SHIELD_FX, Vector3.Zero, true, true, false);
            m_shieldFX.Visible = false;
        }

        public override bool RemoveHearts(int i_iHearts)
        {
            // On success the boss plays the teleport animation to the death point before
            // StateBlowUp, rather than blowing up where it stands.
            if (base.RemoveHearts(i_iHearts))
            {
                TeleportTo(new FSM.FSM.State(StateBlowUp), DEVILKING_DEATH_POS);
                return true;
            }
            return false;
        }

        private void AchievementTestWorldOfRuin()
        {
            SaveGame save = GameInfo.Singleton.Save;

            // Check if the player has an active world of ruin
            for (int i = 0; i < save.m_repairStates.Length; i++)
            {
                if (save.m_repairStates[i])
                {
                    return;
                }
            }

            AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.WorldOfRuin);
        }

        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;
            // The box is drawn before base.Render so the boss is drawn on top of the screen-wide
            // flash.
            if (m_bBlowUp && DEVILKING_FLASH_UNDER.ContainsKey(Animator.CurrentFrameID))
            {
                Color col = DEVILKING_FLASH_UNDER[Animator.CurrentFrameID];
                renderer.DrawBox(new Rectangle(0, 0, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y), col);
            }
            base.Render();
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            if (Selected)
            {
                Renderer.Singleton.DrawRectangle(AttackZone, Color.LightBlue);
                Renderer.Singleton.DrawRectangle(SummonZone, Color.Yellow);
            }
        }

        private void SummonKnight()
        {
            // FindSpot picks a point inside SummonZone using the boss's CollisionBox, with
            // DEVILKING_SUMMON_ZONE_SPLIT passed as both split counts.
            Vector2 pos = FindSpot(DEVILKING_SUMMON_ZONE_SPLIT, DEVILKING_SUMMON_ZONE_SPLIT, SummonZone, CollisionBox, 0f);
            Vector3 summonPos = new Vector3(pos.X, pos.Y, 0);
            // Takes the first knight that is dead or inactive. If both knights are alive and
            // active, the summon does nothing.
            for (int i = 0; i < m_knights.Length; i++)
            {
                if (m_knights[i].Dead || !m_knights[i].Active)
                {
                    m_knights[i].Summon(summonPos);
                    break;
                }
            }
        }

        private void AttackPaddle()
        {
            // Builds the query box from AttackZone. With the default zone it spans (124,170) to
            // (174,210).
            AABB aabb = new AABB();
            aabb.LowerBound = new Vector2( AttackZone.X , AttackZone.Y);
            aabb.UpperBound = aabb.LowerBound + new Vector2(AttackZone.Width, AttackZone.Height);
            Paddle l_paddle = null;
            // The callback returns false to stop the query at the first paddle fixture it meets
            // and true to keep searching.
            Scene2d.Active.CollisionManager.CollisionWorld.QueryAABB((fixture)=>
            {

                Category l_category = fixture.CollisionCategories;
                if ((l_category & CollisionCategory.Paddle) != 0)
                {
                    l_paddle = ((Paddle)fixture.Body.UserData);
                    return false;
                }
                return true;
            }
            , ref aabb);
            // A paddle inside the zone gets the Death pickup. This runs on every update while the
            // slash is within its damage frames.
            if (l_paddle != null)
            {
                l_paddle.DoPickup(Syriren.Game.Actor.Pickups.PickupTypes.PickupType.Death);
            }
        }

        public void StateIdle(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 0;
                    m_fLocalTimer = DEVILKING_IDLE_DELAY;
                    break;
                case FSM.FSM.StateStep.Update:
                    // Counts the delay down by elapsed seconds. Once the timer is at or below zero
                    // it stays there, so every later update rolls a new action until one changes
                    // state.
                    if (m_fLocalTimer > 0)
                    {
                        m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else 
                    {
                        // At zero HP the idle state waits and starts nothing, and RemoveHearts
                        // handles the death.
                        if (HP > 0)
                        {
                            int iActions = 2;
                            // Raising the bound from 2 to 8 once no other enemies remain lets the
                            // default summon branch take every roll from 3 up.
                            if (NoMoreEnemies())
                            {
                                iActions = 8;                         
                            }
                            int i = SyrirenMath.GetRandom(0, iActions);

                            switch (i)
                            {
                                case 0:
                                    // teleport
                                    {
                                        // Picks the newPos-th spot after the current one, skipping
                                        // the current one. For example, with m_iCurrentPos 1 and
                                        // newPos 2, the loop passes index 1 without counting it,
                                        // counts index 2, wraps to 0 and counts it, and ends on
                                        // spot 0. The loop stops only right after counting a spot
                                        // that is not the current one, so the result is never the
                                        // current spot.
                                        int newPos = SyrirenMath.GetRandom(1, DEVILKING_TELEPORT_POS.Length);
                                        int l_iTrueNewPos = 0;
                                        while (newPos > 0)
                                        {
                                            l_iTrueNewPos++;
                                            if (l_iTrueNewPos >= DEVILKING_TELEPORT_POS.Length) l_iTrueNewPos = 0;
                                            if(l_iTrueNewPos != m_iCurrentPos)
                                            {
                                                newPos--;
                                            }
                                        }
                                        m_iCurrentPos = l_iTrueNewPos;
                                        TeleportTo(new FSM.FSM.State(StateIdle), DEVILKING_TELEPORT_POS[m_iCurrentPos]);
                                    }
                                    break;
                                case 1:
                                    // slash
                                    TeleportTo(new FSM.FSM.State(StateSlash), DEVILKING_SLASH_POS);
                                    break;
                                case 2:
                                    // shoot
                                    if (m_projectile[0].Dead)
                                    {
                                        m_fsm.ChangeState(new FSM.FSM.State(StateShoot));
                                    }
                                    break;
                                default:
                                    // summon knights
                                     m_fsm.ChangeState(new FSM.FSM.State(StateSummon));
                                    break;
                            }
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    break;
            }
        }

        public void StateShoot(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 1;
                    // CycleOnLastFrame is set here, as in the other attack states, before Update
                    // checks Animator.Finished.
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossShoot);
                    break;
                case FSM.FSM.StateStep.Update:
                    if (Animator.Finished)
                    {
                        m_fsm.ChangeState(new FSM.FSM.State(StateIdle));
                    }
                    else if (Animator.CurrentFrameID == DEVILKING_SHOOT_FRAME && Animator.JustChangedFrames)
                    {
                        // fire stuff
                        Vector3 projPos = Position + DEVILKING_PROJECTILE_OFFSET;
                        // The projectile index follows the target index, which relies on
                        // DEVILKING_PROJECTILE_POOL_SIZE matching the target count (both are 3).
                        for (int i = 0; i < DEVILKING_SHOOT_TARGETS.Length; i++)
                        {
                            // The direction is the target minus the muzzle point, left
                            // unnormalised. For example, a boss at (144,80) fires from (144,94),
                            // and the target (56,192) gives a direction of (-88,98).
                            Vector2 direction = DEVILKING_SHOOT_TARGETS[i];
                            direction.X -= projPos.X;
                            direction.Y -= projPos.Y;
                            m_projectile[i].Direction = direction;
                            // Direction is set before Reset and Position after it, so whatever
                            // Reset restores does not overwrite them.
                            m_projectile[i].Reset();
                            m_projectile[i].Position = projPos;
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    break;
            }
        }

        public void StateSummon(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 2;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossSummon);
                    break;
                case FSM.FSM.StateStep.Update:
                    // Summons happen only on the update that enters frame 8 or frame 14, giving at
                    // most two knights per animation.
                    if (Animator.JustChangedFrames)
                    {
                        for (int i = 0; i < DEVILKING_FRAMES_TO_SUMMON_KNIGHT.Length; i++)
                        {
                            if (Animator.CurrentFrameID == DEVILKING_FRAMES_TO_SUMMON_KNIGHT[i])
                            {
                                SummonKnight();
                                break;
                            }
                        }
                    }
                    if (Animator.Finished)
                    {
                        m_fsm.ChangeState(new FSM.FSM.State(StateIdle));
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    break;
            }
        }

        public void StateSlash(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 3;
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossSlash);
                    break;
                case FSM.FSM.StateStep.Update:
                    // Frames 6 to 9 inclusive are the damage window. Unlike shooting, the paddle
                    // check repeats on every update within the window.
                    if (Animator.CurrentFrameID >= DEVILKING_FIRST_SLASH_DMG_FRAME && Animator.CurrentFrameID <= DEVILKING_LAST_SLASH_DMG_FRAME)
                    {
                        AttackPaddle();
                    }
                    if (Animator.Finished)
                    {
                        // Returns to the resting spot saved in m_iCurrentPos, since the slash
                        // point is not one of the resting spots.
                        TeleportTo(new FSM.FSM.State(StateIdle), DEVILKING_TELEPORT_POS[m_iCurrentPos]);
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    break;
            }
        }

        public void StateTeleport(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 5;
                    Animator.CycleOnLastFrame = true;
                    // The body stays disabled for the whole teleport and is re-enabled only in
                    // Exit, so the boss cannot be hit or collide while moving.
                    BodyComponent.Enabled = false;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossTeleportOut);
                    break;
                case FSM.FSM.StateStep.Update:
                    // The current animation index tells the two phases apart: 5 is vanishing and 4
                    // is reappearing at the new point.
                    if (Animator.CurrentAnimation == 5)
                    {
                        if (Animator.Finished)
                        {
                            // The move happens only after the out animation finishes, so the boss
                            // disappears before it jumps.
                            Position2D = m_vTeleportTo;
                            Animator.CurrentAnimation = 4;
                            Animator.CycleOnLastFrame = true;
                            AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossTeleportIn);
                        }
                        else if (Animator.JustChangedFrames)
                        {
                            // The shadow is hidden on frame 4 of the out animation and shown again
                            // on frame 6 of the in animation.
                            if (Animator.CurrentFrameID == DEVILKING_HIDE_SHADOW_TELEPORT_FRAME)
                            {
                                ShowShadow = false;
                            }
                        }
                    }
                    else
                    {
                        if (Animator.Finished)
                        {
                            // Enters the stored follow-up state. For the death teleport this is
                            // StateBlowUp.
                            m_fsm.ChangeState(m_teleportState);
                        }
                        else if (Animator.JustChangedFrames)
                        {
                            if (Animator.CurrentFrameID == DEVILKING_SHOW_SHADOW_TELEPORT_FRAME)
                            {
                                ShowShadow = true;
                            }
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    BodyComponent.Enabled = true;
                    break;
            }
        }

        public override void StateBlowUp(FSM.FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            // The base step runs first on every call, and the boss-specific animation, sound and
            // ending are layered on top.
            base.StateBlowUp(i_stateStep, i_gameTime);
            switch (i_stateStep)
            {
                case FSM.FSM.StateStep.Enter:
                    Animator.CurrentAnimation = 6;
                    Animator.CycleOnLastFrame = true;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.FinalBossBlowUp);
                    break;
                case FSM.FSM.StateStep.Update:
                    // The flash table is applied on every update, and ApplyFlash receives the
                    // frame-keyed colours.
                    ApplyFlash(DEVILKING_FLASH);
                    if (Animator.Finished)
                    {
                        // KingdomSavior is granted on every blow-up. WorldOfRuin depends on the
                        // repair states, and Hardcore is granted only on Hard difficulty.
                        AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.KingdomSavior);
                        AchievementTestWorldOfRuin();
                        GameInfo info = GameInfo.Singleton;
                        if (info.Save.m_difficulty == (int)GameInfo.DifficultyLevels.Hard)
                        { 
                            AchievementManager.Singleton.UnlockAchievement((int)Syriren.Game.Data.AchievementsData.AchievementID.Hardcore);
                        }
                        // The boss reaches StateDead only after the blow-up animation and the
                        // achievement checks have finished.
                        m_fsm.ChangeState(new FSM.FSM.State(StateDead));
                    }
                    break;
                case FSM.FSM.StateStep.Exit:
                    break;
            }
        }
    }
}
