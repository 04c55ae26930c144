/*
 * Gives the game one shared access point to its progress, almost all of it read from and written
 * to a SaveGame object. Coins, keys, magic and lives exist twice, as base values and as world
 * copies, and the InWorld flag decides which copy each property uses. StartWorld copies base into
 * world, EndWorld can copy world back, and StartLevel snapshots magic and keys so ResetLevel can
 * restore them. Per-world best scores live in the save, and beating one posts it to the
 * leaderboards.
 */
using Microsoft.Xna.Framework;
using Syriren.Game.Data;
using Syriren.System.Input;
using Syriren.Engine;
using Syriren.Engine.Save;
using Syriren.Engine.Scene;
using Syriren.Game.Actor;
using Syriren.Game.Controller;
using System.Collections.Generic;
using Syriren.Engine.System.Leaderboards;

namespace Syriren.Game
{
    public class GameInfo
    {
        //All centralized in the savegame. Kept for legacy/... reasons.

        public GameInfo()
        {
            // Every construction registers the new instance, replacing any earlier one as the
            // singleton.
            ms_singleton = this;

            // Ensures Players[0] exists, since StartLevel and the menus read it.
            Players.Add(new PlayerInfo(InputManager.InputType.None)); //One player 'at least' no data setup
        }

        public static GameInfo  Singleton
        {
            get
            {
                // The first access builds a GameInfo, whose constructor stores itself, so later
                // accesses return that same instance.
                if(ms_singleton == null)
                    return new GameInfo();
                return ms_singleton;
            }
        }

        public GameTime GameClock
        {
            get { return m_gameClock; }
            set { m_gameClock = value; }
        }

        public bool InWorld
        {
            get { return Save.m_bInWorld; }
            // Private, so only StartWorld and EndWorld switch between base and world values.
            private set { Save.m_bInWorld = value; }
        }

        public bool OnIntroLevel
        {
            get { return Save.m_bOnIntro; }
            set { Save.m_bOnIntro = value; }
        }

        public bool AmuletCharged
        {
            // Held in memory rather than in the save; ResetLevel sets it back to true.
            get { return m_bAmuletCharged; }
            set { m_bAmuletCharged = value; }
        }

        public bool SeenMayorIntro
        {
            get { return Save.m_bSeenMayorIntro; }
            set { Save.m_bSeenMayorIntro = value; }
        }

        public bool OnSacredChildPath
        {
            get { return Save.m_bOnSacredChildPath; }
            set { Save.m_bOnSacredChildPath = value; }
        }

