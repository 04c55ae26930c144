using Syriren.Engine.System.Leaderboards;

namespace Syriren.Engine.Steam
{
    /// <summary>
    /// Leaderboards on Steam. The player's name is the Steam persona name when Steam is up.
    /// </summary>
    public class LeaderboardManager : LeaderboardManagerBase
    {
        /// <summary>
        /// Steam knows the game by itself: the application id and secret key (of a web service) are not used.
        /// </summary>
        public void Init(string i_sAppId, string i_sSecretKey)
        {
            UpdateUsername();
        }

        public void Add(Leaderboard i_leaderboard)
        {
            i_leaderboard.Slot = m_leaderboards.Count;
            m_leaderboards.Add(i_leaderboard);
        }

        public override void Tick()
        {
            UpdateUsername();
            base.Tick();
        }

        private void UpdateUsername()
        {
            string sPersona = SteamWorks.Singleton.Username;
            if (!string.IsNullOrEmpty(sPersona))
                Username = sPersona;
        }
    }
}
