namespace Syriren.Game.Actor
{
    /// <summary>
    /// Animation indexes of Daddy Slime's animation set (DaddySlime.cs).
    /// </summary>
    public enum DaddySlimeAnimations
    {
        CrushLand, CrushPrepare, HopPrepare, HurtedDeath, JumpLocomotion, Spawn, SpawnLand, SpawnPrepare, Spitting, Wander,
    }
}
