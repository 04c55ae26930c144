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

    /// MessageType ids (Ball.cs/Paddle.cs/EvilGuard.cs/TileActorPlayer.cs)
    /// VARIANT message ids (VillageiroHUD.cs case labels -> const int)

    // VARIANT per-actor animation-index containers (all used as (int)X.Y -> Animator.CurrentAnimation)
    public enum eEnemySprite { EYE_DIED, EYE_FLY, EYE_LASER, EYE_LASER_START, EYE_STONE_END, EYE_STONE_IDLE, EYE_STONE_START, KNI_DEFLECT, KNI_DEFLECT_FAIL, KNI_DEFLECT_SUCCESS, KNI_DIED, KNI_HIT, KNI_TELEPORT, KNI_WALK_BACK, KNI_WALK_FRONT, KNI_WALK_SIDE }   // EyeOfBeholder.cs, Knight.cs
    public enum DaddySlimeAnimations { CrushLand, CrushPrepare, HopPrepare, HurtedDeath, JumpLocomotion, Spawn, SpawnLand, SpawnPrepare, Spitting, Wander }   // DaddySlime.cs
    public enum EnumAnim2D { ATTACK, DEAD, IDLE, WALK_LeftToRight, WALK_RightToLeft }   // EvilGuard.cs
}
