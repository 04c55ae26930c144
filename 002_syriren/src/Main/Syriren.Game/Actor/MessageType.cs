namespace Syriren.Game.Actor
{
    /// <summary>
    /// Message ids sent between game objects and the HUD (SyrirenObject messaging).
    /// </summary>
    public enum MessageType
    {
        Trigger = 0,            // Trigger.cs sends 0 to the actor entering it
        Destroyed = 1,          // AI.cs: "case 1" cannon ball hit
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
