using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Actor
{
    using FarseerPhysics.Dynamics.Contacts;
    using Syriren.System.FSM;

    public class Character : Syriren.Engine.Actor2d
    {
        protected Syriren.Engine.Effects.FX m_shadow;
        public bool Dead { get; set; }
        public bool Flashing { get { return false; } }
        public bool ShowShadow { get; set; }
        public int HP { get; set; }
        public int MaxHP { get; set; }
        public bool RemovedHeart { get { return false; } }
        public virtual bool CanRunThrough { get { return false; } }
        public virtual bool DisableCollisionOnDeath { get { return true; } }
        protected virtual bool DirectlyGoToDeathState { get { return true; } }
        public virtual bool RemoveHearts(int i_iHearts) { return false; }
        public virtual void DoHit(Ball i_ball, Contact i_contact, int i_damage) { }
        // virtual here (not in GameObject2d): Ball/Paddle/VillageDoor/Trigger declare their own *private* OnCollision with the same signature
        public virtual bool OnCollision(FarseerPhysics.Dynamics.Fixture i_fixtureA, FarseerPhysics.Dynamics.Fixture i_fixtureB, Contact i_contact) { return true; }
        public virtual void StateDead(FSM.StateStep i_stateStep, GameTime i_gameTime) { }
    }

    /// MessageType ids (Ball.cs/Paddle.cs/EvilGuard.cs/TileActorPlayer.cs)
    /// VARIANT message ids (VillageiroHUD.cs case labels -> const int)

    // VARIANT per-actor animation-index containers (all used as (int)X.Y -> Animator.CurrentAnimation)
    public enum eEnemySprite { EYE_DIED, EYE_FLY, EYE_LASER, EYE_LASER_START, EYE_STONE_END, EYE_STONE_IDLE, EYE_STONE_START, KNI_DEFLECT, KNI_DEFLECT_FAIL, KNI_DEFLECT_SUCCESS, KNI_DIED, KNI_HIT, KNI_TELEPORT, KNI_WALK_BACK, KNI_WALK_FRONT, KNI_WALK_SIDE }   // EyeOfBeholder.cs, Knight.cs
    public enum DaddySlimeAnimations { CrushLand, CrushPrepare, HopPrepare, HurtedDeath, JumpLocomotion, Spawn, SpawnLand, SpawnPrepare, Spitting, Wander }   // DaddySlime.cs
    public enum EnumAnim2D { ATTACK, DEAD, IDLE, WALK_LeftToRight, WALK_RightToLeft }   // EvilGuard.cs
}
