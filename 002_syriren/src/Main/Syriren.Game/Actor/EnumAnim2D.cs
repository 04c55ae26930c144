namespace Syriren.Game.Actor
{
    /// <summary>
    /// Animation indexes of the Evil Guard's animation set (EvilGuard.cs).
    /// </summary>
    public enum EnumAnim2D
    {
        ATTACK, DEAD, IDLE, WALK_LeftToRight, WALK_RightToLeft,
    }
}
