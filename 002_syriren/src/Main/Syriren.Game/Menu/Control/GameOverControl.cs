/*
 * Runs the in-level game-over overlay: a title animation plus a vertical menu of texture items
 * whose visibility depends on continues, coins, the intro level and save settings. The chosen
 * outcome is applied once the overlay has animated away. The owner calls Init once, Show to start,
 * and Tick, Render and the input methods each frame; Resume reports when play may restart. Show
 * enters StateShow, which closes the drapes and picks visible items. StateShowGameOver then plays
 * the title and StateIdle accepts input. A choice records m_destination and passes through
 * StateHideGameOver to StateHidden, which applies it. Continue and retry outcomes end in
 * StateOpenDoors, where m_bOpenDoors lets Resume return true; quitting switches context directly
 * or through a popup.
 */
using System;
using Microsoft.Xna.Framework;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Controller;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Save;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.System.Popup;
using Syriren.Game;
using Syriren.Game.Data;
using Syriren.System.FSM;

namespace Syriren.Game.Menu.Control
{
    public class GameOverControl
    {
        // Static Data
        // -----------

        struct MenuItem
        {
            /// <summary>
            /// Texture name suffixes for an item's selected and idle looks. Init prefixes both with
            /// a localised string.
            /// </summary>
            public string m_selected;
            public string m_unselected;
            public MenuItem(string i_sSelected, string i_sUnselected) { m_selected = i_sSelected; m_unselected = i_sUnselected; }
        }

        static readonly Vector2 GAMEOVER_TEXTFX_POS = new Vector2(192.0f, 49.0f);
        static readonly Vector2 GAMEOVER_SELECTION_POS = new Vector2(192.0f, 88.0f);
        static readonly Vector2 GAMEOVER_BOX_OFFSET = new Vector2(0.0f, 18.0f);
        /// <summary>
        /// Coins charged by the Continue0Left and ContinueCash choices.
        /// </summary>
        private const int GAMEOVER_CONTINUE_COST = 250;
        private const string GAMEOVER_TEXTFX = "2d\\Animations\\Menus\\TextFX\\TextGameOver\\Textgameover";
        private const string GAMEOVER_CURSOR = "2d\\Animations\\Menus\\Cursor\\Cursor";
        /// <summary>
        /// Indexed by MenuSelection, so its order and length must match the enum. Init reads one
        /// entry per enum value below Count.
        /// </summary>
        static MenuItem[] GAMEOVER_ITEMS = new MenuItem[]
        {
            new MenuItem("Continue3_select", "Continue3_idle"),
            new MenuItem("Continue2_select", "Continue2_idle"),
            new MenuItem("Continue1_select", "Continue1_idle"),
            new MenuItem("Continue0_select", "Continue0_select"),
            new MenuItem("Continue_select", "Continue_idle"),
            new MenuItem("Retry_select", "Retry_idle"),
            new MenuItem("BackToVillage_select", "BackToVillage_idle"),
            new MenuItem("SaveQuit_select", "SaveQuit_idle"),
            new MenuItem("RetryIntro_select", "RetryIntro_idle"),
            new MenuItem("Quit_select", "Quit_idle")
        };

        // Members
        // -------

        private enum MenuSelection
        {
            Continue3Left,
            Continue2Left,
            Continue1Left,
            Continue0Left,
            ContinueCash,
            RetryWorld,
            BackToVillage,
            SaveAndQuit,
            Retry,
            Quit,
            Count
        }

        /// <summary>
        /// Together with m_bAcceptInput, this gates PressUp, PressDown and Accept.
        /// </summary>
        private bool m_bEnabled = false;
        private bool m_bAcceptInput = false;
        /// <summary>
        /// True only while the FSM is in StateOpenDoors. Resume reads it.
        /// </summary>
        private bool m_bOpenDoors = false;
        /// <summary>
        /// Mouse visibility captured on entering StateIdle, so leaving that state hides the cursor
        /// only if it was hidden before.
        /// </summary>
        private bool m_bPreviousMouseVisible;
        private AnimatedObject2d m_title = new AnimatedObject2d();
        private SelectionMenuControl m_selectionControl = new SelectionMenuControl();
        private FSM m_fsm = new FSM();
        /// <summary>
        /// Count serves as "no pending outcome". StateHidden acts only while the value is something
        /// else.
        /// </summary>
        private MenuSelection m_destination = MenuSelection.Count;

