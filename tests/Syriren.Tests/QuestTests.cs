/*
 * Drives the game from the title screen through GameRunner to check the main menu's New Quest and
 * Continue Quest paths. Each test runs two GameRunner instances over one config folder: the first
 * writes a save and the second starts from it, so the asserts cover what survives a restart.
 * PickDifficulty waits for the difficulty choice, picks with a key and waits for a Scene2d.
 * PopupBrightPixels reads the popup's box back from the renderer's target, so a change of selected
 * answer can be checked in the pixels.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.System.Popup;
using Syriren.Engine.Save;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Leaderboards;
using Syriren.Game;
using Syriren.Game.Menu;
using Xunit;

namespace Syriren.Tests
{
    public class QuestTests
    {
        /// <summary>
        /// Waits up to 5 seconds for the menu state "DifficultyIdle", moves the choice with i_key,
        /// confirms with Enter, then waits until the active context is a Scene2d; the tests pass
        /// Left for Easy and Right for Hard.
        /// </summary>
        static void PickDifficulty(GameRunner i_runner, Keys i_key)
        {
            i_runner.Until(() => MainMenuTests.MenuState(i_runner) == "DifficultyIdle", 5f, "the difficulty choice");
            i_runner.Press(i_key);
            i_runner.Press(Keys.Enter);
            i_runner.Until(() => i_runner.ActiveContext is Scene2d, 5f, "the first level");
        }

        /// <summary>Which pixels of the popup's box are bright in the last frame drawn (its text and frames).</summary>
        static bool[] PopupBrightPixels()
        {
            Popup l_popup = ContextManager.Singleton().Popup;
            // GetBox is non-public, so it is invoked by reflection; the rectangle it returns is
            // both the array's size and the region read from the render target.
            Rectangle l_box = (Rectangle)typeof(Popup).GetMethod("GetBox", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(l_popup, null);
            Color[] l_pixels = new Color[l_box.Width * l_box.Height];
            ((RenderTarget2D)Private.Get(Renderer.Singleton, "m_renderTarget")).GetData(0, l_box, l_pixels, 0, l_pixels.Length);
            // A pixel counts as bright when R+G+B exceeds 384: (200,150,50) sums to 400 and is
            // bright, while mid grey (128,128,128) sums to exactly 384 and is not.
            return l_pixels.Select(c => c.R + c.G + c.B > 384).ToArray();
        }

        [Fact]
        public void NewQuestAsksBeforeOverwritingThenStartsTheIntroWithTheDifficultysLives()
        {
            string l_sFolder;
            using (GameRunner l_runner = new GameRunner())
            {
                // The folder is kept so that the second runner opens the save this run writes.
                l_sFolder = l_runner.ConfigFolder;
                MainMenuTests.PressStart(l_runner);
                MainMenuTests.Choose(l_runner, 0);          // New Quest (no save yet: no question)
                PickDifficulty(l_runner, Keys.Left);        // Easy

                Assert.True(GameInfo.Singleton.OnIntroLevel);
                Assert.EndsWith("Intro", ((Scene2d)l_runner.ActiveContext).PlayfieldPath);
                Assert.Equal(5, GameInfo.Singleton.Lives);
                Assert.Equal((int)GameInfo.DifficultyLevels.Easy, l_runner.ReadSave().m_difficulty);
            }

            // With a save already in this folder, Continue Quest takes index 0, so New Quest moves
            // to index 1 and opens a question popup first.
            using (GameRunner l_runner = new GameRunner(l_sFolder))
            {
                MainMenuTests.PressStart(l_runner);
                MainMenuTests.Choose(l_runner, 1);          // New Quest, under Continue Quest
                Assert.True(Syriren.Engine.Context.ContextManager.Singleton().Popup.Visible);
                l_runner.Press(Keys.K);                     // cancel the question: nothing is lost
                Assert.Equal("MainMenuIdle", MainMenuTests.MenuState(l_runner));
                Assert.Equal((int)GameInfo.DifficultyLevels.Easy, l_runner.ReadSave().m_difficulty);

                l_runner.Press(Keys.Enter);                 // New Quest again
                // Snapshot taken while the popup's default answer is selected, to compare against
                // after Left moves the selection.
                bool[] l_noSelected = PopupBrightPixels();
                l_runner.Press(Keys.Left);                  // Yes: the player sees the other answer selected
                Assert.NotEqual(l_noSelected, PopupBrightPixels());
                l_runner.Press(Keys.Enter);
                PickDifficulty(l_runner, Keys.Right);       // Hard

                Assert.Equal(2, GameInfo.Singleton.Lives);
                Assert.Equal((int)GameInfo.DifficultyLevels.Hard, l_runner.ReadSave().m_difficulty);
            }
        }

        [Fact]
        public void ContinueQuestOpensTheWorldMapAndPostsTheSavedScores()
        {
            string l_sFolder;
            using (GameRunner l_runner = new GameRunner())
            {
                l_sFolder = l_runner.ConfigFolder;
                MainMenuTests.PressStart(l_runner);
                // The save fields are set directly and RequestSave writes them, so the second
                // runner's Continue Quest finds world 1 with a score of 4321.
                GameInfo.Singleton.Save.m_iCurrentWorld = 1;
                GameInfo.Singleton.Save.m_bInWorld = false;
                GameInfo.Singleton.Save.m_iScores[1] = 4321;
                SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, PlayerIndex.One);
            }

            using (GameRunner l_runner = new GameRunner(l_sFolder))
            {
                MainMenuTests.PressStart(l_runner);
                MainMenuTests.Choose(l_runner, 0);          // Continue Quest
                l_runner.Until(() => l_runner.ActiveContext is WorldMap, 5f, "the world map");

                // Leaderboard 0 is read for world 1's score; the entries arrive later, hence the
                // wait of up to 2 seconds on EntriesReady.
                LeaderboardBase l_board = LeaderboardManagerBase.Singleton.Leaderboards[0];
                l_board.RequestEntries(1, 10);
                l_runner.Until(() => l_board.EntriesReady, 2f, "the scores");
                Assert.Contains(l_board.Entries, e => e.m_iScore == 4321);
            }
        }
    }
}