        public int CurrentWorld
        {
            get
            {
                return Save.m_iCurrentWorld;
            }
            set
            {
                Save.m_iCurrentWorld = value;
            }
        }
        public int CurrentLevel
        {
            get
            {
                return Save.m_iCurrentLevel;
            }
            set
            {
                Save.m_iCurrentLevel = value;
            }
        }
        public float NoDamage
        {
            get { return m_fNoDamageTimer; }
            set { m_fNoDamageTimer = value; }
        }
        public SaveGame Save
        {
            get 
            { 
                return m_save; 
            }
        }
        public bool GameStarted
        {
            get { return m_bGameStarted; }
            set { m_bGameStarted = value; }
        }
        public float Coins 
        {
            get 
            {
                // While in a world this reads and writes the world copy, otherwise the base value.
                // The setter floors at zero, so setting -20 stores 0, and there is no upper limit.
                if (!InWorld)
                {
                    return Save.m_fCoins;
                }
                else
                {
                    return Save.m_fWorldCoins; 
                }
            }
            set 
            {
                if (!InWorld)
                {
                    Save.m_fCoins = value;
                    if (Save.m_fCoins < 0.0f) 
                    {
                        Save.m_fCoins = 0.0f;
                    }
                }
                else
                {
                    Save.m_fWorldCoins = value;
                    if (Save.m_fWorldCoins < 0.0f) 
                    {
                        Save.m_fWorldCoins = 0.0f;
                    }
                }
            }
        }
        public int Keys 
        {
            get
            {
                // Routed like Coins but with no clamping.
                if (!InWorld)
                {
                    return Save.m_iKeys;
                }
                else
                {
                    return Save.m_iWorldKeys; 
                }
            }
            set 
            {
                if (!InWorld)
                {
                    Save.m_iKeys = value;
                }
                else
                {
                    Save.m_iWorldKeys = value;
                }
            }
        
        }
        public float Magic 
        {
            get 
            {
                if (!InWorld)
                {
                    return Save.m_fMagic;
                }
                else
                {
                    return Save.m_fWorldMagic; 
                }
            }
            set 
            {
                if (!InWorld)
                {
                    // Clamped to 0..100 in either copy, so setting 130 stores 100.
                    Save.m_fMagic = MathHelper.Clamp(value, 0, 100);
                }
                else
                {
                    Save.m_fWorldMagic = MathHelper.Clamp(value, 0, 100);
                }
            }
        
        }
        public bool HasMultiball
        {
            get { return Save.m_bHasMultiball; }
            set { Save.m_bHasMultiball = value; }
        }
        public bool HasLongWand
        {
            get { return Save.m_bHasLongWand; }
            set { Save.m_bHasLongWand = value; }
        }
        public bool HasMagnet
        {
            get { return Save.m_bHasMagnet; }
            set { Save.m_bHasMagnet = value; }
        }
        public bool HasStrongball
        {
            get { return Save.m_bHasStrongball; }
            set { Save.m_bHasStrongball = value; }
        }
        public bool HasSlowBall
        {
            get { return Save.m_bHasSlowBall; }
            set { Save.m_bHasSlowBall = value; }
        }
        public int RampartHP
        {
            get { return Save.m_iRampartHP; }
            set { Save.m_iRampartHP = value; }
        }
        public int Lives
        {
            get 
            {
                // Routed by InWorld like Coins, with no clamping.
                if (!InWorld)
                {
                    return Save.m_iLives;
                }
                else
                {
                    return Save.m_iWorldLives; 
                }
            }
            set 
            {
                if (!InWorld)
                {
                    Save.m_iLives = value;
                }
                else
                {
                    Save.m_iWorldLives = value; 
                }
            }
        }
        public int Continues
        {
            get { return Save.m_iNbContinues; }
            set { Save.m_iNbContinues = value; }
        }
        public float Score
        {
            get { return Save.m_fScore; }
            set { Save.m_fScore = value; }
        }
        public float WorldScore
        {
            get { return Save.m_fWorldScore; }
            set { Save.m_fWorldScore = value; }
        }
        public float TotalWorldScore
        {
            // World score so far plus the score of the current level.
            get { return WorldScore + Score; }
        }
        /// <summary>
        /// Sums every entry of m_iScores and adds 5000 when the big star is owned. For example,
        /// scores {0, 1200, 800} with the big star give 7000.
        /// </summary>
        public float TotalGameScore
        {
            get 
            {
                float l_fScore = 0;
                for (int i = 0; i < Save.m_iScores.Length; i++)
                {
                    l_fScore += Save.m_iScores[i];
                }
                if (Save.m_bBigStar)
                {
                    l_fScore += BonusData.BIGSTAR_BONUS_POINTS;
                }
                return l_fScore;
            }
        }
        public int MoneySpentInWorld
        {
            get { return Save.m_iMoneySpentInWorld; }
            set { Save.m_iMoneySpentInWorld = value; }
        }
        public int BallsLostInWorld
        {
            get { return Save.m_iBallsLostInWorld; }
            set { Save.m_iBallsLostInWorld = value; }
        }
        public int BallsLostInLevel
        {
            get { return Save.m_iBallsLostInLevel; }
            set { Save.m_iBallsLostInLevel = value; }
        }
        public int PickupsLostInLevel
        {
            get { return Save.m_iPickupsLostInLevel; }
            set { Save.m_iPickupsLostInLevel = value; }
        }
        public bool EndSequence
        {
            get { return m_bEndSequence; }
            set { m_bEndSequence = value; }
        }
        public bool ShowDebugInfo
        {
            get { return m_bShowDebugInfo; }
            set { m_bShowDebugInfo = value; }
        }
        public enum DifficultyLevels
        {
            Easy,
            Normal,
            Hard,
            Count,
        }
        /// <summary>
        /// Starting lives indexed by Save.m_difficulty: 5 for Easy, 3 for Normal, 2 for Hard; Count
        /// has no entry.
        /// </summary>
        public static readonly int[] GAMEINFO_NB_LIVES = { 5, 3, 2 };

        public const int GAMEINFO_MAX_NB_PLAYERS = 4;
        /// <summary>
        /// Pairs an input type with a PlayerController built from that same type.
        /// </summary>
        public class PlayerInfo
        {
            public PlayerInfo(InputManager.InputType i_inputType)
            {
                m_inputType = i_inputType;
                m_controller = new PlayerController(m_inputType);
            }

            public PlayerController m_controller;
            public InputManager.InputType m_inputType;
        }

        public List<PlayerInfo> Players
        {
            get { return m_playerInfo; }
        }