        public bool Visible
        { 
            // Only the title's visibility is read, but the setter changes both the title and the
            // menu.
            get { return m_title.Visible; }
            set { m_title.Visible = value; m_selectionControl.Visible = value; } 
        }
        public bool Finished
        {
            // Reports whether the current title animation has finished, whether it is the show or
            // the hide animation.
            get { return m_title.Finished; }
        }
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        // Methods
        // -------

        public GameOverControl()
        {
        }

        public void Init()
        {
            // Resets the state machine. Show must be called afterwards to enter the first state.
            m_fsm.Init();

            m_title.AnimationSetPath = GAMEOVER_TEXTFX;
            m_title.SetPosition(GAMEOVER_TEXTFX_POS);
            m_title.AlignScreen = true;

            m_selectionControl.Position2D = GAMEOVER_SELECTION_POS;
            m_selectionControl.Offset = GAMEOVER_BOX_OFFSET;
            m_selectionControl.CursorAnim = GAMEOVER_CURSOR;
            m_selectionControl.MoveSound = (int)SoundIDs.MenuMove;

            m_bOpenDoors = false;

            // Cleared first so that calling Init again rebuilds the list instead of appending
            // duplicates.
            m_selectionControl.Items.Clear();
            for (int i = 0; i < (int)MenuSelection.Count; i++)
            {
                // One item per MenuSelection value, in enum order, so the item index equals the
                // enum value used in Accept and StateShow. The description is left empty.
                m_selectionControl.Add(new TextureSelectionItem(
                        LocManager.Singleton.GetString(269) + GAMEOVER_ITEMS[i].m_selected, 
                        LocManager.Singleton.GetString(269) + GAMEOVER_ITEMS[i].m_unselected,
                        ""));
            }

            // Input stays off until StateIdle is entered.
            m_bAcceptInput = false;
        }

        public void Uninit()
        {
            m_fsm.Uninit();
        }

        public void Show()
        {
            // Clears any outcome left from a previous game over before the states run again.
            m_destination = MenuSelection.Count;
            m_fsm.SetState(StateShow);
            m_bOpenDoors = false;
            Enabled = true;
            AudioManager.Singleton.PlayMusic("Audio\\Music\\BGM_GameOver", true);
        }

        /// <summary>
        /// Starts the outro. Leaving StateIdle turns input off, so no second choice can be made
        /// while hiding.
        /// </summary>
        private void Hide()
        {
            m_fsm.ChangeState(StateHideGameOver);
        }

        public void PressUp()
        {
            if (Enabled && m_bAcceptInput)
            {
                m_selectionControl.MoveUp();
            }
        }

        public void PressDown()
        {
            if (Enabled && m_bAcceptInput)
            {
                m_selectionControl.MoveDown();
            }
        }

