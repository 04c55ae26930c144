using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Steam
{
    public class Leaderboard : Syriren.Engine.System.Leaderboards.LeaderboardBase
    {
        public Leaderboard(int i_name, string i_key) { }
    }
    public class LeaderboardManager : Syriren.Engine.System.Leaderboards.LeaderboardManagerBase
    {
        public void Init(string i_appId, string i_secret) { }
        public void Add(Leaderboard i_leaderboard) { }
    }
}
