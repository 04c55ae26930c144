using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Data
{
    public static class SFXHeader
    {
        public static string[] Sounds;
    }
    public static class LeaderboardData
    {
        public struct LeaderboardInfo { public int m_iName; public string m_sKey; }
        public static LeaderboardInfo[] LEADERBOARDINFO;
    }
}