        public void Accept(bool i_bMouseClick)
        {
            // A mouse click counts only when the pointer is over an item. Keyboard or pad accept
            // always takes the current selection. The accept sound plays for every accepted press,
            // including quits that open a popup.
            if (Enabled && m_bAcceptInput && (!i_bMouseClick || m_selectionControl.IsMouseOverAnItem()))
            {
                AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);

                switch ((MenuSelection)m_selectionControl.Selection)
                {
                    case MenuSelection.RetryWorld:
                        {
                            // The world is ended and restarted right away. The level itself is
                            // entered later, through LevelInfoData.GotoLevel in StateHidden.
                            GameInfo.Singleton.EndWorld(false, false);
                            GameInfo.Singleton.StartWorld();

                            m_destination = MenuSelection.RetryWorld;
                            Hide();
                        }
                        break;

                    case MenuSelection.BackToVillage:
                        {
                            m_destination = MenuSelection.BackToVillage;
                            Hide();
                        }
                        break;

                    // Free continues: the item for the current count is hidden and the next one
                    // shown. For example, Continue3Left at index 0 gives way to Continue2Left at
                    // index 1, matching the decremented count. The outcome is then shared with
                    // paid continues.
                    case MenuSelection.Continue3Left:
                    case MenuSelection.Continue2Left:
                    case MenuSelection.Continue1Left:
                        {
                            GameInfo.Singleton.Continues--;

                            int selection = m_selectionControl.Selection;
                            m_selectionControl.Items[selection].Hidden = true;
                            m_selectionControl.Items[selection + 1].Hidden = false;
                            m_selectionControl.RefreshPositioning();
                            m_selectionControl.Selection = selection + 1;

                            // Continue0Left is reused as the single "continue in place" outcome
                            // for both free and paid continues.
                            m_destination = MenuSelection.Continue0Left;
                            Hide();
                        }
                        break;

                    case MenuSelection.Continue0Left:
                    case MenuSelection.ContinueCash:
                        {
                            GameInfo info = GameInfo.Singleton;
                            // No balance check is made here. StateShow reveals ContinueCash only
                            // when Coins is at least the cost and no continues remain.
                            info.Coins -= GAMEOVER_CONTINUE_COST;
                            info.MoneySpentInWorld += GAMEOVER_CONTINUE_COST;
                            m_destination = MenuSelection.Continue0Left;
                            Hide();
                        }
                        break;

                    case MenuSelection.Retry:
                        {
                            m_destination = MenuSelection.Retry;
                            Hide();
                        }
                        break;

                    case MenuSelection.Quit:
                    case MenuSelection.SaveAndQuit:
                        {
                            // In world 0 the menu quits immediately. In any other world a yes/no
                            // popup asks first, and QuitWorld handles the answer.
                            if (GameInfo.Singleton.CurrentWorld == 0)
                            {
                                GameInfo.Singleton.EndWorld(false, false);
                                Renderer.Singleton.IsMouseVisible = false;
                                ContextManager.Singleton().SwitchToContext("Syriren.Game.Menu.MainMenu", 1, Color.Black);
                            }
                            else
                            {
                                ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString(48), PopupType.YesNo, QuitWorld);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Popup callback. A "no" answer does nothing, leaving the menu in StateIdle for another
        /// choice.
        /// </summary>
        private void QuitWorld(bool i_bContinue)
        {
            if (i_bContinue)
            {
                GameInfo.Singleton.EndWorld(false, false);
                Renderer.Singleton.IsMouseVisible = false;
                ContextManager.Singleton().SwitchToContext("Syriren.Game.Menu.MainMenu", 1, Color.Black);
            }
        }

        public bool Resume()
        {
            // Play may resume only after the doors state is entered and the context manager
            // reports ready.
            return ContextManager.Singleton().Ready && m_bOpenDoors;
        }

        public void Tick(GameTime i_gameTime)
        {
            // The FSM is ticked before the animations, so an animation started by a state change
            // runs from the same frame.
            m_fsm.Tick(i_gameTime);
            m_title.Tick(i_gameTime);
            m_selectionControl.Tick(i_gameTime);
        }

        public void Render()
        {
            if (Visible)
            {
                m_title.Render();
                m_selectionControl.Render();
            }
        }

        public void StateShow(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        ContextManager.Singleton().CloseDrapes();
                        GameInfo info = GameInfo.Singleton;

                        // On the intro level the continue, village and world-retry items are
                        // hidden, and Retry is the only restart choice shown.
                        bool disableContinues = info.OnIntroLevel;
                        // Save and Quit is hidden when the mayor intro has not been seen or the
                        // player will not save. Exactly one of Save and Quit or Quit is shown.
                        bool hideSaveQuit = !info.Save.m_bSeenMayorIntro || SaveSystemBase.Singleton.PlayerWontSave;

                        bool disableSceneChange = disableContinues;
                        int continues = info.Continues;

                        // Example: with 2 continues only Continue2Left is shown. With 0 continues
                        // and at least 250 coins, ContinueCash is shown instead.
                        m_selectionControl.Items[(int)MenuSelection.Continue3Left].Hidden = disableSceneChange || !(continues == 3);
                        m_selectionControl.Items[(int)MenuSelection.Continue2Left].Hidden = disableSceneChange || !(continues == 2);
                        m_selectionControl.Items[(int)MenuSelection.Continue1Left].Hidden = disableSceneChange || !(continues == 1);
                        // Always hidden when the menu opens. It is revealed only by the
                        // free-continue branch in Accept.
                        m_selectionControl.Items[(int)MenuSelection.Continue0Left].Hidden = true;
                        m_selectionControl.Items[(int)MenuSelection.ContinueCash].Hidden = disableSceneChange || GameInfo.Singleton.Coins < GAMEOVER_CONTINUE_COST || continues > 0;

                        m_selectionControl.Items[(int)MenuSelection.BackToVillage].Hidden = disableContinues;
                        m_selectionControl.Items[(int)MenuSelection.RetryWorld].Hidden = disableContinues;

                        m_selectionControl.Items[(int)MenuSelection.SaveAndQuit].Hidden = hideSaveQuit;
                        m_selectionControl.Items[(int)MenuSelection.Quit].Hidden = !hideSaveQuit;

                        m_selectionControl.Items[(int)MenuSelection.Retry].Hidden = !disableContinues;
                        // Re-lays out the list after the visibility changes.
                        m_selectionControl.RefreshPositioning();
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // Waits for the drape close started in Enter to finish before showing the
                        // title.
                        if (ContextManager.Singleton().Ready)
                        {
                            m_fsm.ChangeState(StateShowGameOver);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateShowGameOver(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        Visible = true;

                        // The menu is not ready while the title plays. Exit sets it ready once the
                        // title animation finishes.
                        m_selectionControl.Ready = false;
                        m_selectionControl.Selection = 0;

                        m_title.CurrentAnimation = 0;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        if (m_title.Finished)
                        {
                            m_fsm.ChangeState(StateIdle);
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    {
                        m_selectionControl.Ready = true;
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_bAcceptInput = true;
                        // The cursor is forced visible while choosing, and the previous state is
                        // restored in Exit.
                        m_bPreviousMouseVisible = Renderer.Singleton.IsMouseVisible;
                        if (!m_bPreviousMouseVisible)
                        {
                            Renderer.Singleton.IsMouseVisible = true;
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    {
                        m_bAcceptInput = false;
                        if (!m_bPreviousMouseVisible)
                        {
                            Renderer.Singleton.IsMouseVisible = false;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateHideGameOver(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Animation index 1 is the hide animation, while StateShowGameOver plays
                        // index 0.
                        m_title.CurrentAnimation = 1;
                    }
                    break;

                case FSM.StateStep.Update:
                    {
                        // On the first finished update the overlay is hidden. The next finished
                        // update moves to StateHidden, so one update passes with nothing drawn.
                        if (m_title.Finished)
                        {
                            if (Visible)
                            {
                                Visible = false;
                            }
                            else
                            {
                                m_fsm.ChangeState(StateHidden);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateHidden(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Update:
                    // The outcome is applied once and then reset to Count. A quit choice never
                    // sets it, so StateHidden then does nothing.
                    if (m_destination != MenuSelection.Count)
                    {
                        GameInfo info = GameInfo.Singleton;

                        switch (m_destination)
                        {
                            case MenuSelection.RetryWorld:
                                // The world was already restarted in Accept, so only the level is
                                // entered here.
                                LevelInfoData.GotoLevel(false);
                                break;

                            case MenuSelection.BackToVillage:
                                {
                                    // World and level are set to 0 before EndWorld and before
                                    // entering the level.
                                    info.CurrentWorld = 0;
                                    info.CurrentLevel = 0;
                                    GameInfo.Singleton.EndWorld(false, false);
                                    GameInfo.Singleton.ResetLives();
                                    LevelInfoData.GotoLevel(false);
                                }
                                break;

                            case MenuSelection.Continue0Left:
                                {
                                    // An in-place continue resets lives and the current level
                                    // without restarting the world.
                                    info.ResetLives();
                                    info.ResetLevel();
                                    LevelInfoData.PlayLevelMusic();

                                    m_fsm.ChangeState(StateOpenDoors);
                                    // The scene is reset after the state change to StateOpenDoors.
                                    Scene2d.Active.Reset();
                                }
                                break;

                            case MenuSelection.Retry:
                                {
                                    // Restarts the whole world, then the level and lives. This is
                                    // the only restart offered on the intro level.
                                    GameInfo.Singleton.EndWorld(false, false);
                                    GameInfo.Singleton.StartWorld();
                                    GameInfo.Singleton.ResetLevel();
                                    info.ResetLives();
                                    LevelInfoData.PlayLevelMusic();

                                    m_fsm.ChangeState(StateOpenDoors);
                                    Scene2d.Active.Reset();
                                }
                                break;
                        }

                        m_destination = MenuSelection.Count;
                    }
                    break;

                default:
                    break;
            }
        }

        public void StateOpenDoors(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Sets the drape position to the active scene's horizontal offset as the doors
                    // state begins.
                    ContextManager.Singleton().DrapePos = Scene2d.Active.Offset.X;
                    m_bOpenDoors = true;
                    break;

                case FSM.StateStep.Update:
                    break;

                case FSM.StateStep.Exit:
                    // Cleared on exit so Resume stops reporting true once the FSM leaves this
                    // state.
                    m_bOpenDoors = false;
                    break;
            }
        }
    }
}
