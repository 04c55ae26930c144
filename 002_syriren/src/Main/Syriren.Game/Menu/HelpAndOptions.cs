/*
 * Runs the help-and-options book menu. A main list leads to a how-to-play context, a controls
 * page, a settings page and a series of credit pages, and each page is shown by flipping its
 * animations in and out with a page turn in between. The MenuBase state machine (m_fsm) moves each
 * page through Appear, Idle and Disappear states, and every page change passes through
 * StateTurnPage, which reads m_destination to choose the next page. The input overrides act only
 * when m_currentState names an idle state, so presses made during transitions do nothing. Settings
 * edits take effect at once, except the language, which is applied when the settings page closes
 * and then triggers ReloadLanguage.
 */
using System;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Graphics.Font;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Menu.Control;
using Syriren.System.FSM;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.System.Input;
using Syriren.Engine.Audio;

namespace Syriren.Game.Menu
{
    /// <summary>
    /// Menu context whose pages are animated objects that all exist at once; the states show and
    /// hide them by setting Visible and choosing Flip or Unflip animations.
    /// </summary>
    public class HelpAndOptions : MenuBase
    {
        private const string HELPOPTIONS_BACKGROUND = @"Menu\menubg_book";
        private const string HELPOPTIONS_CURSOR = @"2d\Animations\Menus\Cursor\Cursor";
        private const string HELPOPTIONS_PAGE = @"2d\Animations\Menus\Page\Page";
        /// <summary>
        /// The index into this array is the value the Language control holds; LanguageChanged
        /// copies it to m_iCurrentLanguage, and StateSettingsDisappear writes it straight to
        /// LocManager.CurrentLanguage.
        /// </summary>
        private static readonly string[] HELPOPTIONS_LANGUAGES = new string[] { "English", "Français" };

        //Global Variables
        private bool m_bLanguageChanged;
        /// <summary>
        /// Pending language index. Init seeds it from LocManager, and the Language control changes
        /// it. It is pushed to LocManager only when the settings page disappears, which also sets
        /// m_bLanguageChanged so that StateTurnPage rebuilds the localised objects.
        /// </summary>
        private int m_iCurrentLanguage;

        //Help Options Main
        private static readonly int[] HELPOPTIONS_MAIN_SELECTION = { 246, 247, 248, 249 };
        /// <summary>
        /// The main list items are centred on this point, and each following item sits
        /// HELPOPTIONS_BOX_OFFSET lower, so with four items the rows are at Y 86, 104, 122 and 140.
        /// </summary>
        private static readonly Vector2 HELPOPTIONS_BOX_START_POS = new Vector2(192f, 86f);
        private static readonly Vector2 HELPOPTIONS_BOX_OFFSET = new Vector2(0f, 18f);
        private static readonly Vector2 HELPOPTIONS_TITLE_POS = new Vector2(192f, 21f);
        /// <summary>
        /// The page-turn animation is placed at the origin.
        /// </summary>
        private static readonly Vector2 HELPOPTIONS_PAGE_POS = new Vector2(0f, 0f);

        private AnimatedObject2d m_helpOptionsTitle = new AnimatedObject2d();
        /// <summary>
        /// Rebuilt by ReloadLanguage with one item per MenuMainSelection entry; its Selection index
        /// is cast directly to MenuMainSelection in Accept.
        /// </summary>
        private SelectionMenuControl m_mainSelection = new SelectionMenuControl();
        private AnimatedObject2d m_page = new AnimatedObject2d();

        //Help Page
        private static readonly Vector2 HELPOPTIONS_CONTROLS_TITLE_POS = new Vector2(192f, 35f);
        /// <summary>
        /// Position of the controller picture on the controls page, below its title at Y 35.
        /// </summary>
        private static readonly Vector2 HELPOPTIONS_CONTROLLER_POS = new Vector2(98f, 64f);

        private AnimatedObject2d m_controlsTitle = new AnimatedObject2d();
        private AnimatedObject2d m_controllerAnim = new AnimatedObject2d();

        // Settings
        private struct SettingsInfo
        {
            /// <summary>
            /// Holds a localisation string ID, not a path; ReloadLanguage passes it to
            /// LocManager.GetString and uses the result as the row's animation path.
            /// </summary>
            public int AnimPath;
            /// <summary>
            /// Passed to SettingsControl.Init as the width of the row's option area.
            /// </summary>
            public int OptionWidth;
            /// <summary>
            /// Type created with Activator.CreateInstance for the row, so it needs a public
            /// parameterless constructor and must derive from SettingsControl.
            /// </summary>
            public Type ControlType;

            public SettingsInfo(int i_animPath, int i_width, Type i_type)
            {
                AnimPath = i_animPath;
                OptionWidth = i_width;
                ControlType = i_type;
            }
        }

