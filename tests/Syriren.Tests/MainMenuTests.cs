/*
 * Drives the title and menus with the keyboard as a player would. PressStart goes from the title
 * to the main menu's idle state, Choose moves the cursor down and accepts, and MenuState reads the
 * current state of a MainMenu or HelpAndOptions context as a string. Tests wait on these states
 * with Until, so each time limit is game time, not wall time. The settings test runs two
 * GameRunners on one config folder to check that a later run reads the saved settings. HelpTests
 * reuse PressStart and Choose to reach Help & Options.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Localisation;
using Syriren.Game;
using Syriren.Game.Menu;
using Syriren.Game.Menu.Control;
using Syriren.System.Input;
using Xunit;

namespace Syriren.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// The title and the main menu are both MainMenu states, so callers tell them apart by this
        /// string. Any other context, such as LeaderboardMenu or HowToPlay, gives an empty string.
        /// </summary>
        public static string MenuState(GameRunner i_runner)
        {
            object l_context = i_runner.ActiveContext;
            return l_context is MainMenu || l_context is HelpAndOptions ? Private.Get(l_context, "m_currentState").ToString() : "";
        }

        /// <summary>From the start: waits for the title, presses Enter, waits for the main menu.</summary>
        public static void PressStart(GameRunner i_runner)
        {
            i_runner.Until(() => i_runner.ActiveContext is MainMenu, 10f, "the title");
            // Waits 2 s (120 frames) on the title before Enter.
            i_runner.Seconds(2f);
            i_runner.Press(Keys.Enter);
            i_runner.Until(() => MenuState(i_runner) == "MainMenuIdle", 5f, "the main menu");
        }

        /// <summary>Moves the main menu's cursor to an item (from the top) and accepts it.</summary>
        public static void Choose(GameRunner i_runner, int i_iDowns)
        {
            // Each Down is a full press and release of six frames, so the menu sees one step per
            // press.
            for (int i = 0; i < i_iDowns; ++i)
            {
                i_runner.Press(Keys.Down);
            }
            i_runner.Press(Keys.Enter);
        }

        [Fact]
        public void PressStartBindsTheKeyboardPlayerAndShowsTheMainMenu()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                PressStart(l_runner);

                Assert.Equal(InputManager.InputType.Keyboard1, GameInfo.Singleton.Players[0].m_controller.GetControllerType());
                Assert.False(Renderer.Singleton.HasNoMouse, "the keyboard-and-mouse player sees the pointer");
                // the keyboard player moves the menu's cursor
                SelectionMenuControl l_items = (SelectionMenuControl)Private.Get(l_runner.ActiveContext, "m_mainMenuSelectionControl");
                // One Down moves the selection exactly one item.
                int l_iBefore = l_items.Selection;
                l_runner.Press(Keys.Down);
                Assert.Equal(l_iBefore + 1, l_items.Selection);

                // a menu with nothing to select, or no items, still moves and resets without looking for an item forever
                foreach (SelectionItem l_item in l_items.Items)
                {
                    // With every item disabled, Down must still return, and Selection must stay
                    // within the item range.
                    l_item.Disabled = true;
                }
                l_runner.Press(Keys.Down);
                Assert.InRange(l_items.Selection, 0, l_items.Items.Count - 1);
                // On an empty list, MoveUp and Reset must return without throwing; the test only
                // needs them to finish.
                l_items.Clear();
                l_items.MoveUp();
                l_items.Reset();
            }
        }

        [Fact]
        public void TheTitleLeftAloneShowsTheAttractModeThenComesBack()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                l_runner.Until(() => l_runner.ActiveContext is MainMenu, 10f, "the title");
                // Idling on the title must reach attract mode within 25 s (1500 frames).
                l_runner.Until(() => l_runner.ActiveContext is AttractMode, 25f, "the attract mode");
                l_runner.Press(Keys.Enter);
                l_runner.Until(() => l_runner.ActiveContext is MainMenu, 5f, "the title again");
            }
        }

        [Fact]
        public void SettingsAreAppliedAtOnceAndKeptInTheSave()
        {
            string l_sFolder;
            using (GameRunner l_runner = new GameRunner())
            {
                l_sFolder = l_runner.ConfigFolder;
                PressStart(l_runner);
                Choose(l_runner, 2);        // Help & Options (no save: New Quest, Rankings, Help & Options, Exit)
                l_runner.Until(() => MenuState(l_runner) == "HelpIdle", 5f, "help and options");
                l_runner.Press(Keys.Down);
                l_runner.Press(Keys.Down);
                l_runner.Press(Keys.Enter);   // Settings
                l_runner.Until(() => MenuState(l_runner) == "SettingsIdle", 5f, "the settings");

                // The first settings row is the language; Right changes it, and the later assert
                // expects index 1.
                l_runner.Press(Keys.Right);   // language: French
                l_runner.Press(Keys.Down);
                l_runner.Press(Keys.Left);    // music volume down, heard at once
                // The lower volume applies during the settings screen, before leaving it.
                Assert.True(AudioManager.Singleton.MusicVolume < 1f);

                l_runner.Press(Keys.K);
                l_runner.Until(() => MenuState(l_runner) == "HelpIdle", 5f, "back to help and options");
                // After K backs out, the language is 1 and the save file exists.
                Assert.Equal(1, LocManager.Singleton.CurrentLanguage);
                Assert.True(File.Exists(l_runner.SavePath));
            }

            // The second runner reuses the folder and so reads the same save. Its constructor
            // drops the singletons, as a new process would.
            using (GameRunner l_runner = new GameRunner(l_sFolder))
            {
                // Language and volume are set back to defaults, so the asserts after PressStart
                // pass only if the values come from the save.
                LocManager.Singleton.CurrentLanguage = 0;
                AudioManager.Singleton.MusicVolume = 1f;
                PressStart(l_runner);
                Assert.Equal(1, LocManager.Singleton.CurrentLanguage);
                Assert.True(AudioManager.Singleton.MusicVolume < 1f);
            }
        }

        [Fact]
        public void RankingsListTheBoardsAndGoBackToTheMainMenu()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                PressStart(l_runner);
                // The score is posted before Rankings opens, so the board is expected to list it
                // after one second there.
                LeaderboardManagerBase.Singleton.Leaderboards[0].PostScore(1234);
                Choose(l_runner, 1);        // Rankings
                l_runner.Until(() => l_runner.ActiveContext is LeaderboardMenu, 5f, "the rankings");
                l_runner.Seconds(1f);

                LeaderboardBase l_board = LeaderboardManagerBase.Singleton.Leaderboards[0];
                Assert.True(l_board.EntriesReady);
                Assert.Contains(l_board.Entries, e => e.m_iScore == 1234);

                l_runner.Press(Keys.K);
                l_runner.Until(() => MenuState(l_runner) == "MainMenuIdle", 5f, "the main menu");
            }
        }

        [Fact]
        public void ExitFadesOutAndClosesTheGame()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                PressStart(l_runner);
                Choose(l_runner, 3);        // Exit
                // Only the ContextManager's ShouldExit flag is checked; Dispose then closes the
                // game.
                l_runner.Until(() => ContextManager.Singleton().ShouldExit, 5f, "the exit");
            }
        }
    }
}

namespace Syriren.Tests
{
    public class HelpTests
    {
        /// <summary>
        /// Help &amp; Options is item 2 of the main menu when there is no save.
        /// </summary>
        static void ToHelp(GameRunner i_runner)
        {
            MainMenuTests.PressStart(i_runner);
            MainMenuTests.Choose(i_runner, 2);
            i_runner.Until(() => MainMenuTests.MenuState(i_runner) == "HelpIdle", 5f, "help and options");
        }

        [Fact]
        public void ControlsHowToPlayAndCreditsOpenFromHelpAndOptions()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                ToHelp(l_runner);

                // Enter on the first item opens How to Play.
                l_runner.Press(Keys.Enter);                 // How to Play: its slides
                l_runner.Until(() => l_runner.ActiveContext is HowToPlay, 5f, "how to play");
                l_runner.Seconds(0.5f);
                l_runner.Press(Keys.Right);
                // One Right moves from slide 0 to slide 1.
                Assert.Equal(1, (int)Private.Get(l_runner.ActiveContext, "m_iCurrentSlide"));
                l_runner.Press(Keys.Left);
                // Two Lefts from slide 1 pass slide 0 and wrap to the last slide, index
                // m_slides.Length - 1.
                l_runner.Press(Keys.Left);                  // before the first slide: the last one
                Assert.Equal(((object[])Private.Get(l_runner.ActiveContext, "m_slides")).Length - 1, (int)Private.Get(l_runner.ActiveContext, "m_iCurrentSlide"));
                l_runner.Press(Keys.K);
                l_runner.Until(() => MainMenuTests.MenuState(l_runner) == "HelpIdle", 5f, "help and options again");

                l_runner.Press(Keys.Down);                  // Controls
                l_runner.Press(Keys.Enter);
                l_runner.Until(() => MainMenuTests.MenuState(l_runner) == "ControlsIdle", 5f, "the controls");
                l_runner.Press(Keys.K);
                l_runner.Until(() => MainMenuTests.MenuState(l_runner) == "HelpIdle", 5f, "help and options again");

                SelectionMenuControl l_items = (SelectionMenuControl)Private.Get(l_runner.ActiveContext, "m_mainSelection");
                // Down is pressed until the selection reaches index 3, the Credits item.
                while (l_items.Selection != 3)              // Credits
                {
                    l_runner.Press(Keys.Down);
                }
                l_runner.Press(Keys.Enter);
                l_runner.Until(() => MainMenuTests.MenuState(l_runner) == "CreditsIdle", 5f, "the credits");
                // The credits move to page 1 on their own within 15 s, with no key pressed.
                l_runner.Until(() => (int)Private.Get(l_runner.ActiveContext, "m_iCreditPage") == 1, 15f, "the next credits page");
            }
        }
    }
}
