/*
 * Managed wrapper over a native Steam helper library, exposed as a lazily created singleton. Init
 * must succeed before most calls do real work. Most public members first check the initialized
 * flag and that Steam is running; otherwise they return false, 0, an empty string or null without
 * calling into the library. Tick should run each frame: it pumps native callbacks and, while still
 * uninitialized, retries Init every 15 seconds. Strings come back as native ANSI pointers copied
 * with PtrToStringAnsi, and cloud files pass through temporary unmanaged buffers.
 */
using System;
using System.Runtime.InteropServices;
using Syriren.Engine.System.Achievements;
using Microsoft.Xna.Framework;
using Syriren.System.Utilities;

namespace Syriren.Engine.Steam
{
    public class SteamWorks
    {
        /// <summary>
        /// Where the return is marked I1, the native bool is read as one byte rather than the
        /// default four-byte Windows BOOL.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteam_Init();

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        static extern void SyrirenSteam_Shutdown();

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteam_IsSteamRunning();

        /// <summary>
        /// IntPtr results are native ANSI strings; the public wrappers turn them into managed
        /// strings with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SyrirenSteamFriend_GetPersonaName();

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        static extern UInt32 SyrirenSteamUtils_GetAppID();

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteamStats_StatsReady();

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        static extern void SyrirenSteamStats_RequestStats();
        
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool SyrirenSteamStats_SetAchievement(string l_achievementName);
        
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteamStats_AchievementDone(string l_achievementName);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SyrirenSteamStat_GetAchievementDescription(string l_achievementName);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SyrirenSteamStat_GetAchievementName(string l_achievementName);

        /// <summary>
        /// The leaderboard-ready and find-leaderboard entry points carry a different prefix from
        /// the rest, and the names must match the DLL's exports exactly.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool ParsiSteamStats_LeaderboardsReady();

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void ParsiSteamStats_FindLeaderboard(int i_leaderboardID, string l_leaderboardName);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteamStats_DownloadScores(int i_leaderboardID, int i_fetchType, int i_minRange, int i_maxRange);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void SyrirenSteamStats_PostScore(int i_leaderboardID, int l_score);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SyrirenSteamStats_GetScoreCount();

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SyrirenSteamStats_GetScore(int i_iScoreID);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SyrirenSteamStats_GetScorerRank(int i_iScoreID);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SyrirenSteamStats_GetScorerName(int i_iScoreID);

        /// <summary>
        /// Write takes an unmanaged buffer and its byte count. Read fills the buffer it is given
        /// and returns a count that CloudLoad compares with the file size.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteamCS_Write(string i_filename, IntPtr i_data, int l_dataSize);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SyrirenSteamCS_Read(string i_filename, IntPtr i_data, int l_dataSize);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SyrirenSteamCS_FileSize(string i_filename);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SyrirenSteamCS_FileExists(string i_filename);


        /// <summary>
        /// Values are passed to the native download call as ints, so the order 0, 1, 2 is part of
        /// the contract with the library.
        /// </summary>
        public enum FetchType
        {
            Global = 0,
            AroundUsers,
            Friends
        }

        [DllImport("SyrirenSteam.dll", CharSet = CharSet.Auto)]
        static extern void SyrirenSteam_RunCallbacks();

        /// <summary>
        /// Seconds between Init retries while Steam is not initialized.
        /// </summary>
        const float STEAM_REFRESH_INIT_DELAY = 15.0f;
        const string SYRIREN_STEAM_DLL = "SyrirenSteam.dll";
        static SteamWorks ms_singleton;
        /// <summary>
        /// Counts down only while uninitialized, and starts full, so the first retry comes a whole
        /// delay after ticking begins rather than at once.
        /// </summary>
        float m_fInitTimer = STEAM_REFRESH_INIT_DELAY;

        /// <summary>
        /// Once true it is cached; while false, every read of StatsReady asks the library again.
        /// </summary>
        bool m_bStatsReady;
        bool m_bInitialized;
        
        /// <summary>
        /// Private constructor that stores itself in ms_singleton, which is why the Singleton
        /// getter can discard the result of new.
        /// </summary>
        SteamWorks()
        {
            ms_singleton = this;
        }

        public static SteamWorks Singleton
        {
            get
            {
                if (ms_singleton == null)
                    new SteamWorks();
                return(ms_singleton);
            }
        }
        
        public string Username
        {
            get
            {
                // An unavailable Steam yields an empty string, which callers cannot tell apart
                // from a blank name.
                if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
                {
                    IntPtr ptrName = SyrirenSteamFriend_GetPersonaName();
                    return (Marshal.PtrToStringAnsi(ptrName));
                }
                return ("");
            }
        }

        public UInt32 AppID
        {
            get
            {
                // Calls the library directly, without the initialized and running checks used by
                // the other queries.
                return (SyrirenSteamUtils_GetAppID());
            }
        }

        public bool Initialized { get { return m_bInitialized; } }

        public bool StatsReady
        {
            get
            {
                if (m_bStatsReady == false)
                    m_bStatsReady = SyrirenSteamStats_StatsReady();
                return (m_bStatsReady);
            }
        }
        
        
        public void Init()
        {
            // Once Init has succeeded, later calls do nothing; after a failure, each call tries
            // again.
            if (m_bInitialized == false)
            {
                m_bInitialized = SyrirenSteam_Init();
            }
        }

        public void Uninit()
        {
            // Shutdown is called whether or not Init succeeded, and the initialized flag is left
            // as it is.
            SyrirenSteam_Shutdown();
        }

