/*
 * End-to-end tests that drive the game through GameRunner. Each test sets the quest state directly
 * on GameInfo.Singleton or its Save, moves between contexts by pressing Enter or switching
 * contexts, and polls with Until for the expected screen, HUD state or achievement. Two tests open
 * a second GameRunner on the first runner's ConfigFolder, so what the first session saved is read
 * back as after a restart. The helpers look into AchievementManager's private toast queue to tell
 * whether an unlock queued a toast in the current session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Context;
using Syriren.Engine.GameObject;
using Syriren.Engine.Scene;
using Syriren.Engine.Steam;
using Syriren.Engine.System.Achievements;
using Syriren.Engine.System.Leaderboards;
using Syriren.Game;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Data;
using Syriren.Game.HUD;
using Syriren.Game.Menu;
using Xunit;

namespace Syriren.Tests
{
    public class EndingTests
    {
        /// <summary>
        /// Uses the ID's integer value as its index into the manager's Achievements collection.
        /// </summary>
        static Achievement AchievementOf(AchievementsData.AchievementID i_id)
        {
            return AchievementManager.Singleton.Achievements[(int)i_id];
        }

        static bool ToastShown(AchievementsData.AchievementID i_id)
        {
            // The private m_toasts field is read through Private.Get. The result is true only if
            // the achievement is in that queue at the moment of the call.
            Queue<Achievement> l_toasts = (Queue<Achievement>)Private.Get(AchievementManager.Singleton, "m_toasts");
            return l_toasts.Contains(AchievementOf(i_id));
        }

        /// <summary>Presses Enter every second (as a player skipping ahead) until the condition holds.</summary>
        static void AcceptUntil(GameRunner i_runner, Func<bool> i_condition, float i_fMaxSeconds, string i_sWhat)
        {
            // The budget counter t grows by 1.2 for every 1 second of game time, so a 15 second
            // budget allows 13 presses (t = 0, 1.2, …, 14.4). The condition is checked before each
            // press, so no press happens once it holds.
            for (float t = 0; t < i_fMaxSeconds && !i_condition(); t += 1.2f)
            {
                i_runner.Press(Keys.Enter);
                i_runner.Seconds(1f);
            }
            // Checked once more after the loop, so a timeout fails with the name of what was
            // awaited.
            Assert.True(i_condition(), "timed out waiting for " + i_sWhat);
        }

        /// <summary>
        /// A quest that has beaten worlds 1 to 4 with their stars and stands at the end of the Netherworld's
        /// last level, as the tally's Accept after the Devil King's death leaves it (CurrentLevel past the boss).
        /// </summary>
        static void AtTheEndOfTheNetherworld(GameRunner i_runner, int i_iWorldScore, float i_fCoins)
        {
            // The title must be passed first. The save is then reset, and the intro flag is
            // cleared on both the save and GameInfo.
            MainMenuTests.PressStart(i_runner);
            GameInfo l_info = GameInfo.Singleton;
            l_info.Save.Reset();
            l_info.Save.m_bOnIntro = false;
            l_info.OnIntroLevel = false;
            for (int i = 1; i <= 4; ++i)
            {
                // Scores 1501 to 1504 are each above 1499, which the normal-ending test treats as
                // one point short of a star.
                l_info.Save.m_iScores[i] = 1500 + i;
            }
            l_info.Save.m_iUnlockedWorld = 5;
            l_info.CurrentWorld = 5;
            l_info.StartWorld();
            l_info.Coins = i_fCoins;
            l_info.WorldScore = i_iWorldScore;
            // The level count is one past the last level's index, which puts the quest past the
            // boss.
            l_info.CurrentLevel = LevelInfoData.Worlds[5].Levels.Length;
        }

        [Fact]
        public void BeatingTheDevilKingPlaysTheThroneTheEndingTheCongratulationsAndTheCreditsThenTheTitle()
        {
            string l_sFolder;
            using (GameRunner l_runner = new GameRunner())
            {
                l_sFolder = l_runner.ConfigFolder;
                // 45000 coins go in here; the save is later expected to hold 50000.
                AtTheEndOfTheNetherworld(l_runner, 1777, 45000);
                LevelInfoData.GotoLevel(true);

                l_runner.Until(() => (l_runner.ActiveContext as Scene2d)?.HUD is EndingThroneHUD, 5f, "the throne scene");
                List<BasicAnimatedGameObject> l_cast = LevelTests.Objects<BasicAnimatedGameObject>();
                // Checked on the first frame the throne HUD is active, before any cast member has
                // appeared.
                Assert.Empty(l_cast);       // the King and the gatekeepers are hidden until they appear
                bool l_bKingAppeared = false;
                l_runner.Until(() =>
                {
                    // Accumulated with |= because the King only has to appear on some polled
                    // frame. Once Endings is the active context, the Scene2d test fails and the
                    // flag stops changing.
                    l_bKingAppeared |= l_runner.ActiveContext is Scene2d && LevelTests.Objects<BasicAnimatedGameObject>().Any(o => o.Name == "King");
                    return l_runner.ActiveContext is Endings;
                }, 30f, "the ending pages");
                Assert.True(l_bKingAppeared);

                AcceptUntil(l_runner, () => l_runner.ActiveContext is CongratulationsScreen, 15f, "the congratulations");
                AcceptUntil(l_runner, () => l_runner.ActiveContext is EndCredits, 20f, "the credits");

                SaveGame l_save = l_runner.ReadSave();
                Assert.True(l_save.m_bBigStar);
                Assert.Equal(1777, l_save.m_iScores[5]);
                // 45000 coins from the setup plus 5000 from the ending gives 50000.
                Assert.Equal(50000f, l_save.m_fCoins);
                // Finishing the game leaves the quest outside any world.
                Assert.False(l_save.m_bInWorld);

                // the Netherworld's best score (end of the world) and the total with the big star (Rankings)
                LeaderboardBase l_world = LeaderboardManagerBase.Singleton.Leaderboards[4];
                l_world.RequestEntries(1, 100);
                l_runner.Until(() => l_world.EntriesReady, 2f, "the Netherworld scores");
                Assert.Contains(l_world.Entries, e => e.m_iScore == 1777);
                LeaderboardBase l_total = LeaderboardManagerBase.Singleton.Leaderboards[5];
                // 1501 + 1502 + 1503 + 1504 + 1777 = 7787, plus the big star bonus.
                int l_iTotal = 1501 + 1502 + 1503 + 1504 + 1777 + BonusData.BIGSTAR_BONUS_POINTS;
                l_total.RequestEntries(1, 100);
                l_runner.Until(() => l_total.EntriesReady, 2f, "the total scores");
                Assert.Contains(l_total.Entries, e => e.m_iScore == l_iTotal);

                l_runner.Seconds(2f);
                // Pressed after two seconds of the credits have played.
                l_runner.Press(Keys.Enter);         // Accept skips the rest of the credits
                l_runner.Until(() => l_runner.ActiveContext is MainMenu, 5f, "the title");
            }

            // the +5000 coins made the player filthy rich: that achievement went into the same save
            using (GameRunner l_runner = new GameRunner(l_sFolder))
            {
                MainMenuTests.PressStart(l_runner);
                // The achievement is unlocked once the saved state is loaded. No toast is queued,
                // because the unlock happened in the earlier session.
                Assert.True(AchievementOf(AchievementsData.AchievementID.FilthyRich).Unlocked);
                Assert.False(ToastShown(AchievementsData.AchievementID.FilthyRich));
            }
        }

        [Fact]
        public void AnAchievementMetInPlayShowsItsToastGoesToSteamAndIsStillUnlockedAfterContinuing()
        {
            string l_sFolder;
            using (GameRunner l_runner = new GameRunner())
            {
                l_sFolder = l_runner.ConfigFolder;
                MainMenuTests.PressStart(l_runner);
                GameInfo l_info = GameInfo.Singleton;
                l_info.Save.Reset();
                l_info.Save.m_bOnIntro = false;
                l_info.OnIntroLevel = false;
                l_info.Save.m_iUnlockedWorld = 1;
                l_info.CurrentWorld = 1;                    // as the world map enters Clover
                l_info.StartWorld();
                LevelInfoData.GotoLevel(true);
                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateIdle", 15f, "the first level");
                // The ball is thrown, so it is away from the paddle while the blocks go.
                LevelTests.Throw(l_runner);
                Assert.False(AchievementOf(AchievementsData.AchievementID.Telekinesis).Unlocked);

                // the level is cleared before the ball ever comes back to the paddle
                foreach (Block l_block in LevelTests.Objects<Block>().Where(b => b.NeededForLevelEnd))
                {
                    // Every block needed for level end gets a Destroyed message directly, so the
                    // level clears before the ball can return.
                    l_block.ProcessMessage(null, (int)MessageType.Destroyed, null);
                }
                l_runner.Until(() => AchievementOf(AchievementsData.AchievementID.Telekinesis).Unlocked, 10f, "Telekinesis");
                Assert.True(ToastShown(AchievementsData.AchievementID.Telekinesis));
                Assert.True(SteamWorks.Singleton.GetAchievementDone("AchvTelekinesis"));

                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateCompletion", 15f, "the score tally");
                l_runner.Seconds(3f);
                l_runner.Press(Keys.Enter);
                // Reaching idle on level 1 is the point the expected autosave has happened.
                l_runner.Until(() => GameInfo.Singleton.CurrentLevel == 1 && LevelTests.HudState(l_runner) == "StateIdle", 15f, "the next level (autosave)");
            }

            using (GameRunner l_runner = new GameRunner(l_sFolder))
            {
                // A fresh runner does not report the achievement before a quest is loaded.
                Assert.False(AchievementOf(AchievementsData.AchievementID.Telekinesis).Unlocked);
                MainMenuTests.PressStart(l_runner);
                MainMenuTests.Choose(l_runner, 0);          // Continue Quest
                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateIdle", 15f, "the saved level");

                Assert.True(AchievementOf(AchievementsData.AchievementID.Telekinesis).Unlocked);
                // The unlock comes back with the saved quest without queuing a second toast.
                Assert.False(ToastShown(AchievementsData.AchievementID.Telekinesis));
            }
        }

        [Fact]
        public void TheNormalEndingGoesStraightToTheCreditsWithoutEveryStarOrOnceTheBigStarIsEarned()
        {
            // One pass without the big star and one with it already earned. Both must reach the
            // credits directly.
            foreach (bool l_bBigStarAlready in new[] { false, true })
            {
                using (GameRunner l_runner = new GameRunner())
                {
                    MainMenuTests.PressStart(l_runner);
                    SaveGame l_save = GameInfo.Singleton.Save;
                    for (int i = 1; i <= 5; ++i)
                    {
                        l_save.m_iScores[i] = 2000;
                    }
                    if (l_bBigStarAlready)
                    {
                        l_save.m_bBigStar = true;       // the game was finished with every star before
                    }
                    else
                    {
                        // One world short of its star, so every star is not held and no big star
                        // can be awarded.
                        l_save.m_iScores[3] = 1499;     // one point short of the Rotten Mines' star
                    }
                    // Recorded so the test can show this ending grants no coins.
                    float l_fCoins = GameInfo.Singleton.Coins;

                    Endings.Ending = Endings.EndingType.Normal;
                    ContextManager.Singleton().SwitchToContext(typeof(Endings).AssemblyQualifiedName, 1.0, Color.Black);
                    l_runner.Until(() => l_runner.ActiveContext is Endings, 5f, "the ending pages");
                    AcceptUntil(l_runner, () => !(l_runner.ActiveContext is Endings), 15f, "the end of the pages");
                    // Two more frames pass before the context type is checked.
                    l_runner.Frames(2);

                    Assert.IsType<EndCredits>(l_runner.ActiveContext);
                    Assert.Equal(l_fCoins, GameInfo.Singleton.Coins);
                    // The flag is unchanged in both passes: never granted here, never cleared.
                    Assert.Equal(l_bBigStarAlready, l_save.m_bBigStar);
                }
            }
        }

        [Fact]
        public void TheCrownEndingUnlocksMyPreciousssAndReturnsToTheTitleWithoutTheCredits()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                MainMenuTests.PressStart(l_runner);
                Endings.Ending = Endings.EndingType.Crown;
                ContextManager.Singleton().SwitchToContext(typeof(Endings).AssemblyQualifiedName, 1.0, Color.Black);
                l_runner.Until(() => l_runner.ActiveContext is Endings, 5f, "the crown ending");
                // Unlocked and toasted as soon as the Endings context is active, before any page
                // is accepted.
                Assert.True(AchievementOf(AchievementsData.AchievementID.MyPreciousss).Unlocked);
                Assert.True(ToastShown(AchievementsData.AchievementID.MyPreciousss));

                bool l_bCredits = false;
                AcceptUntil(l_runner, () =>
                {
                    // Remembered across polls, since the credits would only be active for some
                    // frames before the title.
                    l_bCredits |= l_runner.ActiveContext is EndCredits;
                    return l_runner.ActiveContext is MainMenu;
                }, 20f, "the title");
                Assert.False(l_bCredits);
                // Endings.Ending is static and outlives this runner, so it is set back to Normal
                // for the tests that follow.
                Endings.Ending = Endings.EndingType.Normal;
            }
        }
    }
}
