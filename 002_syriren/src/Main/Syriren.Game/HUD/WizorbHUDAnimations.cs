namespace Syriren.Game.HUD
{
    /// <summary>
    /// Animation indexes of the HUD portrait (2d\Animations\HUD\Portrait\Portrait).
    /// </summary>
    public enum WizorbHUDAnimations
    {
        Idle = 0,
        FailTakingBallDown = 1,
        WaveGiveBall = 2
    }
}