        private static readonly Vector2 HELPOPTIONS_SETTINGS_TITLE_POS = new Vector2(192f, 25f);
        private static readonly Vector2 HELPOPTIONS_SETTINGS_POS = new Vector2(112f, 56f);
        /// <summary>
        /// Mouse hit area for the settings rows. It starts at the settings position (112, 56) and
        /// is 162 wide by 108 high. That height equals six rows times the 18-pixel row step, so
        /// StateSettingsIdle can split it evenly to map a mouse Y to a row.
        /// </summary>
        private static readonly Rectangle HELPOPTIONS_SETTINGS_ZONE = new Rectangle((int)HELPOPTIONS_SETTINGS_POS.X, (int)HELPOPTIONS_SETTINGS_POS.Y, 162, 108);
        /// <summary>
        /// Added to a row's top-left corner so the single cursor sits 2 pixels right of and below
        /// the row.
        /// </summary>
        private static readonly Vector2 HELPOPTIONS_SINGLE_CURSOR_OFFSET = new Vector2(2f, 2f);
        private const string HELPOPTIONS_SINGLE_CURSOR = @"2d\Animations\Menus\Inventory\SingleCursor\Singlecursor";
        /// <summary>
        /// Vertical step between settings rows. ReloadLanguage uses it to lay out the controls, and
        /// StateSettingsIdle uses it to place the cursor.
        /// </summary>
        private const float HELPOPTIONS_SETTINGS_OFFSET_Y = 18f;
        /// <summary>
        /// Index 0 is OFF and 1 is ON; the Vibration and Fullscreen callbacks treat Value == 1 as
        /// on, and UpdateSettingValues writes 1 or 0 to match.
        /// </summary>
        private static readonly String[] HELPOPTIONS_ONOFF_OPTIONS = { "OFF", "ON" };

        /// <summary>
        /// Entry i configures control i, so the order must follow SettingsSelection: Language,
        /// Music, SoundFX, Vibration, Fullscreen, PaddleSpeed. Every entry uses
        /// SettingsControlValue, which the casts in ReloadLanguage, UpdateSettingValues and the
        /// callbacks rely on.
        /// </summary>
        private static readonly SettingsInfo[] HELPOPTIONS_SETTINGS_INFO =
        {
            new SettingsInfo(259, 56, typeof(SettingsControlValue)),
            new SettingsInfo(255, 34, typeof(SettingsControlValue)),
            new SettingsInfo(256, 34, typeof(SettingsControlValue)),
            new SettingsInfo(258, 22, typeof(SettingsControlValue)),
            new SettingsInfo(257, 22, typeof(SettingsControlValue)),
            new SettingsInfo(253, 22, typeof(SettingsControlValue))
        };

        /// <summary>
        /// The values double as indices into m_settingsControl and HELPOPTIONS_SETTINGS_INFO, and
        /// Count sizes the array and every loop over the rows.
        /// </summary>
        private enum SettingsSelection
        {
            Language = 0,
            Music = 1,
            SoundFX = 2,
            Vibration = 3,
            Fullscreen = 4,
            PaddleSpeed = 5,
            Count = 6
        }

        private AnimatedObject2d m_settingsTitle = new AnimatedObject2d();
        /// <summary>
        /// One control per settings row. ReloadLanguage replaces all of them with new instances, so
        /// any value held before a reload is lost until UpdateSettingValues runs again.
        /// </summary>
        private SettingsControl[] m_settingsControl = new SettingsControl[(int)SettingsSelection.Count];
        private AnimatedObject2d m_singleCursorAnim = new AnimatedObject2d();
        /// <summary>
        /// Highlighted settings row, from 0 to Count-1. It resets to 0 whenever the settings page
        /// becomes idle, and moves through up and down presses (with wrap-around) or mouse hover.
        /// </summary>
        private int m_iSettingsSelection = 0;

        //Credits
        private static readonly Vector2 HELPOPTIONS_CREDITS_POS = new Vector2(192f, 99f);
        /// <summary>
        /// Number of credit pages shown in a row before the credits return to the main list.
        /// </summary>
        private const int HELPTIONS_NB_CREDITS_PAGE = 3;
        /// <summary>
        /// Current credit page. It selects the animation pair in StateCreditsAppear and
        /// StateCreditsDisappear, is incremented on each credits-disappear exit, and is reset to 0
        /// by StateTurnPage before the credits start.
        /// </summary>
        private int m_iCreditPage = 0;
        private AnimatedObject2d m_credits = new AnimatedObject2d();
        /// <summary>
        /// Seconds each credit page stays idle before it turns by itself.
        /// </summary>
        private const float HELPTIONS_CREDITS_PAGE_DURATION = 10f;
        /// <summary>
        /// Counts down from HELPTIONS_CREDITS_PAGE_DURATION while a credit page is idle.
        /// </summary>
        private float m_fCreditTimer = 0f;

        /// <summary>
        /// Target page that StateTurnPage opens once the page-turn animation finishes.
        /// </summary>
        private enum Destination
        {
            HelpOptions = 0,
            Controls = 1,
            Settings = 2,
            Credits = 3
        }

        /// <summary>
        /// Set by Accept or Cancel just before a Disappear state starts. StateCreditsDisappear also
        /// reads it, to tell a cancel from an automatic page advance.
        /// </summary>
        private Destination m_destination;

        /// <summary>
        /// Gates input: PressedUp, PressedDown, Accept and Cancel act only in the idle states, and
        /// every Appear, Disappear and page-turn state leaves it at Unhandled.
        /// </summary>
        private HelpState m_currentState;

