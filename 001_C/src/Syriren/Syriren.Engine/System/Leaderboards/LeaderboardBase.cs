using System.Collections.Generic;
using Syriren.Engine.System.Localisation;

namespace Syriren.Engine.System.Leaderboards
{
    /// <summary>
    /// A leaderboard: a title (string id), a key (its name on the platform), scores posted to it, and the
    /// entries read back for a rankings screen (RequestEntries, then Entries once EntriesReady).
    /// </summary>
    public abstract class LeaderboardBase
    {
        int m_iNameStringId;
        string m_sKey;
        protected List<LeaderboardEntry> m_entries = new List<LeaderboardEntry>();
        protected bool m_bEntriesReady;

        protected LeaderboardBase(int i_iNameStringId, string i_sKey)
        {
            m_iNameStringId = i_iNameStringId;
            m_sKey = i_sKey;
        }

        /// <summary>
        /// The title in the current language.
        /// </summary>
        public string Name
        {
            get { return LocManager.Singleton.GetString(m_iNameStringId); }
        }

        public string Key
        {
            get { return m_sKey; }
        }

        /// <summary>
        /// The entries read by the last RequestEntries, best first.
        /// </summary>
        public List<LeaderboardEntry> Entries
        {
            get { return m_entries; }
        }

        public bool EntriesReady
        {
            get { return m_bEntriesReady; }
        }

        public abstract void PostScore(int i_iScore);

        /// <summary>
        /// Asks for the entries ranked i_iFirstRank to i_iLastRank (1-based, inclusive).
        /// </summary>
        public abstract void RequestEntries(int i_iFirstRank, int i_iLastRank);

        public virtual void Tick()
        {
        }
    }
}
