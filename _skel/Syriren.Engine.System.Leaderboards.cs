using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.System.Leaderboards
{
    public class LeaderboardBase
    {
        public void PostScore(int i_score) { }
        // reading entries (LeaderboardMenu): ask for the best i_iCount entries, read them once ScoresReady
        public void DownloadScores(int i_iCount) { }
        public bool ScoresReady { get { return false; } }
        public int GetScoreCount() { return 0; }
        public int GetScore(int i_iEntry) { return 0; }
        public int GetScorerRank(int i_iEntry) { return 0; }
        public string GetScorerName(int i_iEntry) { return ""; }
    }
    public class LeaderboardManagerBase
    {
        public static LeaderboardManagerBase Singleton { get { return null; } }
        public List<LeaderboardBase> Leaderboards { get { return null; } }
        public string Username { get; set; }
        public void Tick() { }
    }
}
