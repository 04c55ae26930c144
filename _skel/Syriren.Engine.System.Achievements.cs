using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.System.Achievements
{
    public class Achievement
    {
        public delegate bool TestAchivementCallback();
        public string Name { get { return ""; } }
        public string ID { get { return ""; } }
        public TestAchivementCallback Test { get; set; }
        // VARIANT achievement id spellings
        public enum AchievementList { Conqueror, Scoobydoobydoo, IamTheSacredBubbleWrapper, TheCollector }
        public const int ACH_CONTRACT_OF_BLOOD = 0, ACH_CYRUS_THE_SUPER_WIZORB_START = 0, ACH_INONEGULP = 0;
    }
    public class AchievementManager
    {
        public enum AchievementList { InfiniteLoop = 3, Fragile = 12 }   // VARIANT (Ball.cs)
        public static AchievementManager Singleton { get { return null; } }
        public List<Achievement> Achievements { get { return null; } }
        public void Init(int i_stringId) { }
        public void Tick(GameTime i_gameTime) { }
        public void Render() { }
        public void Add(int i_name, int i_desc, int i_points, string i_icon) { }
        public void UnlockAchievement(int i_id) { }
        public void Save(global::System.IO.BinaryWriter i_writer) { }
        public void Load(global::System.IO.BinaryReader i_reader) { }
    }
    /// VARIANT (DaddySlime.cs: UnlockAchievement(AchievementDescriptorIDs.BlowUpDaddySlime) - no cast)
    public static class AchievementDescriptorIDs { public const int BlowUpDaddySlime = 0; }
    /// VARIANT (EyeOfBeholder.cs: (int)AchievementDefine.eID.ONEYESONLY)
    public class AchievementDefine { public enum eID { ONEYESONLY } }
}
