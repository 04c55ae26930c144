/*
 * Runs the game's title screen and main menu as one context, driven by a finite state machine
 * (m_fsm) whose states each handle Enter, Update and Exit steps. Title animation, press-start
 * blink and attract-mode countdown lead into a save load, then a parallax camera slide across five
 * background layers to the selection list, and from there to the difficulty picker or other
 * contexts. Input overrides from the base menu act only when m_currentState marks an idle state,
 * so button presses during animations and slides are ignored. Init must run before Tick and
 * Render, because it loads the layer textures, fills the selection list and picks the first state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

using Syriren.Engine.Context;
using Syriren.Engine.Controller;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Game.Menu.Control;
using Syriren.Engine.Audio;
using Syriren.Engine.Graphics.Font;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Popup;
using Syriren.Engine.System;
using Syriren.Engine.Save;
using Syriren.Game.Menu;
using Syriren.System.FSM;
using Syriren.System.Input;
using Syriren.System.Utilities;

namespace Syriren.Game.Menu
{
    /// <summary>
    /// Context for the title screen and main menu; the base class supplies the input callbacks, the
    /// controller, ActiveButtons and the state machine used below.
    /// </summary>
    public class MainMenu : MenuBase
    {
        #region Constantes
        private const string MAINMENU_MUSIC = "Audio\\Music\\BGM_Title";
        private const string MAINMENU_TITLE = "2d\\Animations\\Menus\\Main\\Title\\Title";
        /// <summary>
        /// Seconds the title screen can sit idle before the attract-mode context is started.
        /// </summary>
        private const float MAINMENU_ATTRACTMODE_DELAY = 21.0f;
        /// <summary>
        /// Title animation frame indices on which the hit and impact sounds are played while the
        /// title appears.
        /// </summary>
        private const int MAINMENU_TITLE_HIT_FRAME = 15;
        private const int MAINMENU_TITLE_IMPACT_FRAME = 17;
        private const float MAINMENU_PRESSSTART_BLINK_DURACTION = 1.0f;
        private const float MAINMENU_CAMERA_SPEED = 1.0f / 1.0f;
        private const string MAINMENU_CURSOR = "2d\\Animations\\Menus\\Cursor\\Cursor";
        /// <summary>
        /// Screen position of the centred press-start text.
        /// </summary>
        private readonly Vector2 MAINMENU_PRESSSTART_POS = new Vector2(192, 151);
        private static readonly Color MAINMENU_BACKGROUND_COLOR = new Color(0, 206, 255);
        /// <summary>
        /// Position of the first menu entry; each following entry sits one offset (21 pixels)
        /// lower, so the difficulty setting, placed one offset down, starts at (192, 97).
        /// </summary>
        private static readonly Vector2 MAINMENU_SELECTION_START_POS = new Vector2(192, 76);
        private static readonly Vector2 MAINMENU_SELECTION_OFFSET = new Vector2(0, 21);
        /// <summary>
        /// Width passed to the difficulty setting when it is initialised.
        /// </summary>
        private const int MAINMENU_DIFFICULTY_WIDTH = 54;
        /// <summary>
        /// Localisation string IDs for the three difficulty names, in the order they become the
        /// setting's choices.
        /// </summary>
        private static readonly int[] MAINMENU_DIFFICULTY_LEVELS = new int[]{242, 243, 244};
        /// <summary>
        /// Localisation string IDs for the menu entries; their order must match MenuSelection,
        /// because entries are looked up by casting that enum to an index.
        /// </summary>
        private static readonly int[] MAINMENU_SELECTION = new int[]{240, 238, 239, 241, 245, 237};

        #region Layer info
        /// <summary>
        /// Parallax description for one background layer: the texture to load and where it is drawn
        /// at camera position 0 (title screen) and at 1 (main menu).
        /// </summary>
        private struct LayerInfo
        {
            public LayerInfo(string i_texture, Vector2 i_vMinPos, Vector2 i_vMaxPos)
            {
                m_sTexture = i_texture;
                m_vMinPos = i_vMinPos;
                m_vMaxPos = i_vMaxPos;
            }

            public string m_sTexture;

            /// <summary>
            /// Endpoints of a straight-line interpolation; only X differs between them for every
            /// layer listed below, so layers slide horizontally.
            /// </summary>
            public Vector2 m_vMinPos;
            public Vector2 m_vMaxPos;
        }

        /// <summary>
        /// Layers are drawn in this order, so later entries cover earlier ones; m_layers holds the
        /// loaded textures at the same indices.
        /// </summary>
        private static readonly LayerInfo[] MAINMENU_LAYERINFO = new[]{
            new LayerInfo("Menu\\MainMenu\\Layers\\layer1_clouds", new Vector2(0f, 70f), new Vector2(-40f, 70f)),
            new LayerInfo("Menu\\MainMenu\\Layers\\layer2_topclouds", new Vector2(137f, 11f), new Vector2(-15f, 11f)),
            new LayerInfo("Menu\\MainMenu\\Layers\\layer3_landscape", new Vector2(40f, 1f), new Vector2(-192f, 1f)),
            new LayerInfo("Menu\\MainMenu\\Layers\\layer4_bigclouds", new Vector2(0f, 20f), new Vector2(-384f, 20f)),
            new LayerInfo("Menu\\MainMenu\\Layers\\layer5_cyrus", new Vector2(595f, 41f), new Vector2(-38f, 41f))
        };

        #endregion
        #endregion

        #region Non static members
        /// <summary>
        /// Progress of the camera slide, kept in the 0 to 1 range and advanced by elapsed seconds,
        /// so a full slide takes about one second.
        /// </summary>
        private float m_fInterpolation;
        private AnimatedObject2d m_titleAnim = new AnimatedObject2d();
        private SelectionMenuControl m_mainMenuSelectionControl = new SelectionMenuControl();

        /// <summary>
        /// Textures loaded in Init, one per MAINMENU_LAYERINFO entry and in the same order.
        /// </summary>
        private List<Texture2D> m_layers = new List<Texture2D>();
        /// <summary>
        /// Eased camera position in the 0 to 1 range; 0 draws every layer at its min position and 1
        /// at its max position.
        /// </summary>
        private float m_fCameraPos;
        #endregion

        #region Difficulty members
        /// <summary>
        /// Animated title for the difficulty picker; its Finished flag paces the show and hide
        /// states.
        /// </summary>
        private AnimatedObject2d m_difficultyAnim = new AnimatedObject2d();
        /// <summary>
        /// Left/right value picker whose Value becomes the saved difficulty when the player
        /// accepts.
        /// </summary>
        SettingsControlValue m_difficultySetting = new SettingsControlValue();
        #endregion

        #region Main menu members
        /// <summary>
        /// Which input the overrides will act on; Unhandled is set during all transitions so input
        /// is dropped until an idle state is entered.
        /// </summary>
        private enum MainMenuState
        {
            Unhandled,
            DifficultyIdle,
            MainMenuIdle
        }
        /// <summary>
        /// Set only by the Enter and Exit steps of the two idle states.
        /// </summary>
        private MainMenuState m_currentState;

        /// <summary>
        /// Index of each entry in the selection control; Count equals the six entries in
        /// MAINMENU_SELECTION.
        /// </summary>
        private enum MenuSelection
        {
            ContinueQuest,
            NewQuest,
            Rankings,
            HelpOptions,
            BuyGame,
            Exit,
            Count
        }
        #endregion

        #region Mainmenu flag
        /// <summary>
        /// Static so it can be set before this menu is built; Init reads it to skip the title
        /// screen and then clears it, so it only affects the next Init.
        /// </summary>
        private static bool ms_goStraightToMainMenu = false;
        public static bool GoStraightToMainMenu { get { return ms_goStraightToMainMenu; } set { ms_goStraightToMainMenu = value; } }
        #endregion

        #region Blink members
        /// <summary>
        /// When true the press-start text is not drawn; it starts true and is toggled only while
        /// the title screen is idle.
        /// </summary>
        private bool m_bBlinkedOut;
        /// <summary>
        /// Countdown for the press-start blink, refilled to one second at each toggle.
        /// </summary>
        private float m_fLocalTimer;

        /// <summary>
        /// Countdown to attract mode, restarted each time the title screen becomes idle.
        /// </summary>
        private float m_fAttractModeDelay;

        /// <summary>
        /// Chooses where StateHideMainMenu goes once the menu has finished hiding: true leads to
        /// the difficulty picker, false slides back to the title.
        /// </summary>
        private bool m_bGotoSelectDifficulty;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with no active buttons; the idle states turn on A and B and turn them off again
        /// on exit.
        /// </summary>
        public MainMenu()
            : base(Buttons.None, "")
        {


        }
        #endregion

        #region Overrriden behavior
        /// <summary>
        /// Sky colour used to clear the screen behind the parallax layers.
        /// </summary>
        public override Color ClearColor
        {
            get { return MAINMENU_BACKGROUND_COLOR; }
        }

        /// <summary>
        /// Sets up the title animation, layer textures, selection list and difficulty picker, then
        /// picks the first state: the full title sequence, or straight to the menu when
        /// GoStraightToMainMenu is set.
        /// </summary>
        public override void Init()
        {
            ContextManager contextManager = ContextManager.Singleton();
            base.Init();
            m_fsm.Init();
            m_titleAnim.Init();

            m_titleAnim.AnimationSetPath = MAINMENU_TITLE;
            m_titleAnim.Visible = false;

            // One texture per layer entry, so GetLayerPosition indices line up with m_layers.
            for (int i = 0; i < MAINMENU_LAYERINFO.Length; i++)
            {
                m_layers.Add(contextManager.LoadContent<Texture2D>(MAINMENU_LAYERINFO[i].m_sTexture));
            }

            // Cleared first so the list holds exactly the six localised entries, in MenuSelection
            // order.
            m_mainMenuSelectionControl.Items.Clear();
            for (int i = 0; i < MAINMENU_SELECTION.Length; i++)
            {
                m_mainMenuSelectionControl.Add(new AnimatedSelectionItem(LocManager.Singleton.GetString(MAINMENU_SELECTION[i]), 3, 2, 0));
            }
            m_mainMenuSelectionControl.Visible = false;
            m_mainMenuSelectionControl.Position2D = MAINMENU_SELECTION_START_POS;
            m_mainMenuSelectionControl.Offset = MAINMENU_SELECTION_OFFSET;
            m_mainMenuSelectionControl.CursorAnim = MAINMENU_CURSOR;
            m_mainMenuSelectionControl.MoveSound = (int)SoundIDs.MenuMove;
            
            m_difficultyAnim.Init();
            m_difficultyAnim.AnimationSetPath = LocManager.Singleton.GetString(273);
            m_difficultyAnim.SetPosition(MAINMENU_SELECTION_START_POS);
            m_difficultyAnim.Visible = false;
            GameFontInfo fontInfo = Renderer.Singleton.Fontmanager.GetFontInfo((int)FontData.FontType.FontType_Options) as GameFontInfo;
            // The setting sits one row below the first menu entry.
            m_difficultySetting.Init("", MAINMENU_SELECTION_START_POS + MAINMENU_SELECTION_OFFSET, MAINMENU_DIFFICULTY_WIDTH);
            
            string[] values = new string[MAINMENU_DIFFICULTY_LEVELS.Length];
            for (int i = 0; i < MAINMENU_DIFFICULTY_LEVELS.Length; i++)
            {
                values[i] = LocManager.Singleton.GetString(MAINMENU_DIFFICULTY_LEVELS[i]);
            }
            m_difficultySetting.Choices = values;
            m_difficultySetting.Visible = false;
            // Text is shifted by the options font's baseline less two pixels, while the text
            // itself is drawn with the menu font set on the next line.
            m_difficultySetting.TextOffsetY = fontInfo.Font.Baseline - 2;
            m_difficultySetting.FontType = (int)FontData.FontType.FontType_Menu;

            // Press-start text stays hidden until the title screen is idle, and input stays
            // ignored until an idle state is entered.
            m_bBlinkedOut = true;
            m_currentState = MainMenuState.Unhandled;
            // Skipping the title means the save step of the normal path is done here: a load is
            // requested if player 0 already has a loaded save.
            if (GoStraightToMainMenu)
            {
                if (SaveSystemBase.Singleton.LoadedSave(GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex()) == true)
                {
                    SaveSystemBase.Singleton.RequestLoad(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
                }
                else
                {
                    // Without a loaded save the current world is set to int.MaxValue, the value
                    // this class compares the save's world against when it hides Continue Quest
                    // and decides whether to ask about overwriting.
                    GameInfo.Singleton.CurrentWorld = int.MaxValue;
                }
                // StateInitMainMenu puts the camera at the menu end, so no slide is played.
                m_fsm.SetState(new FSM.State(StateInitMainMenu));
            }
            else
            {
                m_fsm.SetState(new FSM.State(StateInit));
            }

            // Consumed here so a later Init plays the title sequence again unless the flag is set
            // anew.
            GoStraightToMainMenu = false;
            ContextManager.Singleton().QuickSetDrapePos(0);
        }

        /// <summary>
        /// The difficulty setting is ticked before the base class, which runs the state machine and
        /// input callbacks; the title, selection list and difficulty animation are ticked after.
        /// </summary>
        public override void Tick(GameTime i_gameTime)
        {
            //Tick sub menus

            m_difficultySetting.Tick(i_gameTime);
            //Tick children
            base.Tick(i_gameTime);

            m_titleAnim.Tick(i_gameTime);

            m_mainMenuSelectionControl.Tick(i_gameTime);

            m_difficultyAnim.Tick(i_gameTime);
        }

        /// <summary>
        /// Tears down the animations and state machine and hides the mouse cursor that the main
        /// menu states turned on.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            m_titleAnim.Uninit();
            m_difficultyAnim.Uninit();

            m_fsm.Uninit();
            Renderer.Singleton.IsMouseVisible = false;
        }

        /// <summary>
        /// Down and up only move the cursor in the main list; during transitions and in the
        /// difficulty picker they reach only the base class.
        /// </summary>
        protected override void PressedDown()
        {
            base.PressedDown();
            if (m_currentState == MainMenuState.MainMenuIdle)
            {
                m_mainMenuSelectionControl.MoveDown();
            }
        }

        protected override void PressedUp()
        {
            base.PressedUp();
            if (m_currentState == MainMenuState.MainMenuIdle)
            {
                m_mainMenuSelectionControl.MoveUp();
            }
        }

        /// <summary>
        /// Handles confirm for the two idle states; in any other state only the base class sees it.
        /// </summary>
        protected override void Accept(bool i_bMouseClick)
        {
            base.Accept(i_bMouseClick);
            if (m_currentState == MainMenuState.MainMenuIdle)
            {
                // A mouse click confirms only when it lands on an entry, so clicking empty space
                // does nothing and plays no sound.
                if (i_bMouseClick == true && m_mainMenuSelectionControl.IsMouseOverAnItem() == false)
                {
                    return;
                }
                AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
                switch ((MenuSelection)m_mainMenuSelectionControl.Selection)
                {
                    // Buy Game has no action; the entry is kept hidden by the Show and Idle
                    // states.
                    case MenuSelection.BuyGame:
                        break;
                    case MenuSelection.ContinueQuest:
                        {
                            //Post the scores we got. 
                            LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
                            // Leaderboard 5 gets the total score, and the loop posts save scores 1
                            // to 5 to leaderboards 0 to 4 (for example i = 3 posts m_iScores[3] to
                            // leaderboard 2).
                            leaderboardManager.Leaderboards[5].PostScore((int)GameInfo.Singleton.TotalGameScore);
                            for (int i = 1; i < 6; i++)
                            {
                                leaderboardManager.Leaderboards[i - 1].PostScore(GameInfo.Singleton.Save.m_iScores[i]);
                            }
                            // Resumes inside a level when the save says the player was in one,
                            // otherwise opens the world map.
                            if (GameInfo.Singleton.InWorld == true)
                            {
                                Data.LevelInfoData.GotoLevel(true);
                            }
                            else
                            {
                                ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1, Color.Black);
                            }
                            break;
                        }
                    case MenuSelection.NewQuest:
                        {
                            // With a loaded save whose world is not int.MaxValue, a Yes/No popup
                            // asks before overwriting it; OverwriteSave continues only on yes.
                            if (SaveSystemBase.Singleton.LoadedSave(GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex()) == true && GameInfo.Singleton.Save.m_iCurrentWorld != int.MaxValue)
                            {
                                ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString((int)Syriren.Game.BackgroundChat.BkgChatStringDef.BKGCHAT_MAINMENU_OVERWRITE), PopupType.YesNo, OverwriteSave);

                            }
                            else
                            {
                                // No progress to lose: the menu hides and, because the flag is
                                // set, StateHideMainMenu then opens the difficulty picker.
                                m_fsm.ChangeState(new FSM.State(StateHideMainMenu));
                                m_bGotoSelectDifficulty = true;
                            }
                            break;
                        }
                    case MenuSelection.Rankings:
                        ContextManager.Singleton().SwitchToContext(typeof(LeaderboardMenu).AssemblyQualifiedName, 1, Color.Black);
                        break;
                    case MenuSelection.HelpOptions:
                        ContextManager.Singleton().SwitchToContext(typeof(HelpAndOptions).AssemblyQualifiedName, 1, Color.Black);
                        break;
                    case MenuSelection.Exit:
                        ContextManager.Singleton().Exit(1, Color.Black);
                        break;

                }
            }
            else if (m_currentState == MainMenuState.DifficultyIdle && m_difficultySetting.JustChangedValue == false)
            {
                // Confirms the difficulty only if the setting did not just change value; it starts
                // a fresh game at world 0 with a reset save, the chosen difficulty and reset
                // lives.
                AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
                GameInfo.Singleton.CurrentWorld = 0;
                GameInfo.Singleton.Save.Reset();
                GameInfo.Singleton.Save.m_difficulty = m_difficultySetting.Value;
                GameInfo.Singleton.ResetLives();
                Data.LevelInfoData.GotoLevel(true);
            }
        }

        /// <summary>
        /// Back from the main list hides it and slides the camera to the title screen; back from
        /// the difficulty picker returns to the main list.
        /// </summary>
        protected override void Cancel()
        {
            base.Cancel();
            if (m_currentState == MainMenuState.MainMenuIdle)
            {
                AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                m_fsm.ChangeState(new FSM.State(StateHideMainMenu));
                m_bGotoSelectDifficulty = false;
            }
            else if (m_currentState == MainMenuState.DifficultyIdle)
            {
                // StateHideDifficulty ends in StateShowMainMenu, which rebuilds the list's
                // visibility from the save again.
                AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
                m_fsm.ChangeState(new FSM.State(StateHideDifficulty));
            }
        }

        /// <summary>
        /// Draws the parallax layers at the current camera position, then the title, press-start
        /// text, menu list and difficulty picker.
        /// </summary>
        public override void Render()
        {
            base.Render();
            Renderer renderer = Renderer.Singleton;
            // Each texture is drawn at its layer's interpolated position, in array order, so the
            // last layer is on top.
            for (int i = 0; i < m_layers.Count; i++)
            {
                renderer.DrawTexture(m_layers[i], Vector2.Zero, Vector2.Zero, GetLayerPosition(i),
                    Vector2.Zero, Color.White);
            }

            //Draw animations
            m_titleAnim.Render();

            //if not blinkedout display press start
            if (m_bBlinkedOut == false)
            {
                // Press-start text is centred and its wording depends on whether a controller is
                // plugged in.
                const int letterSymbolFontID = (int)FontData.FontType.FontType_Menu;
                if (InputManager.Singleton.HasPluggedInController() == true)
                {
                    renderer.DrawTextAligned(letterSymbolFontID, MAINMENU_PRESSSTART_POS, LocManager.Singleton.GetString((int)BackgroundChat.BkgChatStringDef.BKGCHAT_MAINMENU_PRESSSTART), Color.White, Renderer.Alignement.Center);
                }
                else
                {
                    renderer.DrawTextAligned(letterSymbolFontID, MAINMENU_PRESSSTART_POS, LocManager.Singleton.GetString((int)BackgroundChat.BkgChatStringDef.BKGCHAT_MAINMENU_STARTKEYBOARD), Color.White, Renderer.Alignement.Center);
                }
            }

                // These three are drawn in every state.
                m_mainMenuSelectionControl.Render();
                m_difficultyAnim.Render();
                m_difficultySetting.Render();

        }
        #endregion

        #region Camera
        /// <summary>
        /// Moves m_fInterpolation one elapsed-seconds step toward 1 (increment) or 0 (decrement),
        /// clamps it, and turns it into m_fCameraPos through an angle sweep.
        /// </summary>
        private void CalculateCameraPos(GameTime i_gameTime, bool i_bIncrement)
        {
            float fMultiplier = i_bIncrement == true ? 1f : -1f;
            m_fInterpolation = SyrirenMath.ClampValue(m_fInterpolation + (float)i_gameTime.ElapsedGameTime.TotalSeconds * fMultiplier, 0f, 1f);

            // Interpolation 0 maps to -90 degrees and 1 to +90, so 0.5 gives 0 degrees.
            float fDegAngle = m_fInterpolation * 180f - 90f;
            float fAngle = SyrirenMath.DegreeToRadian(fDegAngle);
            // The X component is taken from -1..1 to 0..1 by adding 1 and halving; the slide
            // states wait for this value to equal exactly 0 or 1.
            m_fCameraPos = (SyrirenMath.Vector2FromAngle(fAngle).X + 1) * 0.5f;
        }

        /// <summary>
        /// Linear interpolation of the layer's min and max positions by the camera position; for
        /// the landscape layer at camera 0.5, X is 40 + (-192 - 40) * 0.5 = -76.
        /// </summary>
        private Vector2 GetLayerPosition(int i_layerID)
        {
            return MAINMENU_LAYERINFO[i_layerID].m_vMinPos + (MAINMENU_LAYERINFO[i_layerID].m_vMaxPos - MAINMENU_LAYERINFO[i_layerID].m_vMinPos) * m_fCameraPos;
        }
        #endregion

        #region Events

        /// <summary>
        /// Binds player 0 to the device that pressed start, hands that controller to popups and
        /// this menu, sets whether the renderer treats play as mouseless, and starts hiding the
        /// title.
        /// </summary>
        private void PressedStart(InputManager.InputType i_inputType)
        {
            // Player 0 is replaced here, so later save lookups use the player index of this new
            // controller.
            GameInfo.Singleton.Players[0] = new GameInfo.PlayerInfo(i_inputType);
            ContextManager.Singleton().Popup.MainController = (BaseController)GameInfo.Singleton.Players[0].m_controller;

            // Gamepads and keyboard count as mouseless; only the Mouse type keeps mouse control,
            // and any other type fails the assertion.
            switch (i_inputType)
            {
                case InputManager.InputType.Joystick1:
                case InputManager.InputType.Joystick2:
                case InputManager.InputType.Joystick3:
                case InputManager.InputType.Joystick4:
                case InputManager.InputType.Keyboard:
                    Renderer.Singleton.HasNoMouse = true;
                    break;
                case InputManager.InputType.Mouse:
                    Renderer.Singleton.HasNoMouse = false;
                    break;
                default:
                    Assert.Throw(false, "Controller doesn't implement mouseless control.");
                    break;
            }

            AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
            m_fsm.ChangeState(new FSM.State(StateHideTitleScreen));
            m_controller = GameInfo.Singleton.Players[0].m_controller;
            AudioManager.Singleton.PlayMusic("", true);
        }

        /// <summary>
        /// Polls gamepads 0 to 3 for a fresh Start press, returning the pad index cast straight to
        /// InputType; the first pad found wins.
        /// </summary>
        private InputManager.InputType SomeonePressedStart()
        {
            for (int i = 0; i < 4; i++)
            {
                if (InputManager.Singleton.IsButtonJustPressed(i, Microsoft.Xna.Framework.Input.Buttons.Start) == true)
                {
                    return (InputManager.InputType)i;
                }
            }

            // Enter and a left click both report Mouse, so a keyboard start goes down the mouse
            // branch of PressedStart.
            if (InputManager.Singleton.IsKeyJustPressed(Keys.Enter) == true || InputManager.Singleton.IsMouseLeftJustClicked() == true)
            {
                return InputManager.InputType.Mouse;
            }

            // Unknown means nobody pressed start this tick; the caller ignores it.
            return InputManager.InputType.Unknown;
        }

        /// <summary>
        /// Callback for the popup shown when the player will not save.
        /// </summary>
        private void NoSaveConfirm(bool i_bContinue)
        {
            // Continue sends the player on to the menu without saving.
            if (i_bContinue == true)
            {
                m_fsm.ChangeState(new FSM.State(StateSlideToMainMenu));
            }
            else
            {
                // Declining clears the flag and re-enters StateLoadGame, which requests the load
                // again.
                SaveSystemBase.Singleton.PlayerWontSave = false;
                m_fsm.ChangeState(new FSM.State(StateLoadGame));
            }
        }

        /// <summary>
        /// Callback for the overwrite popup; on no nothing changes and the menu stays idle.
        /// </summary>
        private void OverwriteSave(bool i_bContinue)
        {
            if (i_bContinue == true)
            {
                m_fsm.ChangeState(new FSM.State(StateHideMainMenu));
                m_bGotoSelectDifficulty = true;
            }
        }
        #endregion

        #region States
        #region General

        /// <summary>
        /// Entry state for the full sequence: camera at the title end, then on the first update it
        /// moves on to the title animation.
        /// </summary>
        public void StateInit(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_fCameraPos = 0f;
                    break;
                case FSM.StateStep.Update:
                    m_fsm.ChangeState(new FSM.State(StateShowTitleScreen));
                    break;
            }
        }
        /// <summary>
        /// Entry state when skipping the title: camera at the menu end, then straight to showing
        /// the list.
        /// </summary>
        public void StateInitMainMenu(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_fCameraPos = 1f;
                    break;
                case FSM.StateStep.Update:
                    m_fsm.ChangeState(new FSM.State(StateShowMainMenu));
                    break;
            }
        }
        #endregion
        #region Title screen

        /// <summary>
        /// Plays the title's appear animation, fires hit and impact sounds on their frames, and
        /// starts the music once the animation finishes.
        /// </summary>
        public void StateShowTitleScreen(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_titleAnim.CurrentAnimation = (int)AnimDefinitions.BEGIN;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.TitleAppear);
                    break;
                case FSM.StateStep.Update:
                    // Sounds are checked only on a frame change, so each one plays once even if a
                    // frame lasts several ticks.
                    if (m_titleAnim.JustChangedFrames == true)
                    {
                        if (m_titleAnim.CurrentFrameID == MAINMENU_TITLE_HIT_FRAME)
                        {
                            AudioManager.Singleton.PlaySound((int)SoundIDs.TitleHit);
                        }
                        else if (m_titleAnim.CurrentFrameID == MAINMENU_TITLE_IMPACT_FRAME)
                        {
                            AudioManager.Singleton.PlaySound((int)SoundIDs.TitleImpact);
                        }
                    }
                    // Title music begins only after the title animation ends, and the title then
                    // waits for input.
                    if (m_titleAnim.Finished == true)
                    {
                        AudioManager.Singleton.PlayMusic(MAINMENU_MUSIC, false);
                        m_fsm.ChangeState(new FSM.State(StateTitleScreenIdle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Blinks the press-start text each second, waits for a start press and leaves for attract
        /// mode after the idle delay.
        /// </summary>
        public void StateTitleScreenIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    // Both timers restart on every entry, so returning from the menu gives a new
                    // 21 second wait.
                    m_fLocalTimer = MAINMENU_PRESSSTART_BLINK_DURACTION;
                    m_bBlinkedOut = false;
                    m_fAttractModeDelay = MAINMENU_ATTRACTMODE_DELAY;
                    break;
                case FSM.StateStep.Update:
                    // On reaching zero the timer is refilled rather than carried over, so the
                    // blink period is one second plus up to one frame.
                    m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    if(m_fLocalTimer <= 0)
                    {
                        m_fLocalTimer = MAINMENU_PRESSSTART_BLINK_DURACTION;
                        m_bBlinkedOut =! m_bBlinkedOut;
                    }

                    // Counted down independently of the blink; at zero the attract-mode context is
                    // requested.
                    m_fAttractModeDelay -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fAttractModeDelay <= 0)
                    {
                        AudioManager.Singleton.PlayMusic("", true);
                        ContextManager.Singleton().SwitchToContext(typeof(AttractMode).AssemblyQualifiedName, 1, Color.Black);
                    }
                    // Start is still checked in the same update, after the attract-mode check.
                    InputManager.InputType type = SomeonePressedStart();
                    if(type != InputManager.InputType.Unknown)
                        PressedStart(type);
                    break;
                case FSM.StateStep.Exit:
                    // Leaving hides the press-start text so it does not stay drawn during later
                    // states.
                    m_bBlinkedOut = true;
                    break;
            }
        }

        /// <summary>
        /// Plays the title's closing animation, then requests the save load; the title is hidden on
        /// exit.
        /// </summary>
        public void StateHideTitleScreen(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_titleAnim.CurrentAnimation = (int)AnimDefinitions.END;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // Waits for the end animation before loading so the title finishes on
                        // screen.
                        if(m_titleAnim.Finished == true)
                        {
                            m_fsm.ChangeState(new FSM.State(StateLoadGame));
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                     // Hidden on exit; StateShowTitleScreen only sets the animation, not this
                     // flag.
                     m_titleAnim.Visible = false;
                     break;
            }
        }

        /// <summary>
        /// Requests a load for player 0's controller on entry and polls the save system every
        /// update until it reports Ready.
        /// </summary>
        public void StateLoadGame(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Uses the controller bound in PressedStart, so this state must follow a
                        // start press.
                        PlayerIndex playerIndex = GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex();
                        SaveSystemBase.Singleton.RequestLoad(GameInfo.Singleton.Save, playerIndex);
                        break;
                    }

                case FSM.StateStep.Update:
                    // Nothing happens until the save system is ready, so this state can last many
                    // ticks.
                    if (SaveSystemBase.Singleton.Ready)
                    {
                        // A player who will not save gets a Yes/No popup; the break leaves the
                        // state as is so the popup callback decides what comes next.
                        if (SaveSystemBase.Singleton.PlayerWontSave)
                        {
                            ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString((int)Syriren.Game.BackgroundChat.BkgChatStringDef.BKGCHAT_MAINMENU_DONTSAVE), PopupType.YesNo, NoSaveConfirm);
                            break;
                        }

                        //continue to idle
                        m_fsm.ChangeState(new FSM.State(StateSlideToMainMenu));

                    }
                    break;
            }

        }

        /// <summary>
        /// Slides the camera from the title end to the menu end, then shows the list.
        /// </summary>
        public void StateSlideToMainMenu(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Slide restarts from the title end on every entry.
                        m_fInterpolation = 0.0f;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        CalculateCameraPos(i_gameTime, true);

                        // Clamping in CalculateCameraPos keeps interpolation at 1 once reached,
                        // and the state waits for the camera value to equal 1.
                        if (m_fCameraPos == 1.0f)
                        {
                            m_fsm.ChangeState(new FSM.State(StateShowMainMenu));
                        }
                        break;
                    }
            }
        }
        #endregion

        #region Main menu
        /// <summary>
        /// Rebuilds which entries are visible from the current save, starts every entry's appear
        /// animation and waits for it before going idle.
        /// </summary>
        public void StateShowMainMenu(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                // Continue Quest is hidden with no loaded save or no world in progress, Buy Game
                // is always hidden, and Rankings is hidden when there is no leaderboard manager.
                case FSM.StateStep.Enter:
                    {
                        //Setup values based on save values
                        m_mainMenuSelectionControl.Items[(int)MenuSelection.ContinueQuest].Hidden = SaveSystemBase.Singleton.LoadedSave(GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex()) == false || GameInfo.Singleton.Save.m_iCurrentWorld == int.MaxValue;
                        m_mainMenuSelectionControl.Items[(int)MenuSelection.BuyGame].Hidden = true;
                        m_mainMenuSelectionControl.Items[(int)MenuSelection.Rankings].Hidden = LeaderboardManagerBase.Singleton == null;

                        //prepare transition
                        for (int i = 0; i < m_mainMenuSelectionControl.Items.Count; i++)
                        {
                            // StayOnAnim keeps each entry on its appear animation until the idle
                            // state releases it.
                            AnimatedSelectionItem item = m_mainMenuSelectionControl.Items[i] as AnimatedSelectionItem;
                            item.StayOnAnim = true;
                            item.Animator.CurrentAnimation = (int)AnimDefinitions.BEGIN;
                        }

                        // Positions are refreshed after visibility changes so hidden entries leave
                        // no gap.
                        m_mainMenuSelectionControl.RefreshPositioning();
                        m_mainMenuSelectionControl.Visible = true;
                        m_mainMenuSelectionControl.Reset();
                        //Stop ticking it for now. We need to activate that somehow from one frame to 
                        //the next
                        m_mainMenuSelectionControl.Ready = false;
                        // The mouse cursor is shown while the menu is up and hidden again on the
                        // slide back or Uninit.
                        Renderer.Singleton.IsMouseVisible = true;
                        break;
                    }

                case FSM.StateStep.Update:
                    {
                        // Continue Quest's animator is the timing reference for the whole list,
                        // even when that entry is hidden.
                        AnimatedSelectionItem item = m_mainMenuSelectionControl.Items[(int)MenuSelection.ContinueQuest] as AnimatedSelectionItem;
                        if (item.Animator.Finished == true)
                        {
                            m_fsm.ChangeState(new FSM.State(StateMainMenuIdle));
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Enables input for the list: marks the state idle, frees entries from their forced
        /// animation, turns on A and B, and lets the list tick.
        /// </summary>
        public void StateMainMenuIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Accept, Cancel and the up/down overrides act on the list only while this
                        // is set.
                        m_currentState = MainMenuState.MainMenuIdle;
                        for (int i = 0; i < m_mainMenuSelectionControl.Items.Count; i++)
                        {
                            AnimatedSelectionItem item = m_mainMenuSelectionControl.Items[i] as AnimatedSelectionItem;
                            item.StayOnAnim = false;

                        }
                        // Only A and B are active here; Exit clears them so transitions ignore
                        // input.
                        ActiveButtons = Buttons.A | Buttons.B;
                        //Activate ticking
                        m_mainMenuSelectionControl.Ready = true;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        //Check if need instant refresh
                        if (m_mainMenuSelectionControl.Items[(int)MenuSelection.BuyGame].Hidden == false)
                        {
                            //if buygame is showing pop it off the menu
                            m_mainMenuSelectionControl.Selection = 0;
                            // If Buy Game becomes visible while idle, the selection returns to the
                            // first entry, Buy Game is hidden again, Rankings is recomputed and
                            // the list is repositioned.
                            m_mainMenuSelectionControl.Items[(int)MenuSelection.BuyGame].Hidden = true;
                            m_mainMenuSelectionControl.Items[(int)MenuSelection.Rankings].Hidden = LeaderboardManagerBase.Singleton == null;
                            m_mainMenuSelectionControl.RefreshPositioning();
                        }
                        break;
                    }
                case FSM.StateStep.Exit:
                    {
                        // Input is turned off and the list stops ticking before any transition
                        // runs.
                        ActiveButtons = Buttons.None;
                        m_mainMenuSelectionControl.Ready = false;
                        m_currentState = MainMenuState.Unhandled;
                        break;
                    }
            }
        }

        /// <summary>
        /// Plays every entry's closing animation and, when it ends, goes to the difficulty picker
        /// or slides back to the title depending on m_bGotoSelectDifficulty.
        /// </summary>
        public void StateHideMainMenu(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        for (int i = 0; i < m_mainMenuSelectionControl.Items.Count; i++)
                        {
                            AnimatedSelectionItem item = m_mainMenuSelectionControl.Items[i] as AnimatedSelectionItem;
                            item.StayOnAnim = true;
                            item.Animator.CurrentAnimation = (int)AnimDefinitions.END;
                        }
                        break;
                    }

                case FSM.StateStep.Update:
                    {
                        // As in StateShowMainMenu, Continue Quest's animator decides when the
                        // whole list has finished.
                        AnimatedSelectionItem item = m_mainMenuSelectionControl.Items[(int)MenuSelection.ContinueQuest] as AnimatedSelectionItem;
                        if (item.Animator.Finished == true)
                        {
                            // The flag is set true by New Quest paths and false by Cancel before
                            // this state is entered.
                            if (m_bGotoSelectDifficulty)
                            {
                                m_fsm.ChangeState(new FSM.State(StateShowDifficulty));
                            }
                            else
                            {
                                // Mouse cursor is hidden before returning to the title screen.
                                Renderer.Singleton.IsMouseVisible = false;
                                m_fsm.ChangeState(new FSM.State(StateSlideToTitleScreen));
                            }
                        }
                        break;
                    }

                case FSM.StateStep.Exit:
                    {
                        // The list is made invisible on exit, after its closing animation.
                        m_mainMenuSelectionControl.Visible = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Slides the camera from the menu end back to the title end, then replays the title
        /// animation.
        /// </summary>
        public void StateSlideToTitleScreen(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        // Slide starts from full interpolation so CalculateCameraPos can count
                        // down to 0.
                        m_fInterpolation = 1.0f;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        CalculateCameraPos(i_gameTime, false);

                        // Waits for the camera to equal exactly 0 before replaying the title.
                        if (m_fCameraPos == 0.0f)
                        {
                            m_fsm.ChangeState(new FSM.State(StateShowTitleScreen));
                        }
                        break;
                    }
            }
        }
        #endregion

        #region Difficulty
        /// <summary>
        /// Starts the appear animations of the difficulty title and picker and waits on the title's
        /// animation before going idle.
        /// </summary>
        public void StateShowDifficulty(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_difficultyAnim.CurrentAnimation = (int)AnimDefinitions.BEGIN;
                        m_difficultySetting.CurrentAnimation = (int)AnimDefinitions.BEGIN;
                        // Only the setting is made visible here.
                        m_difficultySetting.Visible = true;
                        break;
                    }
                case FSM.StateStep.Update:
                    {
                        // The title animation alone paces this state; the setting's animation is
                        // not checked.
                        if (m_difficultyAnim.Finished == true)
                        {
                            m_fsm.ChangeState(new FSM.State(StateDifficultyIdle));
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Makes the picker usable: idle animations, selection, default value Normal, A and B
        /// enabled and input routed to the difficulty branch.
        /// </summary>
        public void StateDifficultyIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_difficultyAnim.CurrentAnimation = (int)AnimDefinitions.IDLE;
                        m_difficultySetting.Select();
                        m_difficultySetting.CurrentAnimation = (int)AnimDefinitions.IDLE;
                        // The choice resets to Normal each time the picker opens, so a value
                        // picked before backing out is not kept.
                        m_difficultySetting.Value = (int)GameInfo.DifficultyLevels.Normal;
                        ActiveButtons = Buttons.A | Buttons.B;
                        // Accept and Cancel read this to handle the difficulty branch.
                        m_currentState = MainMenuState.DifficultyIdle;
                        break;
                    }
                case FSM.StateStep.Exit:
                    {
                        // Input is turned off again before any transition.
                        ActiveButtons = Buttons.None;
                        m_currentState = MainMenuState.Unhandled;
                        break;
                    }
            }
        }

        /// <summary>
        /// Plays the picker's closing animations, returns to the main list once the title animation
        /// ends, and hides both parts on exit.
        /// </summary>
        public void StateHideDifficulty(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    {
                        m_difficultyAnim.CurrentAnimation = (int)AnimDefinitions.END;
                        m_difficultySetting.CurrentAnimation = (int)AnimDefinitions.END;
                        break;
                    }

                case FSM.StateStep.Update:
                    {
                        if (m_difficultyAnim.Finished == true)
                        {
                            // Returning goes through StateShowMainMenu so the list's entries are
                            // set up and animated again.
                            m_fsm.ChangeState(new FSM.State(StateShowMainMenu));
                        }
                        break;
                    }

                case FSM.StateStep.Exit:
                    {
                        // Both parts are hidden only after the closing animation has been drawn.
                        m_difficultyAnim.Visible = false;
                        m_difficultySetting.Visible = false;
                        break;
                    }
            }
        }
        #endregion
        #endregion
    }
}
