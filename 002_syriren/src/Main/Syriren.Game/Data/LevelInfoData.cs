/*
 * Builds a static table of worlds indexed by GameWorld, each holding a music key, a score
 * threshold, a main level path and an optional sacred path. PlayLevelMusic picks a track from the
 * active scene's level type and the GameInfo state. GotoLevel reads GameInfo.CurrentWorld and
 * CurrentLevel, which callers must set first. It then either switches to the scene under
 * BaseLevelFolder or, once an index runs past the end of a path, closes the world, updates and
 * saves progress, and switches to the world map, the village or the ending.
 */
namespace Syriren.Game.Data
{
    using Syriren.Engine.Context;
    using Syriren.Engine.Scene;
    using Syriren.Engine.Audio;
    using Syriren.Game.Menu;
    using Syriren.Engine.Save;
    using Microsoft.Xna.Framework;

    public class LevelInfoData
    {
        #region Constants
        /// <summary>
        /// Music volume factor applied in village interiors, a quarter of full volume;
        /// PlayLevelMusic starts no new track on that branch, so the current one keeps playing
        /// quieter.
        /// </summary>
        private const float INTERIOR_VOLUME_DIM = 0.25f;
        /// <summary>
        /// Prefix joined to every LevelPath and to IntroLevel; for example "World1\\Begin" becomes
        /// "2d\\Level\\Scene2d\\World1\\Begin".
        /// </summary>
        private const string BaseLevelFolder = "2d\\Level\\Scene2d\\";
        /// <summary>
        /// Scene name used when GameInfo.OnIntroLevel is set; it is resolved under BaseLevelFolder
        /// like any level path.
        /// </summary>
        private const string IntroLevel = "Intro";
        #endregion
        #region Nested Classes
        /// <summary>
        /// One entry per world in Worlds, indexed by (int)GameWorld.
        /// </summary>
        public struct WorldInfo
        {
            public int Name;
            /// <summary>
            /// Bare track name; PlayLevelMusic prefixes "Audio\\Music\\" before playing it.
            /// </summary>
            public string MusicPath;
            /// <summary>
            /// Endings.GotAllStars compares the saved score of this world against this value;
            /// Village uses 0, so any non-negative score meets it.
            /// </summary>
            public int GoodScore;
            /// <summary>
            /// Main path in play order, indexed by GameInfo.CurrentLevel; when GotoLevel sees an
            /// index equal to Length, it ends the world instead of loading a scene.
            /// </summary>
            public LevelInfo[] Levels;
            /// <summary>
            /// Alternate path played while GameInfo.OnSacredChildPath is set; it is null for
            /// Village and Clover.
            /// </summary>
            public LevelInfo[] SacredLevels;
            public WorldInfo(int i_iName, string i_musicPath, int i_goodScore, LevelInfo[] i_levels, LevelInfo[] i_sacredLevels)
            {
                Name = i_iName;
                MusicPath = i_musicPath;
                GoodScore = i_goodScore;
                Levels = i_levels;
                SacredLevels = i_sacredLevels;
            }
        }

        /// <summary>
        /// Relative scene path; GotoLevel prefixes it with BaseLevelFolder before switching
        /// context.
        /// </summary>
        public struct LevelInfo
        {
            public string LevelPath;
            public LevelInfo(string i_levelPath)
            {
                LevelPath = i_levelPath;
            }
        }

        /// <summary>
        /// Values index Worlds directly, so the order matters: unlocking advances
        /// Save.m_iUnlockedWorld by one step through this list, and the last real entry,
        /// Netherworld, leads to the ending instead of the world map.
        /// </summary>
        public enum GameWorld
        {
            Village,
            Clover,
            SlimeForest,
            RottenMines,
            CursedCastle,
            Netherworld,
            Count
        }
        #endregion
        #region Datas
        /// <summary>
        /// Filled once by the static constructor, which the runtime runs before any member of this
        /// class is first used.
        /// </summary>
        public static readonly WorldInfo[] Worlds;
        #endregion

