using Syriren.Engine.System.Localisation;

namespace Syriren.Engine.System.Achievements
{
    /// <summary>
    /// One achievement: its name (a string id), its platform id, and an optional test that unlocks it
    /// when it returns true (AchievementManager.Tick asks it every frame while it is locked).
    /// </summary>
    public class Achievement
    {
        public delegate bool TestAchivementCallback();

        int m_iNameStringId;
        string m_sID;
        bool m_bUnlocked;
        TestAchivementCallback m_test;

        public Achievement(int i_iNameStringId, string i_sID)
        {
            m_iNameStringId = i_iNameStringId;
            m_sID = i_sID;
        }

        /// <summary>
        /// The name in the current language.
        /// </summary>
        public string Name
        {
            get { return LocManager.Singleton.GetString(m_iNameStringId); }
        }

        /// <summary>
        /// The achievement's id on the platform (Steam's API name).
        /// </summary>
        public string ID
        {
            get { return m_sID; }
        }

        public TestAchivementCallback Test
        {
            get { return m_test; }
            set { m_test = value; }
        }

        public bool Unlocked
        {
            get { return m_bUnlocked; }
            set { m_bUnlocked = value; }
        }
    }
}