        /// <summary>
        /// Unhandled covers all transition states; each other value is set on entering the matching
        /// Idle state and cleared on leaving it.
        /// </summary>
        private enum HelpState
        {
            Unhandled = 0,
            HelpIdle,
            SettingsIdle,
            ControlsIdle,
            CreditsIdle
        }

        /// <summary>
        /// The order matches the items added in ReloadLanguage and the string IDs in
        /// HELPOPTIONS_MAIN_SELECTION.
        /// </summary>
        private enum MenuMainSelection
        {
            HowToPlay = 0,
            Controls,
            Settings,
            Credits,
            Count
        }

        /// <summary>
        /// Starts with the A and B buttons active and the book background; the states later narrow
        /// ActiveButtons to B alone or to none.
        /// </summary>
        public HelpAndOptions() : base(Buttons.A | Buttons.B, HELPOPTIONS_BACKGROUND) { }

        /// <summary>
        /// Sets up the non-localised objects, builds the localised ones and starts the state
        /// machine. Every object begins hidden, so nothing shows until StateHelpAppear.
        /// </summary>
        public override void Init()
        {
            base.Init();
            
            // Starts the pending language equal to the active one, so closing the settings page
            // without changing the language does not trigger a reload.
            m_iCurrentLanguage = Engine.System.Localisation.LocManager.Singleton.CurrentLanguage;


            // The page is built once here rather than in ReloadLanguage, because its path is a
            // constant and not a localised string.
            m_page.AnimationSetPath = HELPOPTIONS_PAGE;
            m_page.SetPosition(HELPOPTIONS_PAGE_POS);
            m_page.Visible = false;

            m_singleCursorAnim.AnimationSetPath = HELPOPTIONS_SINGLE_CURSOR;
            m_singleCursorAnim.Visible = false;

            // Builds every localised object. StateTurnPage calls it again after a language change.
            ReloadLanguage();

            //Finalisation...
            m_currentState = HelpState.Unhandled;
            // StateStart switches to StateHelpAppear on its first Update, so the menu appears one
            // update after Init.
            m_fsm.SetState(new FSM.State(StateStart));
            // The mouse is shown for this menu and hidden again in Uninit.
            Renderer.Singleton.IsMouseVisible = true;
        }

