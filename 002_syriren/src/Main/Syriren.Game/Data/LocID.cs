/*
 * Names the string-table ids of the achievement texts, with each achievement's name id followed
 * directly by its description id, counting up from 283.
 */
namespace Syriren.Game.Data
{
    /// <summary>
    /// String table ids of the achievement names and descriptions (AchievementsData).
    /// </summary>
    public enum LocID
    {
        /// <summary>
        /// Only the first value is explicit, so name ids are odd and description ids even, ending
        /// at 322; inserting or reordering an entry shifts every later id.
        /// </summary>
        achCyrusSuperStar = 283, achDescCyrusSuperStar, achNoBubbleWrap, achDescNoBubbleWrap, achMyPreciousss, achDescMyPreciousss,
        achInfiniteLoop, achDescInfiniteLoop, achInOneGulp, achDescInOneGulp, achFromTheGrave, achDescFromTheGrave,
        achCharmed, achDescCharmed, achTelekinesis, achDescTelekinesis, achFilthyRich, achDescFilthyRich,
        achGoodSamaritan, achDescGoodSamaritan, achKingdomSavior, achDescKingdomSavior, achPrivateDetective, achDescPrivateDetective,
        achFragile, achDescFragile, achWorldOfRuin, achDescWorldOfRuin, achHardcore, achDescHardcore,
        achSlimeMasher, achDescSlimeMasher, achCheatDeath, achDescCheatDeath, achSilverBullet, achDescSilverBullet,
        achPerseus, achDescPerseus, achJellyBeans, achDescJellyBeans,
    }
}
