namespace Syriren.Game.Actor.Enemy
{
    /// <summary>
    /// Animation indexes of the slime's animation set (Slime.cs).
    /// </summary>
    public enum SlimeAnimations
    {
        DEATH,
        HOP_BACK,
        HOP_THERE,
        IDLE,
        LAUNCH,
        POST_HOP,
    }
}
