using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.HUD
{
    public enum WizorbHUDAnimations { Idle, FailTakingBallDown, WaveGiveBall }
    public enum WizorbAnimationText
    {
        TextStart_NormalStart, TextStart_NormalEnd, TextLevel_Level, TextLevel_LevelEnd, TextNumbers_0, TextNumbers_Dot,
        TextBoss_TextStart, TextBoss_TextEnd, TextBonus_TextStart, TextBonus_TextEnd, TextSuccess_TextStart, TextSuccess_TextEnd,
        TextMissed_TextStart, TextMissed_TextEnd,
    }
    public enum FontType { Default, FrontEnd }                                      // VARIANT of FontData.FontType
    public enum eControllerType { KeyboardMouseGamepad, KeyboardMouseGamepadXbox }  // VARIANT (compared with InputManager.InputType)
}
