using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Context;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Leaderboards;
using Syriren.Game;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Data;
using Syriren.Game.Menu;
using Xunit;

namespace Syriren.Tests
{
    public class WorldTests
    {
        static SaveGame ReadSave(GameRunner i_runner)
        {
            SaveGame l_save = new SaveGame();
            using (BinaryReader l_reader = new BinaryReader(File.OpenRead(i_runner.SavePath)))
            {
                l_save.Read(l_reader);
            }
            return l_save;
        }

        /// <summary>Holds the ball in front of a door, moving into it, until the condition holds.</summary>
        static void BallInto(GameRunner i_runner, Ball i_ball, Door i_door, global::System.Func<bool> i_condition, string i_sWhat)
        {
            i_runner.Until(() =>
            {
                if (LevelTests.StateOf(i_ball) != "StateCaptured")
                {
                    i_ball.Position = i_door.Position + new Vector3(0, 8, 0);
                    i_ball.BodyComponent.LinearVelocity = new Vector2(0, -100);
                }
                return i_condition();
            }, 10f, i_sWhat);
        }

        [Fact]
        public void TheMapWalksToAnUnlockedWorldRefusesALockedOneAndEntersTheFirstLevel()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                MainMenuTests.PressStart(l_runner);
                SaveGame l_save = GameInfo.Singleton.Save;
                l_save.m_bOnIntro = false;
                GameInfo.Singleton.OnIntroLevel = false;
                l_save.m_iUnlockedWorld = 2;
                l_save.m_iCurrentWorld = 1;
                ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
                l_runner.Until(() => l_runner.ActiveContext is WorldMap, 5f, "the world map");
                WorldMap l_map = (WorldMap)l_runner.ActiveContext;
                l_runner.Seconds(1f);

                l_runner.Press(Keys.Up);                    // Clover -> Slime Forest
                Assert.Equal(2, (int)Private.Get(l_map, "m_iCyrusWorldPos"));
                l_runner.Until(() => (bool)typeof(WorldMap).GetMethod("CyrusReachedPos", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic).Invoke(l_map, null), 5f, "Cyrus to walk there");
                l_runner.Press(Keys.Up);                    // the Rotten Mines are locked
                l_runner.Seconds(1f);
                Assert.Equal(2, (int)Private.Get(l_map, "m_iCyrusWorldPos"));

                l_runner.Press(Keys.Enter);
                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateIdle", 15f, "the first level");
                Assert.Equal(2, GameInfo.Singleton.CurrentWorld);
                Assert.Equal(0, GameInfo.Singleton.CurrentLevel);
                Assert.NotEmpty(LevelTests.Objects<Paddle>());
            }
        }

        /// <summary>The boss of a world, hit whenever it can be, until its level succeeds.</summary>
        static void BeatTheBoss(GameRunner i_runner, int i_iWorld)
        {
            LevelTests.StartLevel(i_runner, i_iWorld, LevelInfoData.Worlds[i_iWorld].Levels.Length - 1);
            Boss l_boss = LevelTests.Objects<Boss>().Single();
            LevelTests.Throw(i_runner);
            i_runner.Until(() =>
            {
                if (l_boss.HP > 0 && !l_boss.Flashing)
                {
                    l_boss.DoHit(null, null, 1);
                }
                return LevelTests.HudState(i_runner) == "StateSuccess";
            }, 90f, "the boss's death and the level's success");
            Assert.True(l_boss.Dead);
            Assert.DoesNotContain(LevelTests.Objects<AI>(), a => !a.Dead && a != l_boss);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void BeatingAWorldsBossShowsTheTallyThenTheMapWithTheNextWorldUnlockedTheStarTheScorePostedAndSaved(int i_iWorld)
        {
            using (GameRunner l_runner = new GameRunner())
            {
                BeatTheBoss(l_runner, i_iWorld);
                GameInfo.Singleton.Save.m_iUnlockedWorld = i_iWorld;
                GameInfo.Singleton.WorldScore = 2000 + i_iWorld;            // over the world's good score
                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateCompletion", 15f, "the world tally");
                for (int i = 0; i < 10 && !(l_runner.ActiveContext is WorldMap); ++i)
                {
                    l_runner.Press(Keys.Enter);             // the first finishes the count, the next goes on
                    l_runner.Seconds(1.5f);
                }
                Assert.IsType<WorldMap>(l_runner.ActiveContext);

                SaveGame l_save = ReadSave(l_runner);
                Assert.Equal(i_iWorld + 1, l_save.m_iUnlockedWorld);
                Assert.True(l_save.m_iScores[i_iWorld] >= LevelInfoData.Worlds[i_iWorld].GoodScore, "the world's star");
                LeaderboardBase l_board = LeaderboardManagerBase.Singleton.Leaderboards[i_iWorld - 1];
                l_board.RequestEntries(1, 100);
                l_runner.Until(() => l_board.EntriesReady, 2f, "the scores");
                Assert.Contains(l_board.Entries, e => e.m_iScore == l_save.m_iScores[i_iWorld]);
            }
        }

        [Fact]
        public void TheDevilKingCanBeBeaten()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                BeatTheBoss(l_runner, 5);
            }
        }
    }
}
