/*
 * Holds achievement tuning thresholds and a table of name, description, icon and point values for
 * twenty achievements. The table order matches AchievementID, so (int)AchievementID.Fragile
 * selects entry 12, the Fragile row. Inserting or reordering entries in either list without the
 * other shifts every later lookup.
 */
namespace Syriren.Game.Data
{
    /// <summary>
    /// Contains achievement data and achievement descriptions.
    /// </summary>
    public class AchievementsData
    {
        /// <summary>
        /// Public thresholds read by other code; their units are set by the code that compares
        /// against them.
        /// </summary>
        public const int ACHIEVEMENT_NB_SLIMES_TO_KILL_MASHER = 5;
        public const float ACHIEVEMENT_INFINITELOOP_TIME = 45f;
        public const int ACHIEVEMENT_FRAGILE_BOUNCE_NB = 50;
        /// <summary>
        /// Stored as a float, unlike the integer count thresholds above it.
        /// </summary>
        public const float ACHIEVEMENT_FILTHYRICH_AMOUNT = 50000f;

        private static readonly string ACHIEVEMENT_DEFAULT_TEXTURE = "Default";

        /// <summary>
        /// Each of the twenty entries is worth 50 points, so the table totals 1000.
        /// </summary>
        public static readonly AchievementInfo[] ACHIEVEMENTINFO =
        {
            new AchievementInfo(LocID.achCyrusSuperStar, LocID.achDescCyrusSuperStar, "AchvCyrusSuperStar", 50),
            new AchievementInfo(LocID.achNoBubbleWrap,LocID.achDescNoBubbleWrap, "AchvNoBubbleWrap", 50),
            new AchievementInfo(LocID.achMyPreciousss, LocID.achDescMyPreciousss, "AchvMyPrecioussss", 50),
            new AchievementInfo(LocID.achInfiniteLoop,LocID.achDescInfiniteLoop, "AchvInfiniteLoop", 50),
            new AchievementInfo(LocID.achInOneGulp,LocID.achDescInOneGulp, "AchvInOneGulp", 50),
            new AchievementInfo(LocID.achFromTheGrave,LocID.achDescFromTheGrave, "AchvFromTheGrave", 50),
            new AchievementInfo(LocID.achCharmed,LocID.achDescCharmed, "AchvCharmed", 50),
            new AchievementInfo(LocID.achTelekinesis,LocID.achDescTelekinesis, "AchvTelekinesis", 50),
            new AchievementInfo(LocID.achFilthyRich,LocID.achDescFilthyRich, "AchvFilthyRich", 50),
            new AchievementInfo(LocID.achGoodSamaritan,LocID.achDescGoodSamaritan, "AchvGoodSamaritan", 50),
            new AchievementInfo(LocID.achKingdomSavior,LocID.achDescKingdomSavior, "AchvKingdomSavior", 50),
            new AchievementInfo(LocID.achPrivateDetective,LocID.achDescPrivateDetective, "AchvPrivateDetective", 50),
            new AchievementInfo(LocID.achFragile,LocID.achDescFragile, "AchvFragile", 50),
            new AchievementInfo(LocID.achWorldOfRuin,LocID.achDescWorldOfRuin, "AchvWorldOfRuin", 50),
            new AchievementInfo(LocID.achHardcore,LocID.achDescHardcore, "AchvHardcore", 50),
            new AchievementInfo(LocID.achSlimeMasher,LocID.achDescSlimeMasher, "AchvSlimeMasher", 50),
            new AchievementInfo(LocID.achCheatDeath,LocID.achDescCheatDeath, "AchvCheatDeath", 50),
            new AchievementInfo(LocID.achSilverBullet,LocID.achDescSilverBullet, "AchvSilverBullet", 50),
            new AchievementInfo(LocID.achPerseus,LocID.achDescPerseus, "AchvPerseus", 50),
            new AchievementInfo(LocID.achJellyBeans,LocID.achDescJellyBeans, "AchvJellyBeans", 50),
        };

        #region Contained Types

        /// <summary>
        /// Value type pairing two localization keys with an icon asset name and a point value.
        /// Reading an element out of the array gives a copy, so changing the copy leaves the table
        /// unchanged.
        /// </summary>
        public struct AchievementInfo
        {
            public LocID m_name;
            public LocID m_description;
            public string m_sIcon;
            public int m_iPoints;

            public AchievementInfo(LocID i_name, LocID i_description, string i_sIcon, int i_iPoints)
            {   
                 m_name = i_name;
                 m_description = i_description;
                 m_sIcon = i_sIcon;
                 m_iPoints = i_iPoints;
            }
        }

        public enum AchievementID
        {
            CyrusSuperstar = 0,
            NoBubbleWrap,
            MyPreciousss,
            InfiniteLoop,
            InOneGulp,
            FromTheGrave,
            Charmed,
            Telekinesis,
            FilthyRich,
            GoodSamaritan,
            KingdomSavior,
            PrivateDetective,
            Fragile,
            WorldOfRuin,
            Hardcore,
            SlimeMasher,
            CheatDeath,
            SilverBullet,
            Perseus,
            JellyBeans,

            /// <summary>
            /// Count is set by hand to 20, one past JellyBeans at 19, and equals the table length.
            /// Adding a member needs Count and the table updated together.
            /// </summary>
            Count = 20,
        };

        #endregion
    }
}
