using Syriren.Engine.System.Leaderboards;

namespace Syriren.Engine.Steam
{
    /// <summary>
    /// A Steam leaderboard, found by its key. Like Steam keeps one best score per player, a score is posted
    /// only when it beats the best one posted so far; a score posted before Steam is up waits for it.
    /// </summary>
    public class Leaderboard : LeaderboardBase
    {
        int m_iSlot = -1;
        bool m_bFound;
        int m_iBestPostedScore;
        int m_iPendingScore;

        public Leaderboard(int i_iNameStringId, string i_sKey)
            : base(i_iNameStringId, i_sKey)
        {
        }

        /// <summary>
        /// The id that binds this board in SteamWorks (its index in the manager).
        /// </summary>
        internal int Slot
        {
            get { return m_iSlot; }
            set { m_iSlot = value; }
        }

        public override void PostScore(int i_iScore)
        {
            if (i_iScore <= m_iBestPostedScore || i_iScore <= m_iPendingScore)
                return;

            m_iPendingScore = i_iScore;
            PostPendingScore();
        }

        public override void RequestEntries(int i_iFirstRank, int i_iLastRank)
        {
            m_entries.Clear();
            m_bEntriesReady = false;

            SteamWorks steam = SteamWorks.Singleton;
            if (Find())
            {
                steam.DownloadScores(m_iSlot, SteamWorks.FetchType.Global, i_iFirstRank, i_iLastRank);
                int count = steam.GetScoreCount();
                for (int i = 0; i < count; i++)
                {
                    m_entries.Add(new LeaderboardEntry(steam.GetScorerRank(i), steam.GetScorerName(i), steam.GetScore(i)));
                }
            }
            m_bEntriesReady = true;
        }

        public override void Tick()
        {
            if (m_iPendingScore > 0)
                PostPendingScore();
        }

        private void PostPendingScore()
        {
            if (Find())
            {
                SteamWorks.Singleton.PostScore(m_iSlot, m_iPendingScore);
                m_iBestPostedScore = m_iPendingScore;
                m_iPendingScore = 0;
            }
        }

        private bool Find()
        {
            SteamWorks steam = SteamWorks.Singleton;
            if (!m_bFound && m_iSlot >= 0 && steam.Initialized)
            {
                steam.FindLeaderboard(m_iSlot, Key);
                m_bFound = steam.LeaderboardsReady();
            }
            return m_bFound;
        }
    }
}
