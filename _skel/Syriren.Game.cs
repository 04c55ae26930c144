using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game
{
    /// MainMenu.cs: (int)Syriren.Game.BackgroundChat.BkgChatStringDef.X -> LocManager string ids
    public class BackgroundChat { public enum BkgChatStringDef { BKGCHAT_MAINMENU_OVERWRITE = 323, BKGCHAT_MAINMENU_PRESSSTART, BKGCHAT_MAINMENU_STARTKEYBOARD, BKGCHAT_MAINMENU_DONTSAVE } }

    /// VARIANT (final_boss_00.cs: m_difficulty == (int)ESpecialDifficulty.DontLookBack) - cf. GameInfo.DifficultyLevels
    public enum ESpecialDifficulty { DontLookBack }

    /// Door.cs: Messages.OPEN / Messages.WARP (int message ids)
}
