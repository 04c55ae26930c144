namespace Syriren.Game.Actor
{
    /// <summary>
    /// Message ids sent between game objects and the HUD (SyrirenObject messaging).
    /// </summary>
    public enum MessageType
    {
        Trigger = 0,            // sent to the actor entering a trigger
        Destroyed = 1,          // a cannonball hit
        /// <summary>
        /// Every member from here on is numbered implicitly, so inserting one before Warp shifts
        /// every later id.
        /// </summary>
        HideBalls,
        LoseBall,
        SlimeDeath,
        StartChildBeam,
        StopScrolling,
        AIFreed,
        AllMonstersKilled,
        Open,
        Warp,
    }
}
