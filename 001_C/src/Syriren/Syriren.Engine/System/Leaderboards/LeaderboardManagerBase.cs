using System.Collections.Generic;

namespace Syriren.Engine.System.Leaderboards
{
    /// <summary>
    /// The game's leaderboards. Singleton is the platform manager once one is created (null before).
    /// </summary>
    public class LeaderboardManagerBase
    {
        static LeaderboardManagerBase ms_singleton;

        protected List<LeaderboardBase> m_leaderboards = new List<LeaderboardBase>();
        string m_sUsername = "";

        public LeaderboardManagerBase()
        {
            ms_singleton = this;
        }

        public static LeaderboardManagerBase Singleton
        {
            get { return ms_singleton; }
        }

        public List<LeaderboardBase> Leaderboards
        {
            get { return m_leaderboards; }
        }

        /// <summary>
        /// The player's name on the boards (kept in the save); never null.
        /// </summary>
        public string Username
        {
            get { return m_sUsername; }
            set { m_sUsername = value ?? ""; }
        }

        public virtual void Tick()
        {
            foreach (LeaderboardBase leaderboard in m_leaderboards)
            {
                leaderboard.Tick();
            }
        }
    }
}
