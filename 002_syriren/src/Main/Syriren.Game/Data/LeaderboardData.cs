namespace Syriren.Game.Data
{
    /// <summary>
    /// The six leaderboards, in the order of LeaderboardManagerBase.Leaderboards: boards 0-4 keep the best
    /// score of worlds 1-5 (Save.m_iScores[1..5], GameInfo.WorldScore), board 5 the total game score.
    /// </summary>
    public class LeaderboardData
    {
        public static readonly LeaderboardInfo[] LEADERBOARDINFO =
        {
            new LeaderboardInfo(176, "World1"),     // Clover
            new LeaderboardInfo(177, "World2"),     // Slime Forest
            new LeaderboardInfo(178, "World3"),     // Rotten Mines
            new LeaderboardInfo(179, "World4"),     // Cursed Castle
            new LeaderboardInfo(180, "World5"),     // Netherworld
            new LeaderboardInfo(182, "Total"),      // total score
        };

        #region Contained Types

        public struct LeaderboardInfo
        {
            public int m_iName;         // string id of the board's title
            public string m_sKey;       // the board's name on the platform

            public LeaderboardInfo(int i_iName, string i_sKey)
            {
                m_iName = i_iName;
                m_sKey = i_sKey;
            }
        }

        #endregion
    }
}
