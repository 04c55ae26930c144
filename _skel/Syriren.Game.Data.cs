using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Data
{
    public enum LocID
    {
        achCyrusSuperStar = 283, achDescCyrusSuperStar, achNoBubbleWrap, achDescNoBubbleWrap, achMyPreciousss, achDescMyPreciousss,
        achInfiniteLoop, achDescInfiniteLoop, achInOneGulp, achDescInOneGulp, achFromTheGrave, achDescFromTheGrave,
        achCharmed, achDescCharmed, achTelekinesis, achDescTelekinesis, achFilthyRich, achDescFilthyRich,
        achGoodSamaritan, achDescGoodSamaritan, achKingdomSavior, achDescKingdomSavior, achPrivateDetective, achDescPrivateDetective,
        achFragile, achDescFragile, achWorldOfRuin, achDescWorldOfRuin, achHardcore, achDescHardcore,
        achSlimeMasher, achDescSlimeMasher, achCheatDeath, achDescCheatDeath, achSilverBullet, achDescSilverBullet,
        achPerseus, achDescPerseus, achJellyBeans, achDescJellyBeans,
    }
    public static class CreditData
    {
        public struct CreditLine { public bool m_bTitle; public int m_iName; }
        public static Vector2 CREDITS_CYRUS_POS, CREDITS_HEADER_POS, CREDITS_IMAGE_POS, CREDITS_OFFSET;
        public static Color CREDITS_NAME_COLOR, CREDITS_NAME_COLOR_SHOW, CREDITS_TITLE_COLOR, CREDITS_TITLE_COLOR_SHOW;
        public static CreditLine[][] CREDITS_NAMES;
    }
    /// VARIANT of Scene2d.LevelType (LevelInfoData.cs)
    public class GameInfoData { public enum LevelType { Bonus_Level, Boss_Level, Shop } }
    public static class LocData
    {
        public static string[] LANGUAGES;
    }
}
