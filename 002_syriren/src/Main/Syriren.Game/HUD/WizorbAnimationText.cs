namespace Syriren.Game.HUD
{
    /// <summary>
    /// Animation indexes of the HUD text effects. Each text has its own animation set, whose animation 0
    /// brings the text in and animation 1 takes it out. The numbers set holds every digit d as the pair
    /// (2d in, 2d + 1 out), then the dot.
    /// </summary>
    public enum WizorbAnimationText
    {
        TextStart_NormalStart = 0,
        TextStart_NormalEnd = 1,

        TextLevel_Level = 0,
        TextLevel_LevelEnd = 1,

        TextNumbers_0 = 0,
        TextNumbers_Dot = 20,

        TextBoss_TextStart = 0,
        TextBoss_TextEnd = 1,

        TextBonus_TextStart = 0,
        TextBonus_TextEnd = 1,

        TextSuccess_TextStart = 0,
        TextSuccess_TextEnd = 1,

        TextMissed_TextStart = 0,
        TextMissed_TextEnd = 1,
    }
}