        public void Tick(GameTime i_gameTime)
        {
            // Callbacks are pumped every frame, even before initialization has succeeded.
            SyrirenSteam_RunCallbacks();
            if (this.Initialized == false)
            {
                // For example, at 60 ticks a second the timer reaches zero after about 900 ticks.
                // Init is then tried and the timer is refilled whether or not it worked.
                m_fInitTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fInitTimer <= 0.0f)
                {
                    Init();
                    m_fInitTimer = STEAM_REFRESH_INIT_DELAY;
                }
            }

        }
        public void InitAchievements()
        {
            // Only asks the library for stats; StatsReady later polls whether they have arrived.
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                SyrirenSteamStats_RequestStats();
            }
        }

        public bool GetAchievementDone(string l_achievementName)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (false);

            return SyrirenSteamStats_AchievementDone(l_achievementName);
        }

        public void SetAchievement(string l_achievementName)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                SyrirenSteamStats_SetAchievement(l_achievementName);
            }
        }

        public string GetAchievementName(string l_achievementName)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
               IntPtr ptrName = SyrirenSteamStat_GetAchievementName(l_achievementName);
               return (Marshal.PtrToStringAnsi(ptrName));
            }
            return ("");
        }

        public string GetAchievementDescription(string l_achievementName)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
               IntPtr ptrName = SyrirenSteamStat_GetAchievementDescription(l_achievementName);
               return (Marshal.PtrToStringAnsi(ptrName));
            }
            return ("");
        }

        #region Debug
        
        /// <summary>
        /// Prints one line per achievement known to AchievementManager in the form Name[Steam name]
        /// Desc:description - Unlocked or Locked.
        /// </summary>
        public void DebugAchievements()
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                foreach (Achievement achievement in AchievementManager.Singleton.Achievements)
                {
                    Console.WriteLine(string.Format("{0}[{1}] Desc:{2} - {3}", achievement.Name, Singleton.GetAchievementName(achievement.ID), Singleton.GetAchievementDescription(achievement.ID), Singleton.GetAchievementDone(achievement.ID) ? "Unlocked" : "Locked"));
                }
            }
        }
        #endregion

        #region Leaderboards

        public bool LeaderboardsReady()
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (false);
            return ParsiSteamStats_LeaderboardsReady();
        }

        public void FindLeaderboard(int i_leaderboardID, string i_sLeaderboardName)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                ParsiSteamStats_FindLeaderboard(i_leaderboardID, i_sLeaderboardName);
            }
        }

        public void DownloadScores(int i_leaderboardID, FetchType i_fetchType, int i_minRange, int i_maxRange)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                // The enum is cast to its int value, and a false result is passed to
                // Trace.WriteLine without being reported to the caller.
                bool bSucceeded = SyrirenSteamStats_DownloadScores(i_leaderboardID, (int)i_fetchType,i_minRange,i_maxRange);
                if(bSucceeded == false)
                    Syriren.System.Utilities.Trace.WriteLine("Invalid leaderboard");
            }
        }

        public void PostScore(int i_leaderboardID, int i_score)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return;

            SyrirenSteamStats_PostScore(i_leaderboardID, i_score);
        }

        public int GetScoreCount()
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (0);

            return (SyrirenSteamStats_GetScoreCount());
        }

        public int GetScore(int i_iScoreID)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (0);

            return (SyrirenSteamStats_GetScore(i_iScoreID));
        }

        public int GetScorerRank(int i_iScoreID)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (0);

            return (SyrirenSteamStats_GetScorerRank(i_iScoreID));
        }

        public string GetScorerName(int i_iScoreID)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                IntPtr ptrName = SyrirenSteamStats_GetScorerName(i_iScoreID);
                return (Marshal.PtrToStringAnsi(ptrName));
            }
            return ("");
        }
        #endregion

        #region Steam Cloud

        public bool CloudFileExists(string i_sFilename)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (false);

            return (SyrirenSteamCS_FileExists(i_sFilename));
        }

        public int CloudFileSize(string i_sFilename)
        {
            if (!m_bInitialized || SyrirenSteam_IsSteamRunning() == false)
                return (0);
            
            return (SyrirenSteamCS_FileSize(i_sFilename));
        }

        public bool CloudSave(string i_sFilename, byte[] i_save)
        {
            if (m_bInitialized == true && SyrirenSteam_IsSteamRunning() == true)
            {
                // The managed bytes are copied into an unmanaged block for the native write, and
                // the block is freed once the write returns.
                IntPtr ptrSave = Marshal.AllocHGlobal(i_save.Length);
                Marshal.Copy(i_save, 0, ptrSave,i_save.Length);
                bool bReturn = SyrirenSteamCS_Write(i_sFilename, ptrSave, i_save.Length);
                Marshal.FreeHGlobal(ptrSave);
                return bReturn;
            }

            return(false);
        }

        public byte[] CloudLoad(string i_sFilename)
        {
            // CloudFileExists also checks the initialized and running state, so an unavailable
            // Steam leads straight to null.
            if (CloudFileExists(i_sFilename) == true)
            {
                int iFileSize =  CloudFileSize(i_sFilename);
                byte[] dataBlock = new byte[iFileSize];
                IntPtr ptrSave = Marshal.AllocHGlobal(iFileSize);
                // Copies into the managed array only when the native read returns exactly the file
                // size; any other count yields null. A zero-byte file gives an empty array.
                if (SyrirenSteamCS_Read(i_sFilename, ptrSave, iFileSize) == iFileSize)
                    Marshal.Copy(ptrSave, dataBlock, 0, iFileSize);
                else
                    dataBlock = null;
                Marshal.FreeHGlobal(ptrSave);
                return (dataBlock);
            }
            else
                return null;
        }
        #endregion
    }
}