        /// <summary>
        /// Village gets a single level; every other world gets a 13-level main path ending in a
        /// boss. SlimeForest through Netherworld also get a 4-level sacred path ending in an
        /// EvilGuard level.
        /// </summary>
        static LevelInfoData()
        {
            // Sized by GameWorld.Count, which is 6; each index from 0 to 5 is assigned below.
            Worlds = new WorldInfo[(int)GameWorld.Count];
            // Village is world 0; GotoLevel sends the player back to its only level, "Village",
            // when a sacred path is finished.
            Worlds[(int)GameWorld.Village] = new WorldInfo(175,
                                                           "BGM_Village",
                                                           0,
                                                           new LevelInfo[] { new LevelInfo("Village") },
                                                           null);
            // The boss level sits at index 12, so CurrentLevel 13 equals Levels.Length, and
            // GotoLevel then ends the world.
            Worlds[(int)GameWorld.Clover] = new WorldInfo(176,
                                                     "BGM_CloverVillage",
                                                     1500,
                                                     new LevelInfo[] { new LevelInfo("World1\\Tutorial1"),
                                                                       new LevelInfo("World1\\Tutorial2"),
                                                                       new LevelInfo("World1\\Begin"),
                                                                       new LevelInfo("World1\\Alleys"),
                                                                       new LevelInfo("World1\\Concrete"),
                                                                       new LevelInfo("World1\\clover04"),
                                                                       new LevelInfo("World1\\WolfCage"),
                                                                       new LevelInfo("World1\\Downtown"),
                                                                       new LevelInfo("World1\\clover02"),
                                                                       new LevelInfo("World1\\clover01"),
                                                                       new LevelInfo("World1\\Level11"),
                                                                       new LevelInfo("World1\\Biggies"),
                                                                       new LevelInfo("World1\\BossClover")},
                                                     null);
            // The sacred list has 4 entries, so on that path CurrentLevel 3 (EvilGuardForest) gets
            // boss music in PlayLevelMusic, and CurrentLevel 4 returns the player to the village.
            Worlds[(int)GameWorld.SlimeForest] = new WorldInfo(177,
                                                                 "BGM_Forest",
                                                                 1500,
                                                                 new LevelInfo[] { new LevelInfo("World2\\ClassicWoods"),
                                                                                   new LevelInfo("World2\\SlimeFest"),
                                                                                   new LevelInfo("World2\\forest03"),
                                                                                   new LevelInfo("World2\\Corners"),
                                                                                   new LevelInfo("World2\\CursedWoods"),
                                                                                   new LevelInfo("World2\\PacSlime"),
                                                                                   new LevelInfo("World2\\forest04"),
                                                                                   new LevelInfo("World2\\Passage"),
                                                                                   new LevelInfo("World2\\ShelfForest"),
                                                                                   new LevelInfo("World2\\Nests"),
                                                                                   new LevelInfo("World2\\FairyHideout"),
                                                                                   new LevelInfo("World2\\Ruins"),
                                                                                   new LevelInfo("World2\\BossForest")},
                                                                 new LevelInfo[] { new LevelInfo("World2\\Fish"),
                                                                                  new LevelInfo("World2\\forest02"),
                                                                                  new LevelInfo("World2\\forest05"),
                                                                                  new LevelInfo("World2\\EvilGuardForest")});
            Worlds[(int)GameWorld.RottenMines] = new WorldInfo(178,
                                                                 "BGM_Mines",
                                                                 1500,
                                                                 new LevelInfo[] { new LevelInfo("World3\\EyeballAlone"),
                                                                                   new LevelInfo("World3\\ChestVault"),
                                                                                   new LevelInfo("World3\\CluClu"),
                                                                                   new LevelInfo("World3\\Clown"),
                                                                                   new LevelInfo("World3\\mine04"),
                                                                                   new LevelInfo("World3\\FireShrine"),
                                                                                   new LevelInfo("World3\\mine06"),
                                                                                   new LevelInfo("World3\\mine05"),
                                                                                   new LevelInfo("World3\\TempleB"),
                                                                                   new LevelInfo("World3\\Chibies"),
                                                                                   new LevelInfo("World3\\CentralCore"),
                                                                                   new LevelInfo("World3\\mine07"),
                                                                                   new LevelInfo("World3\\BossMines")},
                                                                 new LevelInfo[] { new LevelInfo("World3\\mine01"),
                                                                                   new LevelInfo("World3\\HayateMines"),
                                                                                   new LevelInfo("World3\\Meat"),
                                                                                   new LevelInfo("World3\\EvilGuardMines")});
            Worlds[(int)GameWorld.CursedCastle] = new WorldInfo(179,
                                                                 "BGM_Castle",
                                                                 1500,
                                                                 new LevelInfo[] { new LevelInfo("World4\\Hall"),
                                                                                   new LevelInfo("World4\\Cross"),
                                                                                   new LevelInfo("World4\\Beer"),
                                                                                   new LevelInfo("World4\\castle08"),
                                                                                   new LevelInfo("World4\\castle06"),
                                                                                   new LevelInfo("World4\\S"),
                                                                                   new LevelInfo("World4\\X"),
                                                                                   new LevelInfo("World4\\Containers"),
                                                                                   new LevelInfo("World4\\DoorsDoors"),
                                                                                   new LevelInfo("World4\\Tiny"),
                                                                                   new LevelInfo("World4\\TreasureRoom"),
                                                                                   new LevelInfo("World4\\castle05"),
                                                                                   new LevelInfo("World4\\BossCastle")},
                                                                 new LevelInfo[] { new LevelInfo("World4\\castle04"),
                                                                                   new LevelInfo("World4\\Bell"),
                                                                                   new LevelInfo("World4\\castle03"),
                                                                                   new LevelInfo("World4\\EvilGuardCastle")});
            // Netherworld is index 5, equal to Worlds.Length - 1, so finishing its main path calls
            // SelectEndSequence instead of opening the world map.
            Worlds[(int)GameWorld.Netherworld] = new WorldInfo(180,
                                                                 "BGM_Netherworld",
                                                                 1500,
                                                                 new LevelInfo[] { new LevelInfo("World5\\Narrow"),
                                                                                   new LevelInfo("World5\\Checkerboard"),
                                                                                   new LevelInfo("World5\\Guardians"),
                                                                                   new LevelInfo("World5\\Flower"),
                                                                                   new LevelInfo("World5\\netherworld08"),
                                                                                   new LevelInfo("World5\\netherworld09"),
                                                                                   new LevelInfo("World5\\netherworld06"),
                                                                                   new LevelInfo("World5\\Tetraede"),
                                                                                   new LevelInfo("World5\\netherworld07"),
                                                                                   new LevelInfo("World5\\netherworld05"),
                                                                                   new LevelInfo("World5\\netherworld01"),
                                                                                   new LevelInfo("World5\\netherworld02"),
                                                                                   new LevelInfo("World5\\BossNetherworld") },
                                                                 new LevelInfo[] { new LevelInfo("World5\\Rainbow"),
                                                                                   new LevelInfo("World5\\netherworld04"),
                                                                                   new LevelInfo("World5\\netherworld03"),
                                                                                   new LevelInfo("World5\\EvilGuardNetherworld") });
        }
        /// <summary>
        /// The checks run in order and the first match wins: bonus, then boss cases, then shop,
        /// then village interior, then the world track. It reads Scene2d.Active, so a scene must be
        /// active when it is called.
        /// </summary>
        public static void PlayLevelMusic()
        {
            GameInfo l_gameInfo = GameInfo.Singleton;

            // Bonus is tested first, so a bonus scene gets its own track even if a later boss or
            // shop condition would also hold.
            if (Scene2d.Active.TypeOfLevel == (int)Scene2d.LevelType.Bonus)
            {
                AudioManager.Singleton.PlayMusic("Audio\\Music\\BGM_Bonus", true);
            }
            // Play boss music if its a boss or the end of the child path
            else if (l_gameInfo.OnIntroLevel || Scene2d.Active.TypeOfLevel == (int)Scene2d.LevelType.Boss 
                || (l_gameInfo.OnSacredChildPath && l_gameInfo.CurrentLevel == LevelInfoData.Worlds[l_gameInfo.CurrentWorld].SacredLevels.Length - 1))
            {
                // Example: on SlimeForest's sacred path, SacredLevels.Length is 4, so CurrentLevel
                // 3 takes this branch; the intro level and boss-type scenes take it too.
                AudioManager.Singleton.PlayMusic("Audio\\Music\\BGM_Boss", true);
            }
            else if (Scene2d.Active.TypeOfLevel == (int)Scene2d.LevelType.Shop)
            {
                AudioManager.Singleton.PlayMusic("Audio\\Music\\BGM_Shop", true);
            }
            // Dim the music in the village interiors
            else if (l_gameInfo.CurrentWorld == 0 && Scene2d.OpennedScenes > 1)
            {
                // Only the dim factor changes here; the village track already playing continues at
                // 0.25.
                AudioManager.Singleton.MusicDimVolume = INTERIOR_VOLUME_DIM;
            }
            else
            {
                // For Village this plays "Audio\\Music\\BGM_Village"; this is the only branch that
                // sets the dim factor back to 1.0 after an interior.
                AudioManager.Singleton.PlayMusic("Audio\\Music\\" + LevelInfoData.Worlds[l_gameInfo.CurrentWorld].MusicPath, true);

                AudioManager.Singleton.MusicDimVolume = 1.0f;
            }
    }

