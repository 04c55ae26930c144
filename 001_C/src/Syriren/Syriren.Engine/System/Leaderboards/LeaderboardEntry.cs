namespace Syriren.Engine.System.Leaderboards
{
    /// <summary>
    /// One line of a leaderboard: the rank (1 is the best), the player's name and the score.
    /// </summary>
    public struct LeaderboardEntry
    {
        public int m_iRank;
        public string m_sName;
        public int m_iScore;

        public LeaderboardEntry(int i_iRank, string i_sName, int i_iScore)
        {
            m_iRank = i_iRank;
            m_sName = i_sName;
            m_iScore = i_iScore;
        }
    }
}
