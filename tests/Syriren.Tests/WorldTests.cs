/*
 * Exercises world-level play through GameRunner and the LevelTests helpers: the world map, bosses,
 * doors, enemies, fairies and the pause menu's amulets. Tests skip real play by writing GameInfo
 * and save fields directly, or by sending a Destroyed message to a block, and then wait with Until
 * for the state names that result. BallInto steers the ball into a door frame by frame.
 * BeatTheBoss hits a world's last-level boss until the HUD reports success. ContextCount reads
 * ContextManager's private list, so a room opened on top of a level shows up as two contexts.
 */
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
        /// <summary>Holds the ball in front of a door, moving into it, until the condition holds.</summary>
        static void BallInto(GameRunner i_runner, Ball i_ball, Door i_door, global::System.Func<bool> i_condition, string i_sWhat)
        {
            // The condition is checked before each push, so once it holds the ball is left where
            // it is.
            i_runner.Until(() =>
            {
                if (i_condition())
                {
                    return true;
                }
                // The ball is moved only while it has a body and is not in "StateCaptured", so a
                // ball a door is holding is not pulled back out. Otherwise it is set 8 units below
                // the door and sent up at 100 units per second.
                if (i_ball.BodyComponent != null && LevelTests.StateOf(i_ball) != "StateCaptured")
                {
                    i_ball.Position = i_door.Position + new Vector3(0, 8, 0);
                    i_ball.BodyComponent.LinearVelocity = new Vector2(0, -100);
                }
                return false;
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
                // Worlds up to 2 are unlocked, so from world 2 the next step up is refused.
                l_save.m_iUnlockedWorld = 2;
                l_save.m_iCurrentWorld = 1;
                // Goes straight to the world map with a 1.0 fade through black instead of walking
                // out of the village.
                ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
                l_runner.Until(() => l_runner.ActiveContext is WorldMap, 5f, "the world map");
                WorldMap l_map = (WorldMap)l_runner.ActiveContext;
                // One second lets the map finish appearing before keys are pressed.
                l_runner.Seconds(1f);

                l_runner.Press(Keys.Up);                    // Clover -> Slime Forest
                // The target position changes as soon as the key is pressed; CyrusReachedPos, a
                // non-public method called by reflection, then reports when the walk ends.
                Assert.Equal(2, (int)Private.Get(l_map, "m_iCyrusWorldPos"));
                l_runner.Until(() => (bool)typeof(WorldMap).GetMethod("CyrusReachedPos", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic).Invoke(l_map, null), 5f, "Cyrus to walk there");
                l_runner.Press(Keys.Up);                    // the Rotten Mines are locked
                l_runner.Seconds(1f);
                // A second after pressing toward the locked world, the position is still 2.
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
            // The boss level is the world's last one: with 10 levels, index 9.
            LevelTests.StartLevel(i_runner, i_iWorld, LevelInfoData.Worlds[i_iWorld].Levels.Length - 1);
            Boss l_boss = LevelTests.Objects<Boss>().Single();
            LevelTests.Throw(i_runner);
            i_runner.Until(() =>
            {
                // DoHit is called only while the boss has HP and is not flashing, so each call
                // lands between flashes rather than every frame.
                if (l_boss.HP > 0 && !l_boss.Flashing)
                {
                    l_boss.DoHit(null, null, 1);
                }
                return LevelTests.HudState(i_runner) == "StateSuccess";
            }, 90f, "the boss's death and the level's success");
            Assert.True(l_boss.Dead);
            // Besides the boss, every AI left in the level is dead.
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
                // The save is set back to this world as the highest unlocked one, so the tally
                // must unlock i_iWorld + 1.
                GameInfo.Singleton.Save.m_iUnlockedWorld = i_iWorld;
                GameInfo.Singleton.WorldScore = 2000 + i_iWorld;            // over the world's good score
                l_runner.Until(() => LevelTests.HudState(l_runner) == "StateCompletion", 15f, "the world tally");
                // At most 10 Enter presses, 1.5 seconds apart, to get through the tally to the
                // map.
                for (int i = 0; i < 10 && !(l_runner.ActiveContext is WorldMap); ++i)
                {
                    l_runner.Press(Keys.Enter);             // the first finishes the count, the next goes on
                    l_runner.Seconds(1.5f);
                }
                Assert.IsType<WorldMap>(l_runner.ActiveContext);

                SaveGame l_save = l_runner.ReadSave();
                Assert.Equal(i_iWorld + 1, l_save.m_iUnlockedWorld);
                Assert.True(l_save.m_iScores[i_iWorld] >= LevelInfoData.Worlds[i_iWorld].GoodScore, "the world's star");
                // Leaderboards are indexed from world 1 at 0, so world 3's board is index 2.
                LeaderboardBase l_board = LeaderboardManagerBase.Singleton.Leaderboards[i_iWorld - 1];
                l_board.RequestEntries(1, 100);
                l_runner.Until(() => l_board.EntriesReady, 2f, "the scores");
                Assert.Contains(l_board.Entries, e => e.m_iScore == l_save.m_iScores[i_iWorld]);
            }
        }

        static int ContextCount()
        {
            // The field is read as a non-generic IList only to count it.
            return ((global::System.Collections.IList)Private.Get(ContextManager.Singleton(), "m_contexts")).Count;
        }

        [Fact]
        public void ABrokenBrickOpensTheBonusDoorWhoseRoomOpensOnTopOfTheLevelAndReturnsToItOnceCleared()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 2, 9);      // Nests
                Scene2d l_level = Scene2d.Active;
                Ball l_ball = LevelTests.Throw(l_runner);
                Door l_door = LevelTests.Objects<Door>().Single();
                l_runner.Frames(10);
                Assert.Equal("StateIdle", LevelTests.StateOf(l_door));

                // The block whose ActivateLink points at the door is destroyed by message, without
                // the ball hitting it.
                LevelTests.Objects<Block>().Single(b => b.ActivateLink.GetLink() == l_door).ProcessMessage(null, (int)MessageType.Destroyed, null);
                l_runner.Until(() => LevelTests.StateOf(l_door) == "StateOpen", 3f, "the door to open");
                BallInto(l_runner, l_ball, l_door, () => Scene2d.Active != l_level && LevelTests.HudState(l_runner) == "StateIdle", "the bonus room");
                Assert.Equal((int)Scene2d.LevelType.Bonus, Scene2d.Active.TypeOfLevel);
                // The bonus room is pushed over the level, so two contexts are open.
                Assert.Equal(2, ContextCount());

                LevelTests.Throw(l_runner);
                // Only blocks with NeededForLevelEnd are destroyed; that is enough to clear the
                // room and pop it.
                foreach (Block l_block in LevelTests.Objects<Block>().Where(b => b.NeededForLevelEnd))
                {
                    l_block.ProcessMessage(null, (int)MessageType.Destroyed, null);
                }
                l_runner.Until(() => Scene2d.Active == l_level && ContextCount() == 1, 20f, "the level again");
                // Back in the level, the door has returned to "StateIdle".
                Assert.Equal("StateIdle", LevelTests.StateOf(l_door));
                LevelTests.Throw(l_runner);                 // the paddle holds a ball again
            }
        }

        [Fact]
        public void ALockedDoorRefusesTheBallWithoutAKeyAndTakesOneToOpen()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 4, 8);      // DoorsDoors
                Scene2d l_level = Scene2d.Active;
                Ball l_ball = LevelTests.Throw(l_runner);
                Door l_door = LevelTests.Objects<Door>().Single(d => d.LockedDoor);

                // With no keys, the ball is pushed at the locked door for 30 frames, and the door
                // must stay idle.
                GameInfo.Singleton.Keys = 0;
                for (int i = 0; i < 30; ++i)
                {
                    l_ball.Position = l_door.Position + new Vector3(0, 8, 0);
                    l_ball.BodyComponent.LinearVelocity = new Vector2(0, -100);
                    l_runner.Frames(1);
                }
                Assert.Equal("StateIdle", LevelTests.StateOf(l_door));

                // One key lets the ball through, and entering uses it up.
                GameInfo.Singleton.Keys = 1;
                BallInto(l_runner, l_ball, l_door, () => Scene2d.Active != l_level && LevelTests.HudState(l_runner) == "StateIdle", "the treasure room");
                Assert.Equal(0, GameInfo.Singleton.Keys);
                Assert.Equal(2, ContextCount());
            }
        }

        [Fact]
        public void AWarpDoorSendsTheBallOutOfItsTwin()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 3, 2);      // CluClu
                Ball l_ball = LevelTests.Throw(l_runner);
                Door l_in = LevelTests.Objects<Door>().Single(d => d.Name == "WarpA");
                Door l_out = LevelTests.Objects<Door>().Single(d => d.Name == "WarpB");
                BallInto(l_runner, l_ball, l_in, () => LevelTests.StateOf(l_out) == "StateUncapture", "the ball to warp");
                l_runner.Until(() => LevelTests.StateOf(l_ball) == "StateRoll", 5f, "the ball out of the twin");
                Assert.True(Vector3.Distance(l_ball.Position, l_out.Position) < 24f);
                // The twin sends the ball out on its left, toward lower X, within 24 units of the
                // door.
                Assert.True(l_ball.Position.X < l_out.Position.X, "the ball comes out into the field");
            }
        }

        [Fact]
        public void TheSecretDoorLeadsDownTheSacredPathAndTheFreedChildBringsCyrusBackToTheVillageWithASave()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 2, 7);      // Passage
                Scene2d l_level = Scene2d.Active;
                Ball l_ball = LevelTests.Throw(l_runner);
                Door l_door = LevelTests.Objects<Door>().Single(d => d.SacredPath);
                // Destroying the linked block opens the SacredPath door, as in the bonus-door
                // test.
                LevelTests.Objects<Block>().Single(b => b.ActivateLink.GetLink() == l_door).ProcessMessage(null, (int)MessageType.Destroyed, null);
                l_runner.Until(() => LevelTests.StateOf(l_door) == "StateOpen", 3f, "the secret door to open");
                BallInto(l_runner, l_ball, l_door, () => Scene2d.Active != l_level && LevelTests.HudState(l_runner) == "StateIdle", "the first sacred level");
                Assert.True(GameInfo.Singleton.OnSacredChildPath);
                Assert.Equal(0, GameInfo.Singleton.CurrentLevel);

                // the path's last level, as the levels before it lead there
                GameInfo.Singleton.CurrentLevel = 3;
                // Loads CurrentLevel 3 of the sacred path directly.
                LevelInfoData.GotoLevel(true);
                l_runner.Until(() => LevelTests.Objects<EvilGuard>().Count == 1 && LevelTests.HudState(l_runner) == "StateIdle", 15f, "the Evil Guard");
                EvilGuard l_guard = LevelTests.Objects<EvilGuard>().Single();
                Block l_cage = LevelTests.Objects<Block>().Single(b => b.IsCage);
                LevelTests.Throw(l_runner);
                // Destroying the cage block is what leads to the guard's death awaited below.
                l_cage.ProcessMessage(null, (int)MessageType.Destroyed, null);
                l_runner.Until(() => l_guard.Dead, 10f, "the guard's death");

                l_runner.Until(() => GameInfo.Singleton.CurrentWorld == 0 && !GameInfo.Singleton.OnSacredChildPath && Scene2d.Active != null
                    && NPCDialogData.JustSavedASacredChild() == Rune.Colors.Count, 40f, "the village and the mayor's thanks");
                // Only the first entry of m_sacredChildSaved is checked, in the save written on
                // the way back.
                Assert.True(l_runner.ReadSave().m_sacredChildSaved[0]);
            }
        }

        [Fact]
        public void TheAmuletsCanBeUsedFromThePauseMenuOnlyOnceAllFourChildrenAreFree()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 1, 2);
                GameInfo.Singleton.Save.m_bSeenMayorIntro = true;
                Paddle l_paddle = LevelTests.Objects<Paddle>()[0];
                LevelTests.Throw(l_runner);

                // Three of four children saved: Use amulets stays disabled.
                GameInfo.Singleton.Save.m_sacredChildSaved = new[] { true, true, true, false };
                l_runner.Press(Keys.Escape);
                l_runner.Seconds(1f);                       // the menu opens
                l_runner.Press(Keys.Down);                  // Use amulets is disabled: the cursor goes past it
                // One Down lands on item 2, so the disabled item is skipped; Up then returns to
                // Resume.
                Assert.Equal(2, Private.Get(Private.Get(Private.Get(Scene2d.Active.HUD, "m_inventory"), "m_selectionControl"), "m_iSelectedItem"));
                l_runner.Press(Keys.Up);
                l_runner.Press(Keys.Enter);                 // Resume
                Assert.False(Scene2d.Active.HUD.Paused);
                Assert.NotEqual("StateChildBeam", LevelTests.StateOf(l_paddle));

                // With all four saved, one Down now stops on Use amulets.
                GameInfo.Singleton.Save.m_sacredChildSaved = new[] { true, true, true, true };
                l_runner.Press(Keys.Escape);
                l_runner.Seconds(1f);                       // the menu opens
                l_runner.Press(Keys.Down);
                l_runner.Press(Keys.Enter);                 // Use amulets
                Assert.False(Scene2d.Active.HUD.Paused);
                Assert.Equal("StateChildBeam", LevelTests.StateOf(l_paddle));
                // Using the amulets leaves AmuletCharged false.
                Assert.False(GameInfo.Singleton.AmuletCharged);
            }
        }

        [Theory]
        [InlineData(1, 3, "Slime")]
        [InlineData(1, 6, "WolfKid")]
        [InlineData(3, 10, "EyeBall")]
        [InlineData(4, 0, "Knight")]
        [InlineData(4, 1, "Ghost")]
        public void AnEnemyHitByTheBallFlashesLosesItsHeartsAndDies(int i_iWorld, int i_iLevel, string i_sEnemy)
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, i_iWorld, i_iLevel);
                Ball l_ball = LevelTests.Throw(l_runner);
                // Takes the first AI whose class name matches i_sEnemy.
                AI l_enemy = LevelTests.Objects<AI>().First(a => a.GetType().Name == i_sEnemy);
                int l_iHP = l_enemy.HP;
                bool l_bFlashed = false;
                bool l_bLostAHeart = false;
                int l_iFrame = 0;
                l_runner.Until(() =>
                {
                    // The flags accumulate across frames, so a flash or a lost heart seen on any
                    // frame counts.
                    l_bFlashed |= l_enemy.Flashing;
                    l_bLostAHeart |= !l_enemy.Dead && l_enemy.HP == l_iHP - 1;
                    // Every 20th frame (20, 40, 60…) the ball is set 20 units below the living
                    // enemy and sent up at its current speed.
                    if (++l_iFrame % 20 == 0 && !l_enemy.Dead)
                    {
                        // from just below it, straight up at it
                        l_ball.Position = l_enemy.Position + new Vector3(0, 20, 0);
                        l_ball.BodyComponent.LinearVelocity = new Vector2(0, -l_ball.CurrentSpeed);
                    }
                    return l_enemy.Dead;
                }, 60f, "the " + i_sEnemy + " to die");
                // An enemy with one heart dies on the first hit, so flashing and heart loss are
                // checked only when HP started above 1.
                if (l_iHP > 1)
                {
                    Assert.True(l_bLostAHeart, "a hit that does not kill takes one heart");
                    Assert.True(l_bFlashed, "a hit that does not kill makes it flash");
                }
            }
        }

        [Fact]
        public void AFairyReleasedByItsBrickFliesDownDroppingPickupsThenLeaves()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                LevelTests.StartLevel(l_runner, 2, 10);     // FairyHideout
                LevelTests.Throw(l_runner);
                int l_iPickups = LevelTests.Objects<Pickup>().Count;
                int l_iFairy = (int)Syriren.Game.Actor.Pickups.PickupTypes.PickupType.Fairy;
                // A brick with DropChance 100 always releases its fairy.
                Block l_fairyBrick = LevelTests.Objects<Block>().First(b => b.DropType == l_iFairy && b.DropChance == 100);
                // and a fairy in a brick against the left wall
                Block l_wallBrick = LevelTests.Objects<Block>().Where(b => b.Breakable).OrderBy(b => b.Position.X).First();
                // The leftmost breakable brick is given the same drop, to check that a fairy
                // starting near the wall stays within X 16 to 304.
                l_wallBrick.DropType = l_iFairy;
                l_wallBrick.DropChance = 100;
                l_fairyBrick.ProcessMessage(null, (int)MessageType.Destroyed, null);
                l_wallBrick.ProcessMessage(null, (int)MessageType.Destroyed, null);
                l_runner.Until(() => LevelTests.Objects<Fairy>().Count == 2, 3f, "the fairies");
                Fairy[] l_fairies = LevelTests.Objects<Fairy>().ToArray();
                // Starting heights, to check three seconds later that each fairy has moved down.
                float[] l_fY = l_fairies.Select(f => f.Position.Y).ToArray();
                l_runner.Seconds(3f);
                for (int i = 0; i < l_fairies.Length; ++i)
                {
                    Assert.True(l_fairies[i].Position.Y > l_fY[i], "the fairy drifts down");
                    Assert.InRange(l_fairies[i].Position.X, 16f, 304f);
                }
                Assert.True(LevelTests.Objects<Pickup>().Count > l_iPickups, "the fairy drops pickups");
                // Each fairy has left once it is inactive or marked for removal, within 30
                // seconds.
                l_runner.Until(() => l_fairies.All(f => !f.Active || f.MarkForRemove), 30f, "the fairies to leave the field");
            }
        }

        [Fact]
        public void TheDevilKingCanBeBeaten()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                // World 5's last level holds the Devil King.
                BeatTheBoss(l_runner, 5);
            }
        }
    }
}
