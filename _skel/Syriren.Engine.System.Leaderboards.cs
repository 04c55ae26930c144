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
    }
    public class LeaderboardManagerBase
    {
        public static LeaderboardManagerBase Singleton { get { return null; } }
        public List<LeaderboardBase> Leaderboards { get { return null; } }
        public string Username { get; set; }
        public void Tick() { }
    }
}