        /// <summary>
        /// Rebuilds every object whose animation path comes from LocManager.GetString. It leaves
        /// each one hidden, configures the settings rows and their callbacks, resets the credit
        /// page and clears m_bLanguageChanged. It is called from Init and from StateTurnPage, where
        /// all of these objects are hidden, so rebuilding them does not disturb anything on screen.
        /// </summary>
        private void ReloadLanguage()
        {

            m_helpOptionsTitle.AnimationSetPath = LocManager.Singleton.GetString(250);
            m_helpOptionsTitle.SetPosition(HELPOPTIONS_TITLE_POS);
            m_helpOptionsTitle.Visible = false;

            // Clears the list before adding items, so a reload does not add a second set.
            m_mainSelection.Clear();
            for (int iItem = 0; iItem < (int)MenuMainSelection.Count; iItem++)
            {
                m_mainSelection.Add(new AnimatedSelectionItem(LocManager.Singleton.GetString(HELPOPTIONS_MAIN_SELECTION[iItem]),
                                                           3, 2, 2));
            }
            m_mainSelection.CursorAnim = HELPOPTIONS_CURSOR;
            m_mainSelection.Visible = false;
            m_mainSelection.Position2D = HELPOPTIONS_BOX_START_POS;
            m_mainSelection.Centered = true;
            m_mainSelection.Offset = HELPOPTIONS_BOX_OFFSET;
            m_mainSelection.MoveSound = (int)SoundIDs.MenuMove;
            // Recomputes item positions after Position2D, Centered and Offset have been set.
            m_mainSelection.RefreshPositioning();

            m_controlsTitle.AnimationSetPath = LocManager.Singleton.GetString(260);
            m_controlsTitle.SetPosition(HELPOPTIONS_CONTROLS_TITLE_POS);
            m_controlsTitle.Visible = false;

            m_controllerAnim.AnimationSetPath = LocManager.Singleton.GetString(276);
            m_controllerAnim.SetPosition(HELPOPTIONS_CONTROLLER_POS);
            m_controllerAnim.Visible = false;

            m_settingsTitle.AnimationSetPath = LocManager.Singleton.GetString(252);
            m_settingsTitle.SetPosition(HELPOPTIONS_SETTINGS_TITLE_POS);
            m_settingsTitle.Visible = false;

            // Row layout starts at (112, 56) and moves down 18 pixels per control, so row 5
            // (PaddleSpeed) is at Y 146.
            Vector2 pos = HELPOPTIONS_SETTINGS_POS;
            // The options font's baseline decides the vertical text offset that is given to every
            // row.
            GameFontInfo gameFontInfo = (GameFontInfo)Renderer.Singleton.Fontmanager.GetFontInfo((int)FontData.FontType.FontType_Options);
            for (int i = 0; i < (int)SettingsSelection.Count; i++)
            {
                // Creates a new control of the row's configured type; the previous instances are
                // dropped.
                m_settingsControl[i] = (SettingsControl)Activator.CreateInstance(HELPOPTIONS_SETTINGS_INFO[i].ControlType);
                m_settingsControl[i].Init(LocManager.Singleton.GetString(HELPOPTIONS_SETTINGS_INFO[i].AnimPath), pos, HELPOPTIONS_SETTINGS_INFO[i].OptionWidth);
                m_settingsControl[i].Visible = false;
                m_settingsControl[i].FontType = (int)FontData.FontType.FontType_Options;
                // Places each row's text two pixels above the options font baseline.
                m_settingsControl[i].TextOffsetY = gameFontInfo.Font.Baseline - 2;
                pos.Y += HELPOPTIONS_SETTINGS_OFFSET_Y;
            }

            // Fullscreen, Language and Vibration are list controls with fixed choices and
            // CanHoldToChange turned off. The numeric rows keep the control's default for that
            // setting.
            m_settingsControl[(int)SettingsSelection.Fullscreen].Callback = FullscreenChanged;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Fullscreen]).Choices = HELPOPTIONS_ONOFF_OPTIONS;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Fullscreen]).CanHoldToChange = false;

            // The Language row only records the pending index; the language itself changes in
            // StateSettingsDisappear.
            m_settingsControl[(int)SettingsSelection.Language].Callback = LanguageChanged;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Language]).Choices = HELPOPTIONS_LANGUAGES;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Language]).CanHoldToChange = false;

            // The volume callbacks apply the new value immediately by dividing the control's
            // integer value by 100.
            m_settingsControl[(int)SettingsSelection.Music].Callback = MusicVolumeChanged;
            m_settingsControl[(int)SettingsSelection.SoundFX].Callback = SFXVolumeChanged;

            m_settingsControl[(int)SettingsSelection.Vibration].Callback = VibrationChanged;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Vibration]).Choices = HELPOPTIONS_ONOFF_OPTIONS;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Vibration]).CanHoldToChange = false;

            // After this, Music and SoundFX are given SetRange(0, 101) with a percent format, and
            // PaddleSpeed is given SetRange(1, 4) with a plain number format.
            m_settingsControl[(int)SettingsSelection.PaddleSpeed].Callback = PaddleSpeedChanged;

            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Music]).Formating = "{0}%";
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Music]).SetRange(0, 101);
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.SoundFX]).Formating = "{0}%";
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.SoundFX]).SetRange(0, 101);
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.PaddleSpeed]).Formating = "{0}";
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.PaddleSpeed]).SetRange(1, 4);

            // A reload also restarts the credits at the first page.
            m_iCreditPage = 0;
            m_credits.AnimationSetPath = LocManager.Singleton.GetString(50);
            m_credits.SetPosition(HELPOPTIONS_CREDITS_POS);
            m_credits.Visible = false;

            // Cleared here so a reload is not repeated on the next page turn.
            m_bLanguageChanged = false;
        }

        /// <summary>
        /// Hides the mouse that Init made visible before the base class tears down.
        /// </summary>
        public override void Uninit()
        {
            Renderer.Singleton.IsMouseVisible = false;
            base.Uninit();
        }

        /// <summary>
        /// Draws every object each frame in a fixed order, with the single cursor last so it
        /// appears over the settings rows. The Visible flags set by the states decide what is
        /// actually drawn.
        /// </summary>
        public override void Render()
        {
            base.Render();

            m_helpOptionsTitle.Render();
            m_mainSelection.Render();
            m_page.Render();
            m_controlsTitle.Render();
            m_controllerAnim.Render();
            m_settingsTitle.Render();

            for (int i = 0; i < (int)SettingsSelection.Count; i++)
            {
                m_settingsControl[i].Render();
            }

            m_credits.Render();
            m_singleCursorAnim.Render();
        }

        /// <summary>
        /// In the main list, moves the selection up; on the settings page, moves the highlight up
        /// one row with wrap-around; on any other page it does nothing beyond the base handling.
        /// </summary>
        protected override void PressedUp()
        {
            base.PressedUp();
            if (m_currentState == HelpState.HelpIdle)
            {
                m_mainSelection.MoveUp();
            }
            else if (m_currentState == HelpState.SettingsIdle)
            {
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuMove);
                m_settingsControl[m_iSettingsSelection].Unselect();
                m_iSettingsSelection--;
                // Wraps from the top row to the bottom one: from 0, decrementing gives -1, which
                // becomes 5 (PaddleSpeed).
                if (m_iSettingsSelection < 0)
                {
                    m_iSettingsSelection = (int)SettingsSelection.Count - 1;
                }
                m_settingsControl[m_iSettingsSelection].Select();
            }
        }

        /// <summary>
        /// Mirror of PressedUp, moving the main-list selection or the settings highlight down.
        /// </summary>
        protected override void PressedDown()
        {
            base.PressedDown();
            if (m_currentState == HelpState.HelpIdle)
            {
                m_mainSelection.MoveDown();
            }
            else if (m_currentState == HelpState.SettingsIdle)
            {
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuMove);
                m_settingsControl[m_iSettingsSelection].Unselect();
                m_iSettingsSelection++;
                // Wraps from the bottom row to the top one: from 5, incrementing gives 6, which
                // equals Count and becomes 0 (Language).
                if (m_iSettingsSelection >= (int)SettingsSelection.Count)
                {
                    m_iSettingsSelection = 0;
                }
                m_settingsControl[m_iSettingsSelection].Select();
            }
        }

        /// <summary>
        /// Acts only on the main list. It plays the accept sound, records the destination for the
        /// chosen entry and starts the disappear animation. On the other pages only the base
        /// handling runs.
        /// </summary>
        protected override void Accept(bool i_bMouseClick)
        {

            base.Accept(i_bMouseClick);

            if (m_currentState == HelpState.HelpIdle)
            {
                // A button press always counts, but a mouse click counts only when it lands on an
                // item, so a click elsewhere on the screen selects nothing.
                if (!i_bMouseClick || m_mainSelection.IsMouseOverAnItem())
                {
                    Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
                    switch ((MenuMainSelection)m_mainSelection.Selection)
                    {
                        case MenuMainSelection.HowToPlay:
                            // How to play leaves this menu for another context, with a 1.0
                            // transition and black as the colour. The disappear state below still
                            // starts, and m_destination keeps its previous value.
                            Engine.Context.ContextManager.Singleton().SwitchToContext(typeof(HowToPlay).AssemblyQualifiedName, 1.0, Color.Black);
                            break;

                        case MenuMainSelection.Controls:
                            m_destination = Destination.Controls;
                            break;

                        case MenuMainSelection.Settings:
                            m_destination = Destination.Settings;
                            break;

                        case MenuMainSelection.Credits:
                            m_destination = Destination.Credits;
                            break;
                    }
                    m_fsm.ChangeState(new FSM.State(StateHelpDisappear));
                }
            }
        }

        /// <summary>
        /// From the main list, returns to the main menu. From the controls, settings or credits
        /// page, sets the destination back to the main list and starts that page's disappear state.
        /// </summary>
        protected override void Cancel()
        {
            base.Cancel();

            if (m_currentState == HelpState.HelpIdle)
            {
                ContextManager cm = ContextManager.Singleton();
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                cm.SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
                // Set after the context switch is requested, to tell MainMenu to go straight to
                // its main list.
                MainMenu.GoStraightToMainMenu = true;
            }
            else if (m_currentState == HelpState.ControlsIdle)
            {
                m_destination = Destination.HelpOptions;
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                m_fsm.ChangeState(new FSM.State(StateControlsDisappear));
            }
            else if (m_currentState == HelpState.SettingsIdle)
            {
                m_destination = Destination.HelpOptions;
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                m_fsm.ChangeState(new FSM.State(StateSettingsDisappear));
            }
            else if (m_currentState == HelpState.CreditsIdle)
            {
                // Setting HelpOptions here makes StateCreditsDisappear return to the main list
                // instead of moving on to the next credit page.
                m_destination = Destination.HelpOptions;
                Engine.Audio.AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                m_fsm.ChangeState(new FSM.State(StateCreditsDisappear));
            }
        }

        /// <summary>
        /// Copies the live settings into the controls. It runs each time the settings page becomes
        /// idle, because ReloadLanguage may have replaced the controls and the values may have
        /// changed elsewhere.
        /// </summary>
        private void UpdateSettingValues()
        {
            // Paddle speed is read from the save object, while the other settings are read from
            // their managers. The language value comes from the pending index, not from
            // LocManager.
            SaveGame saveGame = GameInfo.Singleton.Save;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Fullscreen]).Value = Renderer.Singleton.Fullscreen ? 1 : 0;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Music]).Value = (int)Math.Round(AudioManager.Singleton.MusicVolume * 100f);
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.SoundFX]).Value = (int)Math.Round(AudioManager.Singleton.SoundVolume * 100f);
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Vibration]).Value = InputManager.Singleton.AllowRumble ? 1 : 0;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.PaddleSpeed]).Value = saveGame.m_iPaddleSpeed;
            ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Language]).Value = m_iCurrentLanguage;
        }

        /// <summary>
        /// Converts the 0..100 control value into a volume fraction: 50 gives 0.5.
        /// UpdateSettingValues does the reverse, so 0.5 gives Round(50.0) = 50.
        /// </summary>
        private void MusicVolumeChanged()
        {
            AudioManager.Singleton.MusicVolume = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Music]).Value / 100f;
        }

        private void SFXVolumeChanged()
        {
            AudioManager.Singleton.SoundVolume = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.SoundFX]).Value / 100f;
        }

        /// <summary>
        /// Rumble is allowed only when the ON choice (index 1) is selected.
        /// </summary>
        private void VibrationChanged()
        {
            InputManager.Singleton.AllowRumble = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Vibration]).Value == 1;
        }

        /// <summary>
        /// Only stores the pending language; see StateSettingsDisappear.
        /// </summary>
        private void LanguageChanged()
        {
            m_iCurrentLanguage = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Language]).Value;
        }

        /// <summary>
        /// Fullscreen is switched as soon as the choice changes, not when the page closes.
        /// </summary>
        private void FullscreenChanged()
        {
            Renderer.Singleton.Fullscreen = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.Fullscreen]).Value == 1;
        }

        /// <summary>
        /// Writes into the save object in memory; StateSettingsDisappear requests the actual save.
        /// </summary>
        private void PaddleSpeedChanged()
        {
            SaveGame saveGame = GameInfo.Singleton.Save;
            saveGame.m_iPaddleSpeed = ((SettingsControlValue)m_settingsControl[(int)SettingsSelection.PaddleSpeed]).Value;
        }

        /// <summary>
        /// Initial state: it marks input as unhandled on Enter and hands over to StateHelpAppear on
        /// its first Update.
        /// </summary>
        public void StateStart(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_currentState = HelpState.Unhandled;
                    break;

                case FSM.StateStep.Update:
                    m_fsm.ChangeState(new FSM.State(StateHelpAppear));
                    break;
            }
        }

        /// <summary>
        /// Shows the title and main list with their Flip animations. It moves to idle when the
        /// title's animation finishes; the list items are ticked but not waited on.
        /// </summary>
        public void StateHelpAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Restores A and B, because the page turn disabled all buttons and the
                    // sub-pages leave only B active.
                    ActiveButtons = Buttons.A | Buttons.B;
                    m_helpOptionsTitle.CurrentAnimation = (int)Animations.Flip;
                    m_helpOptionsTitle.Visible = true;

                    m_mainSelection.Visible = true;
                    // Resets the list each time it reappears, before the items are set to Flip.
                    m_mainSelection.Reset();

                    for (int iItem = 0; iItem < m_mainSelection.Items.Count; iItem++)
                    {
                        AnimatedSelectionItem item = (AnimatedSelectionItem)m_mainSelection.Items[iItem];
                        // Each item is held on its Flip animation while the list appears;
                        // StateHelpIdle releases them.
                        item.StayOnAnim = true;
                        item.Animator.CurrentAnimation = (int)Animations.Flip;
                    }
                    break;
                case FSM.StateStep.Update:
                    m_helpOptionsTitle.Tick(i_gameTime);
                    m_mainSelection.Tick(i_gameTime);
                    if (m_helpOptionsTitle.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateHelpIdle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Main list waiting for input. It keeps ticking the title and list, and clears the idle
        /// flag on exit so transitions ignore input.
        /// </summary>
        public void StateHelpIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_currentState = HelpState.HelpIdle;

                    for (int iItem = 0; iItem < m_mainSelection.Items.Count; iItem++)
                    {
                        AnimatedSelectionItem item = (AnimatedSelectionItem)m_mainSelection.Items[iItem];
                        // Releases the items from the Flip animation that StateHelpAppear held
                        // them on.
                        item.StayOnAnim = false;
                    }
                    break;
                case FSM.StateStep.Update:
                    m_helpOptionsTitle.Tick(i_gameTime);
                    m_mainSelection.Tick(i_gameTime);
                    break;
                case FSM.StateStep.Exit:
                    m_currentState = HelpState.Unhandled;
                    break;
            }
        }

        /// <summary>
        /// Plays Unflip on the title and every item, and goes to the page turn once the title's
        /// Unflip finishes. The objects are hidden only on exit.
        /// </summary>
        public void StateHelpDisappear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_helpOptionsTitle.CurrentAnimation = (int)Animations.Unflip;

                    for (int iItem = 0; iItem < m_mainSelection.Items.Count; iItem++)
                    {
                        AnimatedSelectionItem item = (AnimatedSelectionItem)m_mainSelection.Items[iItem];
                        item.StayOnAnim = true;
                        item.Animator.CurrentAnimation = (int)Animations.Unflip;
                    }
                    break;
                case FSM.StateStep.Update:
                    m_helpOptionsTitle.Tick(i_gameTime);
                    m_mainSelection.Tick(i_gameTime);

                    if (m_helpOptionsTitle.Finished)
                    {
                        // All page changes go through StateTurnPage, which reads m_destination to
                        // choose the next state.
                        m_fsm.ChangeState(new FSM.State(StateTurnPage));
                    }
                    break;
                case FSM.StateStep.Exit:
                    m_helpOptionsTitle.Visible = false;
                    m_mainSelection.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Plays the page-turn animation with every button disabled. When it finishes, it rebuilds
        /// the localised objects if the language changed and then enters the Appear state for
        /// m_destination.
        /// </summary>
        public void StateTurnPage(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Animation 0 is set on every entry, so each page change starts the same
                    // page-turn animation.
                    m_page.CurrentAnimation = 0;
                    ActiveButtons = Buttons.None;
                    break;

                case FSM.StateStep.Update:
                    m_page.Tick(i_gameTime);
                    if (m_page.Finished)
                    {
                        // The reload happens here, while every localised object is hidden, so the
                        // next page appears with the new language strings.
                        if (m_bLanguageChanged)
                        {
                            ReloadLanguage();
                        }

                        switch (m_destination)
                        {
                            case Destination.HelpOptions:
                                m_fsm.ChangeState(new FSM.State(StateHelpAppear));
                                break;

                            case Destination.Controls:
                                m_fsm.ChangeState(new FSM.State(StateControlsAppear));
                                break;

                            case Destination.Settings:
                                m_fsm.ChangeState(new FSM.State(StateSettingsAppear));
                                break;

                            case Destination.Credits:
                                // Credits always open on the first page when reached from the main
                                // list.
                                m_iCreditPage = 0;
                                m_fsm.ChangeState(new FSM.State(StateCreditsAppear));
                                break;
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_page.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Shows the controls title and controller picture with their Flip animations, leaving only
        /// B active. It waits only on the title's animation before going idle.
        /// </summary>
        public void StateControlsAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    ActiveButtons = Buttons.B;


                    m_controlsTitle.Visible = true;
                    m_controlsTitle.CurrentAnimation = (int)Animations.Flip;

                    m_controllerAnim.Visible = true;
                    // A Razer controller uses its own flip animation for the controller picture;
                    // every other controller type uses the standard Flip.
                    if (m_controller.GetControllerType() != InputManager.InputType.RAZER)
                    {
                        m_controllerAnim.CurrentAnimation = (int)Animations.Flip;
                    }
                    else
                    {
                        m_controllerAnim.CurrentAnimation = (int)Animations.RazerFlip;
                    }
                    break;

                case FSM.StateStep.Update:
                    m_controlsTitle.Tick(i_gameTime);
                    m_controllerAnim.Tick(i_gameTime);
                    if (m_controlsTitle.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateControlsIdle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Controls page waiting for B; Cancel moves it on to StateControlsDisappear.
        /// </summary>
        public void StateControlsIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_currentState = HelpState.ControlsIdle;
                    break;

                case FSM.StateStep.Update:
                    m_controlsTitle.Tick(i_gameTime);
                    m_controllerAnim.Tick(i_gameTime);
                    break;

                case FSM.StateStep.Exit:

                    m_currentState = HelpState.Unhandled;

                    break;
            }
        }

        /// <summary>
        /// Unflips the title and controller picture, choosing the Razer variant the same way
        /// StateControlsAppear does. It goes to the page turn when the title finishes and hides
        /// both objects on exit.
        /// </summary>
        public void StateControlsDisappear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_controlsTitle.CurrentAnimation = (int)Animations.Unflip;
                    if (m_controller.GetControllerType() != InputManager.InputType.RAZER)
                    {
                        m_controllerAnim.CurrentAnimation = (int)Animations.Unflip;
                    }
                    else
                    {
                        m_controllerAnim.CurrentAnimation = (int)Animations.RazerUnflip;
                    }
                    break;

                case FSM.StateStep.Update:
                    m_controlsTitle.Tick(i_gameTime);
                    m_controllerAnim.Tick(i_gameTime);
                    if (m_controlsTitle.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateTurnPage));
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_controlsTitle.Visible = false;
                    m_controllerAnim.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Shows the settings title and all rows with Flip, leaving only B active. It moves to idle
        /// when the title's animation finishes.
        /// </summary>
        public void StateSettingsAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    ActiveButtons = Buttons.B;

                    m_settingsTitle.Visible = true;
                    m_settingsTitle.CurrentAnimation = (int)Animations.Flip;

                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].CurrentAnimation = (int)Animations.Flip;
                        m_settingsControl[i].Visible = true;
                    }
                    break;

                case FSM.StateStep.Update:
                    m_settingsTitle.Tick(i_gameTime);
                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].Tick(i_gameTime);
                    }

                    if (m_settingsTitle.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateSettingsIdle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Settings page accepting input. On entry it fills the controls with the current values,
        /// highlights row 0 and shows the single cursor. Each update it repositions the cursor,
        /// ticks everything and lets mouse movement change the highlighted row.
        /// </summary>
        public void StateSettingsIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // The highlight always starts on the first row when the page opens.
                    m_iSettingsSelection = 0;
                    m_currentState = HelpState.SettingsIdle;

                    UpdateSettingValues();
                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].CurrentAnimation = (int)Animations.Idle;
                        if (i == m_iSettingsSelection)
                        {
                            m_settingsControl[i].Select();
                        }
                        else
                        {
                            m_settingsControl[i].Unselect();
                        }
                    }

                    m_singleCursorAnim.Visible = true;
                    // The cursor sits at the settings position plus the 2-pixel offset, moved down
                    // 18 pixels per row: for row 3 that is Y = 56 + 2 + 54 = 112.
                    Vector2 pos = HELPOPTIONS_SETTINGS_POS + HELPOPTIONS_SINGLE_CURSOR_OFFSET;
                    pos.Y += HELPOPTIONS_SETTINGS_OFFSET_Y * m_iSettingsSelection;
                    m_singleCursorAnim.SetPosition(pos);
                    break;

                case FSM.StateStep.Update:
                    // Recomputed every update, because PressedUp, PressedDown or the mouse code
                    // below may have changed m_iSettingsSelection since the last frame.
                    pos = HELPOPTIONS_SETTINGS_POS + HELPOPTIONS_SINGLE_CURSOR_OFFSET;
                    pos.Y += HELPOPTIONS_SETTINGS_OFFSET_Y * m_iSettingsSelection;
                    m_singleCursorAnim.SetPosition(pos);

                    m_settingsTitle.Tick(i_gameTime);
                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].Tick(i_gameTime);
                    }
                    m_singleCursorAnim.Tick(i_gameTime);

                    // Mouse hover is checked only while the pointer is shown, which Init turns on
                    // for this menu.
                    if (Renderer.Singleton.IsMouseVisible)
                    {
                        Vector2 mousePosition = InputManager.Singleton.GetMousePosition();
                        float mouseDeltaSpeed = InputManager.Singleton.GetMouseDeltaPosition().Length();

                        // The mouse must have moved at least one pixel this frame, so a still
                        // pointer does not override a row chosen with the pad or keyboard.
                        if (mouseDeltaSpeed >= 1f)
                        {
                            if (HELPOPTIONS_SETTINGS_ZONE.Contains((int)mousePosition.X, (int)mousePosition.Y))
                            {
                                // The row index is the offset into the zone divided by 108 / 6 =
                                // 18 pixels per row. A mouse at Y 100 gives (100 - 56) / 18 =
                                // 2.44, which truncates to 2 (SoundFX). Contains excludes the
                                // bottom edge, so the largest index is 5.
                                int iSelection = (int)((mousePosition.Y - HELPOPTIONS_SETTINGS_ZONE.Y) / ((float)HELPOPTIONS_SETTINGS_ZONE.Height / (float)m_settingsControl.Length));
                                if (m_iSettingsSelection != iSelection)
                                {
                                    m_settingsControl[m_iSettingsSelection].Unselect();
                                    m_iSettingsSelection = iSelection;
                                    m_settingsControl[m_iSettingsSelection].Select();
                                    AudioManager.Singleton.PlaySound((int)SoundIDs.MenuMove);
                                }
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    // Hides the cursor and clears the idle flag so transitions ignore input.
                    m_singleCursorAnim.Visible = false;

                    m_currentState = HelpState.Unhandled;
                    break;
            }
        }

        /// <summary>
        /// Unflips the title and all rows. When the title finishes, it applies the pending
        /// language, requests a save and turns the page; the controls are hidden on exit.
        /// </summary>
        public void StateSettingsDisappear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_settingsTitle.CurrentAnimation = (int)Animations.Unflip;

                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].CurrentAnimation = (int)Animations.Unflip;
                    }
                    break;

                case FSM.StateStep.Update:
                    m_settingsTitle.Tick(i_gameTime);
                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].Tick(i_gameTime);
                    }
                    if (m_settingsTitle.Finished)
                    {
                        // The flag is computed before the assignment below, so it is true only
                        // when the pending language differs from the active one; StateTurnPage
                        // then calls ReloadLanguage.
                        m_bLanguageChanged = LocManager.Singleton.CurrentLanguage != m_iCurrentLanguage;
                        LocManager.Singleton.CurrentLanguage = m_iCurrentLanguage;
                        // The save written is GameInfo's save object, which holds the paddle
                        // speed, and it is tied to the first player's controller index.
                        Engine.Save.SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
                        m_fsm.ChangeState(new FSM.State(StateTurnPage));
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_settingsTitle.Visible = false;
                    for (int i = 0; i < (int)SettingsSelection.Count; i++)
                    {
                        m_settingsControl[i].Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the current credit page and goes idle once its flip finishes.
        /// </summary>
        public void StateCreditsAppear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    ActiveButtons = Buttons.B;
                    m_credits.Visible = true;
                    // Each credit page uses its own animation pair, two entries apart: page 1 uses
                    // Flip + 2, and StateCreditsDisappear uses Unflip + 2 for the same page.
                    m_credits.CurrentAnimation = (int)Animations.Flip + (m_iCreditPage * 2);
                    break;

                case FSM.StateStep.Update:
                    m_credits.Tick(i_gameTime);
                    if (m_credits.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateCreditsIdle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Holds a credit page for HELPTIONS_CREDITS_PAGE_DURATION seconds, then turns it by
        /// itself; B leaves earlier through Cancel.
        /// </summary>
        public void StateCreditsIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_currentState = HelpState.CreditsIdle;
                    // The timer restarts at 10 seconds on every page.
                    m_fCreditTimer = HELPTIONS_CREDITS_PAGE_DURATION;
                    break;

                case FSM.StateStep.Update:
                    m_credits.Tick(i_gameTime);
                    // Counts down by the frame's elapsed game time and triggers at or below zero;
                    // at 60 updates per second that is about 600 updates.
                    m_fCreditTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fCreditTimer <= 0f)
                    {
                        m_fsm.ChangeState(new FSM.State(StateCreditsDisappear));
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_currentState = HelpState.Unhandled;
                    break;
            }
        }

        /// <summary>
        /// Unflips the current credit page. It then either opens the next page or returns to the
        /// main list, and on exit it hides the credits and advances m_iCreditPage.
        /// </summary>
        public void StateCreditsDisappear(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_credits.CurrentAnimation = (int)Animations.Unflip + (m_iCreditPage * 2);
                    break;

                case FSM.StateStep.Update:
                    m_credits.Tick(i_gameTime);
                    if (m_credits.Finished)
                    {
                        // It returns after the last page, or at once if Cancel set the
                        // destination. With 3 pages, pages 0 and 1 go on to the next page, while
                        // page 2 gives 2 + 1 >= 3 and goes back to the main list.
                        if (m_iCreditPage + 1 >= HELPTIONS_NB_CREDITS_PAGE || m_destination == Destination.HelpOptions)
                        {
                            m_destination = Destination.HelpOptions;
                            m_fsm.ChangeState(new FSM.State(StateTurnPage));
                        }
                        else
                        {
                            m_fsm.ChangeState(new FSM.State(StateCreditsAppear));
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_credits.Visible = false;
                    // Incremented on every exit, including the final one, so the index can reach
                    // 3; StateTurnPage resets it to 0 before the credits are shown again.
                    m_iCreditPage++;
                    break;
            }
        }
    }
}
