using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Syriren.Engine.Graphics;
using Syriren.Engine.Steam;
using Syriren.Engine.System.Localisation;

namespace Syriren.Engine.System.Achievements
{
    /// <summary>
    /// The achievements, indexed in the order they are added. An achievement unlocks once: it is sent to
    /// Steam and announced by a toast (title string + achievement name) drawn over the game for a few seconds.
    /// The unlocked flags are kept in the game's save (Save/Load).
    /// </summary>
    public class AchievementManager
    {
        private const float ACHIEVEMENT_TOAST_DURATION = 3.0f;       // in seconds, slides included
        private const float ACHIEVEMENT_TOAST_SLIDE_DURATION = 0.25f; // in seconds
        private const int ACHIEVEMENT_TOAST_FONT = 0;
        private static readonly Vector2 ACHIEVEMENT_TOAST_MARGIN = new Vector2(4.0f, 4.0f);
        private static readonly Vector2 ACHIEVEMENT_TOAST_PADDING = new Vector2(4.0f, 3.0f);
        private static readonly Color ACHIEVEMENT_TOAST_BACK_COLOR = new Color(0, 0, 0, 220);
        private static readonly Color ACHIEVEMENT_TOAST_BORDER_COLOR = new Color(253, 255, 166);
        private static readonly Color ACHIEVEMENT_TOAST_TITLE_COLOR = new Color(253, 255, 166);
        private static readonly Color ACHIEVEMENT_TOAST_NAME_COLOR = Color.White;

        static AchievementManager ms_singleton;

        List<Achievement> m_achievements = new List<Achievement>();
        Queue<Achievement> m_toasts = new Queue<Achievement>();
        float m_fToastTimer;
        int m_iTitleStringId = -1;

        AchievementManager()
        {
            ms_singleton = this;
        }

        public static AchievementManager Singleton
        {
            get
            {
                if (ms_singleton == null)
                    new AchievementManager();
                return ms_singleton;
            }
        }

        public List<Achievement> Achievements
        {
            get { return m_achievements; }
        }

        /// <summary>
        /// i_iTitleStringId: the string id of the toast's title ("Achievement unlocked").
        /// </summary>
        public void Init(int i_iTitleStringId)
        {
            m_iTitleStringId = i_iTitleStringId;
            SteamWorks.Singleton.InitAchievements();
        }

        /// <summary>
        /// Adds the next achievement; the icon name is its platform id.
        /// </summary>
        public void Add(int i_iNameStringId, int i_iDescriptionStringId, int i_iPoints, string i_sIcon)
        {
            m_achievements.Add(new Achievement(i_iNameStringId, i_sIcon));
        }

        public void UnlockAchievement(int i_iAchievement)
        {
            if (i_iAchievement < 0 || i_iAchievement >= m_achievements.Count)
                return;

            Achievement achievement = m_achievements[i_iAchievement];
            if (achievement.Unlocked)
                return;

            achievement.Unlocked = true;
            SteamWorks.Singleton.SetAchievement(achievement.ID);
            m_toasts.Enqueue(achievement);
        }

        public void Tick(GameTime i_gameTime)
        {
            RunTests();

            if (m_toasts.Count > 0)
            {
                m_fToastTimer += (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fToastTimer >= ACHIEVEMENT_TOAST_DURATION)
                {
                    m_toasts.Dequeue();
                    m_fToastTimer = 0.0f;
                }
            }
        }

        /// <summary>
        /// Unlocks the locked achievements whose test now passes.
        /// </summary>
        private void RunTests()
        {
            for (int i = 0; i < m_achievements.Count; i++)
            {
                Achievement achievement = m_achievements[i];
                if (!achievement.Unlocked && achievement.Test != null && achievement.Test())
                {
                    UnlockAchievement(i);
                }
            }
        }

        /// <summary>
        /// Draws the current toast in the top right corner of the screen, over everything.
        /// </summary>
        public void Render()
        {
            if (m_toasts.Count == 0)
                return;

            Renderer renderer = Renderer.Singleton;
            string title = m_iTitleStringId >= 0 ? LocManager.Singleton.GetString(m_iTitleStringId) : "";
            string name = m_toasts.Peek().Name;

            Vector2 titleSize = renderer.MeasureString(ACHIEVEMENT_TOAST_FONT, title);
            Vector2 nameSize = renderer.MeasureString(ACHIEVEMENT_TOAST_FONT, name);
            int width = (int)(MathHelper.Max(titleSize.X, nameSize.X) + 2 * ACHIEVEMENT_TOAST_PADDING.X);
            int height = (int)(titleSize.Y + nameSize.Y + 2 * ACHIEVEMENT_TOAST_PADDING.Y);

            // slides down from the top edge, then back up
            float slide = MathHelper.Min(m_fToastTimer, ACHIEVEMENT_TOAST_DURATION - m_fToastTimer) / ACHIEVEMENT_TOAST_SLIDE_DURATION;
            slide = MathHelper.Clamp(slide, 0.0f, 1.0f);
            Vector2 pos = new Vector2(renderer.ScreenSize.X - width - ACHIEVEMENT_TOAST_MARGIN.X,
                                      ACHIEVEMENT_TOAST_MARGIN.Y - (1.0f - slide) * (height + ACHIEVEMENT_TOAST_MARGIN.Y));
            Rectangle box = new Rectangle((int)pos.X, (int)pos.Y, width, height);

            Vector2 previousOffset = renderer.Offset;
            renderer.End();
            renderer.Begin(false, Vector2.Zero);
            renderer.Offset = Vector2.Zero;

            renderer.DrawBox(box, ACHIEVEMENT_TOAST_BACK_COLOR);
            renderer.DrawRectangle(box, ACHIEVEMENT_TOAST_BORDER_COLOR);
            Vector2 textPos = pos + ACHIEVEMENT_TOAST_PADDING;
            renderer.DrawText(ACHIEVEMENT_TOAST_FONT, textPos, title, ACHIEVEMENT_TOAST_TITLE_COLOR);
            textPos.Y += titleSize.Y;
            renderer.DrawText(ACHIEVEMENT_TOAST_FONT, textPos, name, ACHIEVEMENT_TOAST_NAME_COLOR);

            renderer.Offset = previousOffset;
        }

        /// <summary>
        /// Writes the unlocked flags: their count, then one bool per achievement. The tests run first, so
        /// a save written in the frame that met a condition (e.g. coins given, then saved) keeps it.
        /// </summary>
        public void Save(BinaryWriter i_writer)
        {
            RunTests();

            i_writer.Write(m_achievements.Count);
            foreach (Achievement achievement in m_achievements)
            {
                i_writer.Write(achievement.Unlocked);
            }
        }

        /// <summary>
        /// Reads what Save wrote. An achievement unlocked in the save is unlocked (silently, and sent to
        /// Steam again); one already unlocked stays unlocked.
        /// </summary>
        public void Load(BinaryReader i_reader)
        {
            int count = i_reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                bool bUnlocked = i_reader.ReadBoolean();
                if (bUnlocked && i < m_achievements.Count && !m_achievements[i].Unlocked)
                {
                    m_achievements[i].Unlocked = true;
                    SteamWorks.Singleton.SetAchievement(m_achievements[i].ID);
                }
            }
        }
    }
}