        public GameObject2d Player
        {
            // Returns the first Paddle in the active scene's object list, or null when there is no
            // active scene or no paddle.
            get
            {
                if (Scene2d.Active != null)
                {
                    foreach (Syriren.Engine.Graphics.Playfield.GameObjectLayer.GameObjectData l_data in Scene2d.Active.GameObject2dList)
                    {
                        if (l_data.m_gameObject is Paddle)
                        {
                            return l_data.m_gameObject;
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Clears per-level counters and flags, and restores magic and keys from the snapshot
        /// StartLevel took. These go through the routed setters, so inside a world they write the
        /// world copies.
        /// </summary>
        public void ResetLevel()
        {
            this.EndSequence = false;
            m_bAmuletCharged = true;
            NoDamage = 0.0f;
            m_bGameStarted = false;
            Score = 0;
            PickupsLostInLevel = 0;
            BallsLostInLevel = 0;
            Magic = Save.m_fBeforeLevelMagic;
            Keys = Save.m_iBeforeLevelKeys;
        }

        public void ResetLives()
        {
            // Only raises lives, never lowers them. On Normal, 1 life becomes 3, while 4 lives
            // stay 4.
            int l_numberOfLives = GAMEINFO_NB_LIVES[Save.m_difficulty];
            if (l_numberOfLives > Lives)
            {
                Lives = l_numberOfLives;
            }
        }

        public void StartWorld()
        {
            // Does nothing if a world is already running.
            if (!InWorld)
            {
                CurrentLevel = 0;
                OnSacredChildPath = false;
                WorldScore = 0;
                MoneySpentInWorld = 0;
                BallsLostInWorld = 0;
                // InWorld is set before the copies below, so each routed setter writes the world
                // field from its base counterpart; for example, Lives = Save.m_iLives fills
                // m_iWorldLives.
                InWorld = true;
                Lives = Save.m_iLives;
                Coins = Save.m_fCoins;
                Keys = Save.m_iKeys;
                Magic = Save.m_fMagic;
                Lives = Save.m_iLives;
                Continues = 3;

                // StartLevel snapshots the fresh world values and saves, ResetLevel restores those
                // same values and clears level counters, and ResetLives tops up world lives to the
                // difficulty minimum.
                StartLevel();
                ResetLevel();
                ResetLives();
            }
        }

        public void StartLevel()
        {
            // Snapshot read back by ResetLevel; taken through the routed getters, so inside a
            // world it captures the world copies.
            Save.m_fBeforeLevelMagic = Magic;
            Save.m_iBeforeLevelKeys = Keys;

            // Requests a save for the player index of the first player's controller.
            SaveSystemBase.Singleton.RequestSave(Save, this.Players[0].m_controller.GetPlayerIndex()); //Automatic save
        }

        public void EndWorld(bool i_bSaveScore, bool i_bKeepPickups)
        {
            if (InWorld)
            {
                // InWorld is cleared first, so the assignments below write the base fields from
                // the world copies. Without i_bKeepPickups the base values from before the world
                // stay as they were.
                InWorld = false;
                if (i_bKeepPickups)
                {
                    Lives = Save.m_iWorldLives;
                    Magic = Save.m_fWorldMagic;
                    Keys = Save.m_iWorldKeys;
                    Coins = Save.m_fWorldCoins;
                }
                if (i_bSaveScore)
                {
                    UpdateWorldScore();
                }
            }
        }

        public void IncrementBallsLost()
        {
            // Counts against both the level and the world totals.
            BallsLostInLevel++;
            BallsLostInWorld++;
        }

        public void IncrementPickupsLost()
        {
            // Expects an active scene; losses on bonus levels are not counted.
            if (Scene2d.Active.TypeOfLevel != (int)Scene2d.LevelType.Bonus)
            {
                PickupsLostInLevel++;
            }
        }

        public void BuildRampart()
        {
            // Always restores the rampart to 3 HP.
            RampartHP = 3;
        }

        public int GetHighScore()
        {
            // World 0, the intro level and the sacred child path have no stored high score, so 0
            // is returned.
            if ((CurrentWorld == 0) || (OnIntroLevel) || (OnSacredChildPath))
            {
                return 0;
            }
            return Save.m_iScores[CurrentWorld];
        }

        private void UpdateWorldScore()
        {
            // World 0 never records a score.
            if (CurrentWorld != 0)
            {
                // Only a new best is stored, truncated to int. For example, in world 2 with a best
                // of 900 and a WorldScore of 1500.7, the code stores 1500 and posts it to
                // leaderboard 1.
                if (WorldScore > Save.m_iScores[CurrentWorld])
                {
                    Save.m_iScores[CurrentWorld] = (int)WorldScore;
                    LeaderboardManagerBase l_leaderboardNormal = LeaderboardManagerBase.Singleton;
                    // With no leaderboard manager, the new best is still kept in the save.
                    if (l_leaderboardNormal != null)
                    {
                        l_leaderboardNormal.Leaderboards[CurrentWorld - 1].PostScore((int)WorldScore);
                        // Leaderboard 5 gets the total over all worlds, which already includes the
                        // best just stored.
                        l_leaderboardNormal.Leaderboards[5].PostScore((int)TotalGameScore);
                    }
                }
            }
        }

        public bool AchievementReachedFilthyRich()
        {
            // Coins is routed, so inside a world this checks the world copy.
            return (Coins >= AchievementsData.ACHIEVEMENT_FILTHYRICH_AMOUNT);
        }

        private static GameInfo ms_singleton = null;

        private bool m_bShowDebugInfo = false;
        private GameTime m_gameClock;
        private bool m_bAmuletCharged = true;
        private bool m_bGameStarted = false;
        private bool m_bEndSequence = false;
        private float m_fNoDamageTimer = 0.0f;

        private SaveGame m_save = new SaveGame();

        private List<PlayerInfo> m_playerInfo = new List<PlayerInfo>();
    }
}