        /// <summary>
        /// Chooses the next scene from GameInfo's world and level indices. i_bDoFade chooses
        /// between a 1.0 fade to black and an immediate switch.
        /// </summary>
        public static void GotoLevel(bool i_bDoFade)
        {
            // Set only for real levels, not the intro; in the no-fade case it decides whether the
            // drapes close before the switch.
            bool l_bIsLevel = false;
            GameInfo l_gameInfo = GameInfo.Singleton;
            string l_sLevel = "";
            int l_world = GameInfo.Singleton.CurrentWorld;
            int l_level = GameInfo.Singleton.CurrentLevel;
            // The intro calls StartWorld before switching to the intro scene.
            if (l_gameInfo.OnIntroLevel)
            {
                l_gameInfo.StartWorld();
                l_sLevel = IntroLevel;
            }
            else if (l_world > 0 && l_gameInfo.OnSacredChildPath)
            {
                // A sacred path requires world > 0; with world 0 and the flag set, control falls
                // to the main-path branch, which clears the flag.
                l_bIsLevel = true;
                // An index past the last sacred level means the path is done; for example,
                // SlimeForest has 4 entries, so CurrentLevel 4 lands here.
                if (l_level >= Worlds[l_world].SacredLevels.Length)
                {
                    // World, level and path flag are reset before EndWorld runs, so GameInfo
                    // already points at the village when the world is closed.
                    l_gameInfo.CurrentWorld = 0;
                    l_gameInfo.CurrentLevel = 0;
                    l_gameInfo.OnSacredChildPath = false;
                    l_gameInfo.EndWorld(false, true);
                    // Resolves to "Village", the only Village level.
                    l_sLevel = Worlds[0].Levels[0].LevelPath;
                    GameInfo.Singleton.ResetLives();

                    // Save
                    SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
                }
                else
                {
                    // Example: world 3 on the sacred path at level 1 loads "World3\\HayateMines".
                    l_sLevel = Worlds[l_world].SacredLevels[l_level].LevelPath;
                }
            }
            else
            {
                // Clearing the flag here keeps later calls, and PlayLevelMusic, treating play as
                // the main path.
                l_gameInfo.OnSacredChildPath = false;

                if (l_level >= Worlds[l_world].Levels.Length)
                {
                    // The next world unlocks only when the finished world is the furthest one
                    // unlocked and another world exists. Example: unlocked 2 and finishing world 2
                    // gives 3 plus the just-unlocked flag; finishing world 1 changes nothing;
                    // finishing world 5 fails 6 < 6 and stays at 5.
                    if (l_gameInfo.CurrentWorld == l_gameInfo.Save.m_iUnlockedWorld && l_gameInfo.CurrentWorld + 1 < Worlds.Length)
                    {
                        ++l_gameInfo.Save.m_iUnlockedWorld;
                        l_gameInfo.Save.m_bJustUnlockedWorld = true;
                    }

                    l_gameInfo.EndWorld(true, true);
                    GameInfo.Singleton.ResetLives();

                    // Save
                    SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());

                    // Worlds 0 to 4 return to the world map; world 5 goes to the ending.
                    if (l_world < LevelInfoData.Worlds.Length - 1)
                    {
                        ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
                    }
                    else
                    {
                        SelectEndSequence();
                    }

                    // Returning here skips the level switch below, because a context switch has
                    // already been requested.
                    return;
                }

                // Example: world 1, level 2 gives "World1\\Begin".
                l_bIsLevel = true;
                l_sLevel = Worlds[l_world].Levels[l_level].LevelPath;
            }

            // Without a fade the switch is immediate; the drapes close only for levels, so the
            // intro switches without them.
            if (!i_bDoFade)
            {
                if (l_bIsLevel)
                {
                    ContextManager.Singleton().CloseDrapes();
                }

                ContextManager.Singleton().SwitchToContext(BaseLevelFolder + l_sLevel);
            }
            else
            {
                ContextManager.Singleton().SwitchToContext(BaseLevelFolder + l_sLevel, 1.0, Color.Black);
            }
        }

        /// <summary>
        /// Always opens the same ending scene, BaseLevelFolder plus "Ending\\EndingThrone", with
        /// the same 1.0 fade to black used elsewhere.
        /// </summary>
        static void SelectEndSequence()
        {
            ContextManager.Singleton().SwitchToContext("2d\\Level\\Scene2d\\Ending\\EndingThrone", 1.0, Color.Black);
        }
    }
}
