/*
 * Drives the in-game side panel and the centred text effects through a state machine whose
 * handlers are the State* methods. Init picks the first state from the level type, and the level,
 * boss and bonus intros all lead into the start text and then into StateIdle. StateIdle polls the
 * scene each tick for pause requests, for the moment to stop the balls and for a cleared level. A
 * clear leads to StateSuccess and, on ordinary levels, to StateCompletion, which counts bonus
 * points into score and coins before GoToNextLevel; a StopScrolling message leads to StateFailure
 * and then the game over menu. Panel values are copied from GameInfo into fields whose setters
 * cache formatted strings, and Render draws everything from that state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.System;
using Syriren.Engine.System.Achievements;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.Scene;
using Syriren.Engine.Scene.HUD;
using Syriren.Engine.Messaging;
using Syriren.Engine.Context;
using Syriren.Engine.Audio;
using Syriren.Engine;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Enemy;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Controller;
using Syriren.Game.Data;
using Syriren.Game.Menu;
using Syriren.Game.Menu.Control;
using Syriren.System.FSM;
using LevelType = Syriren.Engine.Scene.Scene2d.LevelType;

namespace Syriren.Game.HUD
{
    // The Wizorb HUD is the in-game head up display, showing lives, magic, coins, 
    // certain level and boss intros, level interstitials, etc.
	public class WizorbHUD : GameHUD
	{
        /// <summary>
        /// Number of counted points between two CountPoints sounds during the completion tally; at
        /// 100 points a second that is one sound every 0.02 seconds.
        /// </summary>
        private const float WIZORBHUD_POINT_INCREMENT_TO_SFX = 2;
        
        /// <summary>
        /// Animation set paths for the bonus and boss intro texts and the digits; each set holds
        /// consecutive animations that the intro states step through by adding 1.
        /// </summary>
        private const string WIZORBHUD_BONUS			= "2d\\Animations\\Menus\\TextFX\\TextBonus\\Textbonus";
        private const string WIZORBHUD_BOSS			    = "2d\\Animations\\Menus\\TextFX\\TextBossBattle\\Textbossbattle";
        private const string WIZORBHUD_NUMBERS		    = "2d\\Animations\\Menus\\TextFX\\TextNumbers\\Textnumbers";
		/// <summary>
		/// Vertical position of the centred text effects; GetTextPosition pairs it with the middle
		/// of the playfield width.
		/// </summary>
		private const float  WIZORBHUD_TEXTFX_POS_Y		= 112.0f;
		private const int    WIZORBHUD_LEVEL_OFFSET_X   = 6;
		private const int    WIZORBHUD_NUMBER_OFFSET_X  = 6;
		
		/// <summary>
		/// Boss health display: the name at WIZORBHUD_ENEMY_POS, a black frame at
		/// WIZORBHUD_ENEMY_BAR shifted right by the name width, and one 4x6 pip per max HP, inset
		/// by 1 pixel and spaced 2 pixels apart.
		/// </summary>
		private static readonly Vector2 WIZORBHUD_ENEMY_POS		  = new Vector2(24, 24);
		private static readonly Vector2 WIZORBHUD_ENEMY_BAR		  = new Vector2(26, 15);
        private const int         WIZORBHUD_ENEMY_BAR_HEIGHT  = 9;
        private static readonly Vector2 WIZORBHUD_HP_POS_OFFSET   = new Vector2(1, 1);
		private static readonly Vector2 WIZORBHUD_HP_SIZE		  = new Vector2(4, 6);
		private const int    WIZORBHUD_HP_SPACING		  = 2;
		
		/// <summary>
		/// Completion box layout: bonus lines and the star are placed relative to
		/// WIZORBHUD_COMPLETION_BOX_POS, and the Y constants below are offsets that
		/// GetBoxTextCenteredPosition adds to the box Y.
		/// </summary>
		private static readonly Vector2 WIZORBHUD_COMPLETION_BOX_POS		     = new Vector2(88, 38);
		private static readonly Vector2 WIZORBHUD_COMPLETION_BONUS_POS			 = new Vector2(28, 24);
		private static readonly Vector2 WIZORBHUD_COMPLETION_BONUS_VALUE_OFFSET  = new Vector2(61, 0);
		private const string WIZORBHUD_COMPLETION_BOX                       = "2d\\Animations\\Menus\\Completion\\ScoreBox\\Scorebox";
        private const string WIZORBHUD_COMPLETION_STAR                      = "2d\\Animations\\Menus\\Completion\\Star\\Star";
        private const int WIZORBHUD_COMPLETION_STAR_OFFSET_X                = 2;
        private const int WIZORBHUD_COMPLETION_STAR_POS_Y                   = 89;
        private const int WIZORBHUD_COMPLETION_BONUS_SPACING				= 16;
		private const int WIZORBHUD_COMPLETION_HEADER_POS_Y					= 8;
		private const int WIZORBHUD_COMPLETION_TOTALSCOREVALUE_POS_Y		= 88;
		private const int WIZORBHUD_COMPLETION_MONEY_POS_Y					= 112;
		private static readonly Vector2 WIZORBHUD_COMPLETION_TOTALSCORE_POS = new Vector2(37, 76);
		private static readonly Vector2 WIZORBHUD_COMPLETION_BONUSMONEY_POS = new Vector2(40, 100);
        private readonly Color WIZORBHUD_COMPLETION_STATIC_COLOR            = new Color(255, 189, 64);
        private readonly Color WIZORBHUD_COMPLETION_VALUE_COLOR             = Color.White;
		/// <summary>
		/// Pause before each further bonus line once the previous one has been counted, and the
		/// rate in points per second at which UpdateScore moves pending points into score and
		/// coins.
		/// </summary>
		private const float WIZORBHUD_COMPLETION_DELAY_BONUS				= 0.5f;
		private const float WIZORBHUD_COMPLETION_POINTS_PER_SECOND		    = 100.0f;
		
		/// <summary>
		/// Place-ball bubble timing: shown for 2 seconds, hidden for 0.5 seconds between showings,
		/// three showings in all, as traced in StateIdle.
		/// </summary>
		private static readonly Vector2 WIZORBHUD_BUBBLE_POS				= new Vector2(188, 12);
		private const float WIZORBHUD_BUBBLE_SHOW_DURATION				    = 2.0f;
		private const float WIZORBHUD_BUBBLE_BLINK_DURATION				    = 0.5f;
		private const int WIZORBHUD_BUBBLE_NB_BLINK						    = 3;

		/// <summary>
		/// The HUD column, 64 pixels wide at x 320 and full screen height; Width reports this width
		/// and Render fills it black after shifting it by the scene offset.
		/// </summary>
		private static readonly Rectangle WIZORBHUD_ZONE = 			        new Rectangle(320, 0, 64, (int)Constants.GAME_SCREENSIZE.Y);
		/// <summary>
		/// Panel positions are given unscrolled; Render and Init subtract the scene's horizontal
		/// offset from each one to cancel the scroll.
		/// </summary>
		private static readonly Vector2 WIZORBHUD_PORTRAIT_POS = 			new Vector2(332, 12);
		private const string WIZORBHUD_PORTRAIT			= "2d\\Animations\\HUD\\Portrait\\Portrait";
		private static readonly Vector2 WIZORBHUD_LIVES_POS = 				new Vector2(329, 62);
		private static readonly Vector2 WIZORBHUD_LIVES_COUNT_POS = 		new Vector2(362, 62);
		private static readonly Vector2 WIZORBHUD_MAGIC_POS = 				new Vector2(328, 74);
		private static readonly Vector2 WIZORBHUD_MAGIC_GAUGE_POS = 		new Vector2(328, 84);
        private static readonly Vector2 WIZORBHUD_MAGIC_BAR_POS =           new Vector2(331, 86);
        private static readonly Vector2 WIZORBHUD_COINS_POS =               new Vector2(328, 120);
        private static readonly Vector2 WIZORBHUD_COINS_COUNT_POS =         new Vector2(338, 118);
        private static readonly Vector2 WIZORBHUD_KEYS_POS =                new Vector2(328, 131);
        private static readonly Vector2 WIZORBHUD_KEYS_COUNT_POS =          new Vector2(338, 130);
        private static readonly Vector2 WIZORBHUD_HIGHSCORE_POS =           new Vector2(330, 144);
        private static readonly Vector2 WIZORBHUD_HIGHSCORE_COUNT_POS =     new Vector2(339, 152);
        private static readonly Vector2 WIZORBHUD_SCORE_POS =               new Vector2(336, 160);
        private static readonly Vector2 WIZORBHUD_SCORE_COUNT_POS =         new Vector2(339, 168);
		private static readonly Vector2 WIZORBHUD_LEVEL_POS = 				new Vector2(352, 182);
        private static readonly Vector2 WIZORBHUD_LEVEL_ID_POS =            new Vector2(353, 190);
        private static readonly Vector2 WIZORBHUD_LEVEL_LINE_OFFSET =       new Vector2(0, 8);
        private const int WIZORBHUD_LEVEL_LINE_SPACING                      = 8;
		private const string WIZORBHUD_GAUGE			= "HUD\\Gauge";
		private const string WIZORBHUD_COIN				= "HUD\\Coin";
		private const string WIZORBHUD_KEY				= "HUD\\Key";
		/// <summary>
		/// A full magic gauge is 42 by 4 pixels; Render scales the width by Magic / 100.
		/// </summary>
		private const int WIZORBHUD_GAUGE_WIDTH			= 42;
		private const int WIZORBHUD_GAUGE_HEIGHT		= 4;
		
		private static Vector2 WIZORBHUD_PAUSE_POS		= new Vector2(166, 120);

        /// <summary>
        /// Points still to count before the next CountPoints sound; UpdateScore lowers it and
        /// refills it to 2.
        /// </summary>
        private float  m_fIncrementToSfx = WIZORBHUD_POINT_INCREMENT_TO_SFX;
        /// <summary>
        /// How many entries of m_completedBonuses are listed in the completion box and have already
        /// been added to m_fPointsToAdd.
        /// </summary>
        private int    m_iDrawnBonuses;
        /// <summary>
        /// Bonus points waiting to be counted into score and coins; fractional because UpdateScore
        /// moves a time-scaled share each tick.
        /// </summary>
        private float  m_fPointsToAdd;

		private int m_iCurrentLevel;
        private int m_iCurrentWorld;
        private bool m_bOnIntroLevel;
		private bool m_bOnSacredPath;
		private LevelType m_currentLevelType;
		
		private float m_fMagic;

        /// <summary>
        /// m_fLocalTimer is the delay between bonus lines in StateCompletion, m_fDrawnScore the
        /// total shown in the completion box, and m_bGameOver is raised by a StopScrolling message
        /// and cleared when StateFailure starts.
        /// </summary>
        private float m_fLocalTimer;
        private float m_fDrawnScore;
        private bool m_bGameOver;

		PlayerController m_controller;
		
		/// <summary>
		/// Bubble state: m_fPlaceBallTimer counts down the current showing or gap, m_iNumberBlinks
		/// holds the showings left, and m_bBubbleBlinkedOut is true during a gap or when hidden.
		/// </summary>
		private Texture2D m_placeBallBubble;
		private float m_fPlaceBallTimer;
		private int m_iNumberBlinks;
		private bool m_bBubbleBlinkedOut;

		/// <summary>
		/// True only between the Enter and the Exit of StateIdle; while it is false the Paused
		/// property reads true.
		/// </summary>
		private bool m_bIdle;
		/// <summary>
		/// Character whose health bar RenderBoss draws; Reset finds it on boss levels and leaves it
		/// null elsewhere.
		/// </summary>
		private Character m_target;

		/// <summary>
		/// State machine whose current handler is one of the State* methods; Tick advances it once
		/// per frame.
		/// </summary>
		private FSM m_fsm = new FSM();
		private MagicHelper m_magicHelper = new MagicHelper();

		protected Texture2D m_gaugeTxt;
		protected Texture2D m_coinTxt;
		protected Texture2D m_keyTxt;
		protected AnimatedObject2d m_portraitAni = new AnimatedObject2d();

        /// <summary>
        /// Cached display strings, rebuilt by the property setters below only when a value changes.
        /// </summary>
        string m_livesString = "";
        string m_keyString = "";
        string m_coinsString = "";
        string m_highScoreString = "";
        string m_scoreString = "";
        string m_levelString = "";
        
        /// <summary>
        /// Bonuses earned for the completion screen, in BonusData index order, filled by
        /// GetCompletedBonuses.
        /// </summary>
        List<BonusData.BonusType> m_completedBonuses = new List<BonusData.BonusType>();
        /// <summary>
        /// Phases of the completion box; StateCompletion moves forward by adding 1, so the members
        /// must stay in this order.
        /// </summary>
        enum CompletionState
        {
            None,
            ShowBox,
            ShowBonuses,
            FinishCalculatingScore,
            Done,
        }
        
		/// <summary>
		/// Text effect animations, given their sets in Init only outside the front end; the four
		/// number slots hold the world digit, the dot, the tens digit and the units digit of the
		/// level intro.
		/// </summary>
		AnimatedObject2d m_bonus = new AnimatedObject2d();
		AnimatedObject2d m_boss = new AnimatedObject2d();
		AnimatedObject2d m_failure = new AnimatedObject2d();
		AnimatedObject2d m_level = new AnimatedObject2d();
		AnimatedObject2d[] m_numbers = new AnimatedObject2d[4];
		AnimatedObject2d m_start = new AnimatedObject2d();
		AnimatedObject2d m_success = new AnimatedObject2d();
		
		/// <summary>
		/// Completion box and the star that appears once the world's good score is reached.
		/// </summary>
		AnimatedObject2d m_scoreBox = new AnimatedObject2d();
		AnimatedObject2d m_star = new AnimatedObject2d();
		CompletionState m_completionState = CompletionState.None;

        /// <summary>
        /// Starting at -1 means the first assignment of any non-negative value differs and builds
        /// the string.
        /// </summary>
        private int m_iCoins = -1;
        private int m_iKeys = -1;
        private int m_iLives = -1;
        private int m_iHighScore = -1;
        private int m_iScore = -1;

        Inventory m_inventory = new Inventory();
        GameOverControl m_gameOverControl = new GameOverControl();

        /// <summary>
        /// Reads as paused while the base flag is set or whenever StateIdle is not running, so
        /// intros, success, completion and game over all count as paused. Setting it switches
        /// state: true pauses all sounds and enters StatePaused, false resumes sounds and enters
        /// StateIdle, whatever state was running before.
        /// </summary>
        public override bool Paused
        {
            get 
            {
                return base.Paused || !m_bIdle; 
            }
            set
            {
                // The base setter runs first; the branch below then reads m_bPaused to choose the
                // transition.
                base.Paused = value;

                if (m_bPaused)
                {
                    AudioManager.Singleton.PauseAllSounds();

                    m_fsm.ChangeState(new FSM.State(StatePaused));
                }
                else
                {
                    AudioManager.Singleton.ResumeAllSounds();

                    m_fsm.ChangeState(new FSM.State(StateIdle));
                }
            }
        }

        /// <summary>
        /// Width of the HUD column, 64 pixels.
        /// </summary>
        public override int Width
        {
            get
            {
                return WIZORBHUD_ZONE.Width;
            }
        }
		public MagicHelper Magic { get { return m_magicHelper; } }
        /// <summary>
        /// Lives show as x and the plain count, so 3 gives x3; the setters below zero-pad instead:
        /// Keys 3 gives x03, Coins 42 gives 00042 and Score 123 gives 0123, while longer numbers
        /// print in full.
        /// </summary>
        private int Lives
        {
            set
            {
                if (m_iLives != value)
                {
                    m_livesString = string.Concat("x", value);
                }

                m_iLives = value;
            }
        }

        private int Keys
        {
            set
            {
                if (m_iKeys != value)
                {
                    m_keyString = string.Format("x{0:D2}", value);
                }

                m_iKeys = value;
            }
        }
        
        private int Coins
        {
            set
            {
                if (m_iCoins != value)
                {
                    m_coinsString = string.Format("{0:D5}", value);
                }

                m_iCoins = value;
            }
        }
        
        private int HighScore
        {
            set
            {
                if (m_iHighScore != value)
                {
                    m_highScoreString  = string.Format("{0:D4}", value);
                }

                m_iHighScore = value;
            }
        }
        
        private int Score
        {
            set
            {
                if (m_iScore != value)
                {
                    m_scoreString  = string.Format("{0:D4}", value);
                }

                m_iScore = value;
            }
        }
        
		/// <summary>
		/// Sets up the sub-objects, subscribes to the three messages ProcessMessage handles, builds
		/// animations and textures, hides every text effect and chooses the first state from the
		/// active scene's level type.
		/// </summary>
		public override void Init()
		{
			base.Init();
            
            m_fsm.Init();
            m_magicHelper.Init();
            m_gameOverControl.Init();

            LinkMessage((int)MessageType.LoseBall);
            LinkMessage((int)MessageType.AIFreed);
            LinkMessage((int)MessageType.StopScrolling);

            ContextManager context = ContextManager.Singleton();

            // Horizontal scroll offset of the scene; subtracting it keeps the portrait at its
            // panel position.
            Vector2 offset = new Vector2(Scene2d.Active.Offset.X, 0);
            // Text effect animations are prepared only outside the front end; there m_numbers
            // keeps null entries, which is why the later loops over it in Init and Render sit
            // behind the same level-type test.
            if (Scene2d.Active.TypeOfLevel != (int)LevelType.Frontend)
            {
                m_bonus.AnimationSetPath = WIZORBHUD_BONUS;
                m_bonus.AlignScreen = true;
                
                m_boss.AnimationSetPath = WIZORBHUD_BOSS;
                m_boss.AlignScreen = true;
                
                // The missed, level, start and success text sets come from localised strings, so
                // each language can point at its own animation set.
                m_failure.AnimationSetPath = LocManager.Singleton.GetString(234); // Wizorb Hud - Missed
                m_failure.AlignScreen = true;
                
                m_level.AnimationSetPath = LocManager.Singleton.GetString(236); // Wizorb Hud - Level
                m_level.AlignScreen = true;

                for (int i = 0; i < m_numbers.Length; i++)
                {
                    m_numbers[i] = new AnimatedObject2d();
                    m_numbers[i].AnimationSetPath = WIZORBHUD_NUMBERS;
                    m_numbers[i].AlignScreen = true;
                    m_numbers[i].Visible = false;
                }
                
                m_start.AnimationSetPath = LocManager.Singleton.GetString(233); // Wizorb Hud - Start
                m_start.AlignScreen = true;
                
                m_success.AnimationSetPath = LocManager.Singleton.GetString(235); // Wizorb Hud - Success
                m_success.AlignScreen = true;
                
                m_scoreBox.AnimationSetPath = WIZORBHUD_COMPLETION_BOX;
				m_scoreBox.SetPosition(WIZORBHUD_COMPLETION_BOX_POS);
                m_scoreBox.AlignScreen = true;
                
                m_star.AnimationSetPath = WIZORBHUD_COMPLETION_STAR;
                m_star.AlignScreen = true;
            }

            m_portraitAni.AnimationSetPath = WIZORBHUD_PORTRAIT;
            m_portraitAni.CurrentAnimation = (int)WizorbHUDAnimations.Idle;
            m_portraitAni.AlignScreen = true;
            m_portraitAni.SetPosition(WIZORBHUD_PORTRAIT_POS - offset);
            
			m_gaugeTxt = context.LoadContent<Texture2D>(WIZORBHUD_GAUGE);
			m_coinTxt = context.LoadContent<Texture2D>(WIZORBHUD_COIN);
			m_keyTxt = context.LoadContent<Texture2D>(WIZORBHUD_KEY);

			// Only the first player's controller drives the HUD's menu input and the bubble
			// choice.
			m_controller = GameInfo.Singleton.Players[0].m_controller;
			// Relies on the InputType enum order: any type from Keyboard1 through Mouse counts as
			// keyboard and picks the keyboard bubble texture, anything else the gamepad one.
			bool bCyrusUsingKeyboard = m_controller.GetControllerType() >= Syriren.System.Input.InputManager.InputType.Keyboard1 && m_controller.GetControllerType() <= Syriren.System.Input.InputManager.InputType.Mouse;
			if (bCyrusUsingKeyboard)
			{
				m_placeBallBubble = context.LoadContent<Texture2D>(LocManager.Singleton.GetString(262)); //HUD - Place ball bubble [Keyboard]
			}
			else
			{
				m_placeBallBubble = context.LoadContent<Texture2D>(LocManager.Singleton.GetString(263)); //HUD - Place ball bubble [Gamepad]
			}

            m_gameOverControl.Visible = false;

			m_inventory.Init();
            
            m_bGameOver = false;
            m_bIdle = false;

            // Every text effect starts hidden; each state shows its own one on Enter.
            m_bonus.Visible = false;
            m_boss.Visible = false;
            m_failure.Visible = false;
            m_level.Visible = false;
            m_start.Visible = false;
            m_success.Visible = false;
            m_scoreBox.Visible = false;
            m_star.Visible = false;
            if (Scene2d.Active.TypeOfLevel != (int)LevelType.Frontend)
            {
                for (int i = 0; i < m_numbers.Length; i++)
                {
                    m_numbers[i].Visible = false;
                }
            }
            m_gameOverControl.Enabled = false;
            
            // First state: bonus and boss levels open with their own intro, editor and front end
            // go straight to idle, and other levels show the level intro unless on the intro level
            // or the sacred child path, which skip to the start text.
            switch ((LevelType)Scene2d.Active.TypeOfLevel)
            {
                case LevelType.Bonus: 
                    m_fsm.SetState(new FSM.State(StateBonusIntro));
                break;

                case LevelType.Boss:
                    m_fsm.SetState(new FSM.State(StateBossIntro));
                break;

                case LevelType.Editor:
                case LevelType.Frontend:
                    m_fsm.SetState(new FSM.State(StateIdle));
                break;

                default:
                        if (GameInfo.Singleton.OnIntroLevel || GameInfo.Singleton.OnSacredChildPath)
                    {
                        m_fsm.SetState(new FSM.State(StateStart));
                    }
                    else
                    {
                        m_fsm.SetState(new FSM.State(StateLevelIntro));
                    }
                break;
            }
		}

		/// <summary>
		/// Copies the current level, world, flags and counters from GameInfo, finds the boss bar
		/// target, hides the bubble and clears the completion box before starting the level music.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			Scene2d scene = Scene2d.Active;

            GameInfo.Singleton.EndSequence = false;
            m_inventory.Reset();

			m_iCurrentLevel = GameInfo.Singleton.CurrentLevel;
            // Level numbers are shown 1-based and two digits wide: CurrentLevel 0 gives 01 and 11
            // gives 12.
            m_levelString = string.Format("{0:D2}", m_iCurrentLevel + 1);
			m_iCurrentWorld = GameInfo.Singleton.CurrentWorld;
			m_currentLevelType = (LevelType)Scene2d.Active.TypeOfLevel;
			m_bOnSacredPath = GameInfo.Singleton.OnSacredChildPath;
			m_bOnIntroLevel = GameInfo.Singleton.OnIntroLevel;

			m_fMagic = GameInfo.Singleton.Magic;
			Keys = GameInfo.Singleton.Keys;
			Coins = (int)GameInfo.Singleton.Coins;
			Lives = GameInfo.Singleton.Lives;
			HighScore = GameInfo.Singleton.GetHighScore();
			Score = (int)GameInfo.Singleton.TotalWorldScore;

			// Village layer changes apply to any playfield path ending in village, compared in
			// lower case, except in editor mode.
			if (scene.PlayfieldPath.ToLower().EndsWith("village") && !ContextManager.Singleton().EditorMode)
			{
				VillageData.ApplyLayerChanges();
			}

            // On boss levels the loop keeps the last matching object, a Boss normally and a Block
            // on the sacred path, stored as a Character.
            m_target = null;
            if (scene.TypeOfLevel == (int)LevelType.Boss)
            {
				if (scene != null)
				{
					foreach (GameObjectLayer.GameObjectData objData in scene.GameObject2dList)
					{
						if (!m_bOnSacredPath)
						{
							if (objData.m_gameObject is Boss)
							{
								m_target = (Character)objData.m_gameObject;
							}
						}
                        else
                        {
                            if (objData.m_gameObject is Block)
                            {
                                m_target = (Character)objData.m_gameObject;
                            }
                        }
					}
				}
            }

			// Hides the bubble and resets the completion phase, so RenderCompletion draws nothing
			// until StateCompletion starts.
			HidePlaceBallBubble();
            m_completionState = CompletionState.None;

            LevelInfoData.PlayLevelMusic();
		}

		/// <summary>
		/// Arms three bubble showings, but only when the player has at least the place-ball magic
		/// cost; otherwise a bubble already running is left as it is.
		/// </summary>
		public void ShowPlaceBallBubble()
		{
			if (GameInfo.Singleton.Magic >= GlobalGameSettings.MAGIC_PLACEBALL_COST)
			{
				m_fPlaceBallTimer = WIZORBHUD_BUBBLE_SHOW_DURATION;
				m_bBubbleBlinkedOut = false;
				m_iNumberBlinks = WIZORBHUD_BUBBLE_NB_BLINK;
			}
		}

		/// <summary>
		/// Setting blinks to 0 stops both the countdown in StateIdle and the drawing in Render.
		/// </summary>
		public void HidePlaceBallBubble()
		{
			m_bBubbleBlinkedOut = true;
			m_iNumberBlinks = 0;
			m_fPlaceBallTimer = 0.0f;
		}
        
        /// <summary>
        /// Returning to this context restarts the level music, clears EndSequence and refreshes
        /// every panel value from GameInfo.
        /// </summary>
        public override void RegainFocus()
        {
            base.RegainFocus();
            
            LevelInfoData.PlayLevelMusic();
            GameInfo.Singleton.EndSequence = false;

			m_fMagic = GameInfo.Singleton.Magic;
			Keys = GameInfo.Singleton.Keys;
			Lives = GameInfo.Singleton.Lives;
			Coins = (int)GameInfo.Singleton.Coins;
			HighScore = GameInfo.Singleton.GetHighScore();
			Score = (int)GameInfo.Singleton.TotalWorldScore;
        }

		/// <summary>
		/// Advances the state machine, inventory and magic helper, forwards one menu input to the
		/// game over control, then handles the portrait and the game over trigger.
		/// </summary>
		public override void Tick(GameTime i_gameTime)
		{
			base.Tick(i_gameTime);
            
            m_fsm.Tick(i_gameTime);
			m_inventory.Tick(i_gameTime);
			m_magicHelper.Tick(i_gameTime);

            // One input is forwarded per tick, with up taking priority over down, then button
            // accept, then mouse accept; the game over control receives them whatever state is
            // running.
            if (m_controller.JustPressedUp())
            {
                PressedUp();
            }
            else if (m_controller.JustPressedDown())
            {
                PressedDown();
            }
            else if (m_controller.Accept())
            {
                Accept(false);
            }
            else if (m_controller.MouseAccept())
            {
                Accept(true);
            }
            
            // Once the ball-loss portrait animation has played through, the portrait returns to
            // Idle, which also lets the bubble countdown resume.
            if (m_portraitAni.CurrentAnimation == (int)WizorbHUDAnimations.FailTakingBallDown)
            {
                if (m_portraitAni.Finished)
                {
                    m_portraitAni.CurrentAnimation = (int)WizorbHUDAnimations.Idle;
                }
            }

			if (!m_bPaused)
			{
                // StopScrolling raises m_bGameOver and entering StateFailure clears it, so the
                // failure sequence starts once per message; while paused the check is skipped and
                // the switch waits for play to resume.
                if (m_bGameOver && Scene2d.Active.TypeOfLevel != (int)LevelType.Frontend)
                {
                    m_fsm.ChangeState(new FSM.State(StateFailure));
                }

				// The portrait animation holds still while paused.
				m_portraitAni.Tick(i_gameTime);
			}
		}

		public override void Uninit()
		{
			base.Uninit();
            
            AudioManager.Singleton.StopAllSounds(true);

			m_inventory.Uninit();
            m_gameOverControl.Uninit();
			m_magicHelper.Uninit();
            m_fsm.Uninit();
		}

		/// <summary>
		/// Draw order: black column, portrait, bubble, panel text and gauge, level name, magic
		/// helper, text effects, boss bar, completion box, then the inventory when paused.
		/// </summary>
		public override void Render()
		{
			Renderer renderer = Renderer.Singleton;
            Vector2 offset = new Vector2(Scene2d.Active.Offset.X, 0);

            Rectangle rect = WIZORBHUD_ZONE;
            rect.X -= (int)offset.X;
            rect.Y -= (int)offset.Y;
            
			renderer.DrawBox(rect, Color.Black);

			m_portraitAni.Render();

            // The bubble is drawn only during a showing and only while the portrait is idle, the
            // same condition under which StateIdle runs its countdown.
            if (m_iNumberBlinks > 0 && m_portraitAni.CurrentAnimation == (int)WizorbHUDAnimations.Idle && !m_bBubbleBlinkedOut)
            {
                renderer.DrawTexture(m_placeBallBubble, Vector2.Zero, Vector2.Zero, WIZORBHUD_BUBBLE_POS, Vector2.Zero, Color.White);
            }

            renderer.DrawText(HUDFONT, WIZORBHUD_LIVES_POS - offset, LocManager.Singleton.GetString(163), Color.Red); // WizOrbHUD - Lives 
            renderer.DrawText(HUDFONT, WIZORBHUD_LIVES_COUNT_POS - offset, m_livesString, Color.White); 
            renderer.DrawText(HUDFONT, WIZORBHUD_MAGIC_POS - offset, LocManager.Singleton.GetString(164), Color.White); // WizOrbHUD - Magic
            renderer.DrawTexture(m_gaugeTxt, Vector2.Zero, Vector2.Zero, WIZORBHUD_MAGIC_GAUGE_POS - offset, Vector2.Zero, Color.White);
            // Magic is on a 0 to 100 scale: 50 gives 0.5 * 42 = 21 pixels of red bar.
            float magicRatio = m_fMagic / 100.0f;
            renderer.DrawBox(new Rectangle((int)(WIZORBHUD_MAGIC_BAR_POS.X - offset.X), (int)(WIZORBHUD_MAGIC_BAR_POS.Y - offset.Y), (int)(magicRatio * WIZORBHUD_GAUGE_WIDTH), WIZORBHUD_GAUGE_HEIGHT), Color.Red);
            renderer.DrawTexture(m_coinTxt, Vector2.Zero, Vector2.Zero, WIZORBHUD_COINS_POS - offset, Vector2.Zero, Color.White);
            renderer.DrawText(HUDFONT, WIZORBHUD_COINS_COUNT_POS - offset, m_coinsString, Color.White); 
            renderer.DrawTexture(m_keyTxt, Vector2.Zero, Vector2.Zero, WIZORBHUD_KEYS_POS - offset, Vector2.Zero, Color.White);
            renderer.DrawText(HUDFONT, WIZORBHUD_KEYS_COUNT_POS - offset, m_keyString, Color.White); 
            // The high score and score lines are left out in world 0 and on the sacred path.
            if (m_iCurrentWorld != 0 && !m_bOnSacredPath)
            {
                renderer.DrawText(HUDFONT, WIZORBHUD_HIGHSCORE_POS - offset, LocManager.Singleton.GetString(165), Color.Red); // WizOrbHUD - HighScore
                renderer.DrawText(HUDFONT, WIZORBHUD_HIGHSCORE_COUNT_POS - offset, m_highScoreString, Color.White); 
                renderer.DrawText(HUDFONT, WIZORBHUD_SCORE_POS - offset, LocManager.Singleton.GetString(166), Color.Red); // WizOrbHUD - Score
                renderer.DrawText(HUDFONT, WIZORBHUD_SCORE_COUNT_POS - offset, m_scoreString, Color.White); 
            }

            RenderLevelName();
			m_magicHelper.Render();
			// Text effects render only in a ready, non-editor, non-front-end context; the states
			// pick which one shows through their Visible flags.
			if (!ContextManager.Singleton().EditorMode && ContextManager.Singleton().Ready && Scene2d.Active.TypeOfLevel != (int)LevelType.Frontend)
			{
				m_bonus.Render();
				m_boss.Render();
				m_failure.Render();
				m_level.Render();
				for (int i = 0; i < m_numbers.Length; i++)
				{
					m_numbers[i].Render();
				}
				m_start.Render();
				m_success.Render();
			}
            
            RenderBoss();
            RenderCompletion();
            
            if (m_bPaused)
            {
                // The font, position and dim arguments go to the override below, which draws only
                // the inventory.
                RenderPause((int)FontData.FontType.FontType_Menu, WIZORBHUD_PAUSE_POS - offset, 0.5f);
            }
		}

        /// <summary>
        /// World 0 outside the intro level shows two village lines centred on the level id column,
        /// 8 pixels apart; otherwise a right-aligned Level label with, below it, the first match of
        /// intro, bonus, sacred path, boss, or the plain number.
        /// </summary>
        void RenderLevelName()
        {
            Vector2 offset = new Vector2(Scene2d.Active.Offset.X, 0);

            Renderer renderer = Renderer.Singleton;
            
            if (!m_bOnIntroLevel && m_iCurrentWorld == 0)
            {
                Vector2 pos = WIZORBHUD_LEVEL_POS;
                pos.X = WIZORBHUD_LEVEL_ID_POS.X;
                RenderTextCenteredAtPos(LocManager.Singleton.GetString(172), pos - offset); // WizOrbHUD - Village
                pos += WIZORBHUD_LEVEL_LINE_OFFSET;
                RenderTextCenteredAtPos(LocManager.Singleton.GetString(173), pos - offset); // WizOrbHUD - Village
            }
            else
            {
                renderer.DrawTextAligned(HUDFONT, WIZORBHUD_LEVEL_POS - offset, LocManager.Singleton.GetString(167), Color.Red, Renderer.Alignement.Right); // WizOrbHUD - Level
                
                if (m_bOnIntroLevel)
                {
                    RenderTextCenteredAtPos(LocManager.Singleton.GetString(169), WIZORBHUD_LEVEL_ID_POS - offset); // WizOrbHUD - Intro
                }
                else if (m_currentLevelType == LevelType.Bonus)
                {
                    RenderTextCenteredAtPos(LocManager.Singleton.GetString(168), WIZORBHUD_LEVEL_ID_POS - offset); // WizOrbHUD - Bonus
                }
                else if (m_bOnSacredPath)
                {
                    // End marks the last entry of the world's SacredLevels: with 5 sacred levels,
                    // CurrentLevel 4 shows End while 0 to 3 show 01 to 04.
                    if (m_iCurrentLevel == LevelInfoData.Worlds[m_iCurrentWorld].SacredLevels.Length - 1)
                    {
                        RenderTextCenteredAtPos(LocManager.Singleton.GetString(170), WIZORBHUD_LEVEL_ID_POS - offset); // WizOrbHUD - End
                    }
                    else
                    {
                        RenderTextCenteredAtPos(m_levelString, WIZORBHUD_LEVEL_ID_POS - offset);
                    }
                }
                else if (m_currentLevelType == LevelType.Boss)
                {
                    RenderTextCenteredAtPos(LocManager.Singleton.GetString(171), WIZORBHUD_LEVEL_ID_POS - offset); // WizOrbHUD - Boss
                }
                else
                {
                    RenderTextCenteredAtPos(m_levelString, WIZORBHUD_LEVEL_ID_POS - offset);
                }
            }
        }

        /// <summary>
        /// Centres horizontally only: the text is moved left by half its measured width and keeps
        /// the given Y.
        /// </summary>
        void RenderTextCenteredAtPos(string i_sText, Vector2 i_vPos)
        {
            Renderer renderer = Renderer.Singleton;
            
            Vector2 textSize = renderer.MeasureString(HUDFONT, i_sText);
            Vector2 offset = Vector2.Zero;
            offset.X = -textSize.X * 0.5f;
            renderer.DrawText(HUDFONT, i_vPos + offset, i_sText, Color.White);
        }

        /// <summary>
        /// The game over menu is drawn here, above the drapes, and only while it is enabled.
        /// </summary>
        public override void RenderOverDrapes()
        {
            base.RenderOverDrapes();
            
            if (m_gameOverControl.Enabled)
            {
                m_gameOverControl.Render();
            }
        }

        /// <summary>
        /// Replaces the base pause rendering entirely; the arguments are not used and only the
        /// inventory is drawn.
        /// </summary>
        protected override void RenderPause(int i_fontType, Vector2 i_vPos, float i_fDimScreen)
        {
			m_inventory.Render();
        }
        
        /// <summary>
        /// Boss levels end a world, which changes the completion title, the bonus set, the total
        /// shown and the star test.
        /// </summary>
        bool IsEndOfWorld()
        {
			return (Scene2d.Active.TypeOfLevel == (int)LevelType.Boss);
		}
		
		/// <summary>
		/// Draws the target's name, CAGE for a Block and the localised boss name otherwise, a black
		/// frame after it and one pip per max HP, red for remaining HP and white for lost. With
		/// MaxHP 5 the frame is 5*4 + 2*1 + 4*2 = 30 pixels wide and pips start 1 pixel in, 6
		/// pixels apart.
		/// </summary>
		void RenderBoss()
		{
			if (m_target != null)
			{
				Renderer renderer = Renderer.Singleton;
				
				int nTextWidth = 0;
				if (m_target is Block)
				{
					renderer.DrawText((int)FontData.FontType.FontType_Default, WIZORBHUD_ENEMY_POS, "CAGE");
					nTextWidth = (int)renderer.MeasureString((int)FontData.FontType.FontType_Default, "CAGE").X;
				}
				else
				{
					renderer.DrawText((int)FontData.FontType.FontType_Default, WIZORBHUD_ENEMY_POS, LocManager.Singleton.GetString(277)); // WizOrbHUD - Vegeton
					nTextWidth = (int)renderer.MeasureString((int)FontData.FontType.FontType_Default, LocManager.Singleton.GetString(277)).X;
				}
				int barWidth = (int)((m_target.MaxHP * WIZORBHUD_HP_SIZE.X) + (2 * WIZORBHUD_HP_POS_OFFSET.X) + ((m_target.MaxHP - 1) * WIZORBHUD_HP_SPACING));
				Rectangle barRect = new Rectangle((int)WIZORBHUD_ENEMY_BAR.X + nTextWidth, (int)WIZORBHUD_ENEMY_BAR.Y, barWidth, WIZORBHUD_ENEMY_BAR_HEIGHT);
				renderer.DrawBox(barRect, Color.Black);
				
				// Draw it for real now
				barRect.X += (int)WIZORBHUD_HP_POS_OFFSET.X;
				barRect.Y += (int)WIZORBHUD_HP_POS_OFFSET.Y;
				barRect.Width = (int)WIZORBHUD_HP_SIZE.X;
				barRect.Height = (int)WIZORBHUD_HP_SIZE.Y;
				for (int i = 0; i < m_target.MaxHP; ++i)
				{
					renderer.DrawBox(barRect, i < m_target.HP ? Color.Red : Color.White);
					barRect.X += (int)(WIZORBHUD_HP_SIZE.X + WIZORBHUD_HP_SPACING);
				}
			}
		}
		
		/// <summary>
		/// Draws nothing while the phase is None; the box animation plays first and the texts
		/// appear only once it has finished.
		/// </summary>
		void RenderCompletion()
		{
            if (m_completionState != CompletionState.None)
            {
                m_scoreBox.Render();
                if (m_scoreBox.Finished)
                {
                    Renderer renderer = Renderer.Singleton;
					string title = "";
					if (IsEndOfWorld())
					{
                        title = string.Format(LocManager.Singleton.GetString(160), GameInfo.Singleton.CurrentWorld); //HUD - Completion - Title - World {0}
					}
					else
					{ 
                        title = string.Format(LocManager.Singleton.GetString(159), m_iCurrentLevel + 1); //HUD - Completion - Title - Level {0}
					}
					renderer.DrawText(HUDFONT, GetBoxTextCenteredPosition(title, WIZORBHUD_COMPLETION_HEADER_POS_Y), title, WIZORBHUD_COMPLETION_STATIC_COLOR);
					
					renderer.DrawText(HUDFONT, GetBoxTextCenteredPosition(LocManager.Singleton.GetString(161), (int)WIZORBHUD_COMPLETION_TOTALSCORE_POS.Y), LocManager.Singleton.GetString(161), WIZORBHUD_COMPLETION_STATIC_COLOR); //HUD - Completion - Total Score
					renderer.DrawText(HUDFONT, GetBoxTextCenteredPosition(LocManager.Singleton.GetString(162), (int)WIZORBHUD_COMPLETION_BONUSMONEY_POS.Y), LocManager.Singleton.GetString(162), WIZORBHUD_COMPLETION_STATIC_COLOR);
					
					// Money sums the values of the bonuses listed so far, so it grows line by line
					// as m_iDrawnBonuses rises.
					int nMoney = 0;
					Vector2 pos = WIZORBHUD_COMPLETION_BONUS_POS + WIZORBHUD_COMPLETION_BOX_POS;
					int i = 0;
					for (i = 0; i < m_completedBonuses.Count && i < m_iDrawnBonuses; i++)
					{
						renderer.DrawText(HUDFONT, pos, LocManager.Singleton.GetString(BonusData.Bonuses[(int)m_completedBonuses[i]].Name) + ":", WIZORBHUD_COMPLETION_STATIC_COLOR); //bonusdatadesc
						renderer.DrawText(HUDFONT, pos + WIZORBHUD_COMPLETION_BONUS_VALUE_OFFSET, "+" + BonusData.Bonuses[(int)m_completedBonuses[i]].Value, WIZORBHUD_COMPLETION_VALUE_COLOR);
						pos.Y += WIZORBHUD_COMPLETION_BONUS_SPACING;
						nMoney += BonusData.Bonuses[(int)m_completedBonuses[i]].Value;
					}
					
					// The total is m_fDrawnScore truncated to an integer; the star is placed 2
					// pixels right of that text at box Y + 89, so it follows the total as its
					// width grows.
					string total = string.Format("{0}", (int)m_fDrawnScore);
					Vector2 totalPos = GetBoxTextCenteredPosition(total, WIZORBHUD_COMPLETION_TOTALSCOREVALUE_POS_Y);
					Vector2 totalMeasure = renderer.MeasureString(HUDFONT, total);
					renderer.DrawText(HUDFONT, totalPos, total, WIZORBHUD_COMPLETION_VALUE_COLOR);
					
					// Position des étoiles
					if (m_star.Visible)
					{
						Vector2 vPos = Vector2.Zero;
						vPos.X = totalPos.X + totalMeasure.X + WIZORBHUD_COMPLETION_STAR_OFFSET_X;
						vPos.Y = WIZORBHUD_COMPLETION_BOX_POS.Y + WIZORBHUD_COMPLETION_STAR_POS_Y;
						m_star.SetPosition(vPos);
					}
					
					string money = string.Format(LocManager.Singleton.GetString(174), nMoney);
					renderer.DrawText(HUDFONT, GetBoxTextCenteredPosition(money, WIZORBHUD_COMPLETION_MONEY_POS_Y), money, WIZORBHUD_COMPLETION_VALUE_COLOR); //HUD - Completion - Money
					
					m_star.Render();
                }
            }
        }
        
        /// <summary>
        /// Thin forwarders from Tick to the game over control.
        /// </summary>
        void PressedUp()
        {
            m_gameOverControl.PressUp();
        }
        
        void PressedDown()
        {
            m_gameOverControl.PressDown();
        }

        void Accept(bool i_bMouseClick)
        {
            m_gameOverControl.Accept(i_bMouseClick);
        }

        /// <summary>
        /// Handles the messages linked in Init: a lost ball and a freed AI switch portrait
        /// animations, and StopScrolling raises the game over flag that Tick turns into
        /// StateFailure.
        /// </summary>
        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            base.ProcessMessage(i_sender, i_messageType, i_param);

            switch(i_messageType)
            {
                case (int)MessageType.LoseBall:
                    m_portraitAni.CurrentAnimation = (int)WizorbHUDAnimations.FailTakingBallDown;
                    m_portraitAni.CycleOnLastFrame = true;
                break;

                case (int)MessageType.AIFreed:
                    m_portraitAni.CurrentAnimation = (int)WizorbHUDAnimations.WaveGiveBall;
                    m_portraitAni.CycleOnLastFrame = true;
                break;

                case (int)MessageType.StopScrolling:
                    m_bGameOver = true;
                break;

                default:
                break;
            }

        }
        
        /// <summary>
        /// Moves to the next level index of the same world and loads it through GameInfo and
        /// LevelInfoData; both StateCompletion and the sacred path branch of StateSuccess call it.
        /// </summary>
        void GoToNextLevel()
        {
			GameInfo gameInfo = GameInfo.Singleton;
			if (!gameInfo.GameStarted)
			{
				return; // already on its way: the next level's switch waits for the drapes while this HUD still ticks
			}
			gameInfo.CurrentLevel += 1;
			gameInfo.StartLevel(); 
			gameInfo.ResetLevel();
            LevelInfoData.GotoLevel(false);
        }
        
        /// <summary>
        /// Centre of the playfield: half of the screen width minus the HUD column, truncated, at
        /// the fixed text Y.
        /// </summary>
        Vector2 GetTextPosition()
        {
            return new Vector2((int)((Constants.GAME_SCREENSIZE.X - WIZORBHUD_ZONE.Width)*0.5f), WIZORBHUD_TEXTFX_POS_Y);
        }

        /// <summary>
        /// Adds to the box position an x that centres the text in the current box frame, since
        /// boxWidth - (boxWidth + w) / 2 equals (boxWidth - w) / 2; with a 144-pixel frame and
        /// 40-pixel text that is 52, and i_offsetY is added to the box Y.
        /// </summary>
        Vector2 GetBoxTextCenteredPosition(string i_text, int i_offsetY)
        {
			Vector2 textSize = Renderer.Singleton.MeasureString(HUDFONT, i_text);
			int boxWidth = m_scoreBox.CurrentFrame.rect.Width;
            return WIZORBHUD_COMPLETION_BOX_POS + new Vector2((int)(boxWidth - ((boxWidth + textSize.X)*0.5f)), i_offsetY);
        }

        /// <summary>
        /// Keeps the bonuses whose WorldBonus flag matches the level kind, world bonuses on a boss
        /// level and level bonuses elsewhere, and that BonusData reports completed.
        /// </summary>
        void GetCompletedBonuses()
        {
            m_completedBonuses.Clear();
			for (int i = 0; i < BonusData.Bonuses.Length; i++)
            {
                if (BonusData.Bonuses[i].WorldBonus == IsEndOfWorld())
                {
                    if ( BonusData.CompletedBonus((BonusData.BonusType)i) )
                    {
                        m_completedBonuses.Add((BonusData.BonusType)i);
                    }
                }
            }
        }

        /// <summary>
        /// The level is clear when no live active AI, needed breakable non-rampart living block,
        /// living ball, unpopped bubble or active pickup remains; the first one found returns
        /// false. Because living balls count, success cannot start while a ball is still in play.
        /// </summary>
        bool HasKilledEverything()
        {
            foreach (GameObjectLayer.GameObjectData elem in Scene2d.Active.GameObject2dList)
            {
                if (elem.m_gameObject is AI)
                {
                    AI ai = (AI)elem.m_gameObject;
                    if (!ai.Dead && ai.Active)
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Block)
                {
                    Block block = (Block)elem.m_gameObject;
                    if (block.NeededForLevelEnd && block.Breakable  && !block.Rampart && !block.Dead)
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Ball)
                {
                    Ball ball = (Ball)elem.m_gameObject;
                    if (!ball.IsDead)
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Bubble)
                {
                    Bubble bubble = (Bubble)elem.m_gameObject;
                    if (!bubble.IsPopped)
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Pickup)
                {
                    if (elem.m_gameObject.Active)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

		/// <summary>
		/// An earlier test than HasKilledEverything: it reads HP rather than dead flags, ignores
		/// balls and pickups, and on boss levels counts only AIs marked saveable. Any remaining
		/// target returns false at once.
		/// </summary>
		bool ShouldStopAllBalls()
		{
            bool allDead = true;
            foreach (GameObjectLayer.GameObjectData elem in Scene2d.Active.GameObject2dList)
            {
                if (elem.m_gameObject is AI)
                {
                    AI ai = (AI)elem.m_gameObject;
					if ((ai.HP > 0)
						&& (ai.Active)
						&& ((Scene2d.Active.TypeOfLevel != (int)LevelType.Boss) || (elem.m_bSaveable)))
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Block)
                {
                    Block block = (Block)elem.m_gameObject;
                    if (block.NeededForLevelEnd && block.Breakable  && !block.Rampart && block.HP > 0)
                    {
                        return false;
                    }
                }
                else if (elem.m_gameObject is Bubble)
                {
                    Bubble bubble = (Bubble)elem.m_gameObject;
                    if (!bubble.IsPopped)
                    {
                        return false;
                    }
                }

                // Any dead paddle makes the result false; when the loop finishes with such a
                // paddle, FromTheGrave is unlocked and the balls are not stopped this tick.
                if (elem.m_gameObject is Paddle)
                {
                    Paddle paddle = (Paddle)elem.m_gameObject;
                    if (paddle.IsDead)
                    {
                        allDead = false;
                    }
                }
            }

            if (!allDead)
            {
                AchievementManager.Singleton.UnlockAchievement((int)AchievementsData.AchievementID.FromTheGrave);
            }

			return allDead;
		}
        
        /// <summary>
        /// Returns the first controller, in player order, that pressed pause this tick, or null.
        /// </summary>
        PlayerController SomeonePaused()
        {
            GameInfo gameInfo = GameInfo.Singleton;
            for( int i = 0; i < gameInfo.Players.Count; ++i)
            {
                if (gameInfo.Players[i].m_controller.PressedPause())
                {
                    return gameInfo.Players[i].m_controller;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Moves pending points into both score and coins at 100 per second, never more than
        /// remain: at 60 frames a second about 1.67 points per tick, so a 50-point bonus takes 0.5
        /// seconds and sounds every 2 points.
        /// </summary>
        void UpdateScore(GameTime i_gameTime)
        {
            GameInfo gameInfo = GameInfo.Singleton;
            
			if (m_fPointsToAdd > 0)
            {
				float deltaPointsToAdd = WIZORBHUD_COMPLETION_POINTS_PER_SECOND * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                if (deltaPointsToAdd > m_fPointsToAdd) deltaPointsToAdd = m_fPointsToAdd;

                m_fPointsToAdd -= deltaPointsToAdd;

                gameInfo.Score += deltaPointsToAdd;
                gameInfo.Coins += deltaPointsToAdd;

                m_fIncrementToSfx -= deltaPointsToAdd;
                if (m_fIncrementToSfx <= 0.0f)
                {
                    m_fIncrementToSfx = WIZORBHUD_POINT_INCREMENT_TO_SFX;
                    AudioManager.Singleton.PlaySound((int)SoundIDs.CountPoints);
                }

                // The clamp above makes the remainder exactly 0 on the last share, so this test is
                // reached and both totals are rounded to whole numbers.
                if (m_fPointsToAdd == 0)
                {
					gameInfo.Score = (float)Math.Round((double)gameInfo.Score);
					gameInfo.Coins = (float)Math.Round((double)gameInfo.Coins);
                }

                // On a boss level the box shows the world total instead of the level score.
                if (IsEndOfWorld())
                {
					m_fDrawnScore = gameInfo.TotalWorldScore;
                }
                else
                {
					m_fDrawnScore = gameInfo.Score;
                }
            }
            
            // Once the star is visible this test stops; on a boss level, reaching the world's good
            // score shows the star, restarts its animation and checks the superstar achievement.
            if (!m_star.Visible)
            {
				if (IsEndOfWorld())
				{
					if (gameInfo.TotalWorldScore >= GetScoreToBeat())
					{
						AchievementTestCyrusSuperStar();
						m_star.Visible = true;
						m_star.CurrentAnimation = 0;
					}
				}
            }
        }
        
        /// <summary>
        /// Good score of the current world from LevelInfoData, the threshold for the completion
        /// star.
        /// </summary>
        float GetScoreToBeat()
        {
            GameInfo gameInfo = GameInfo.Singleton;

			float nScore = 0;
			nScore = LevelInfoData.Worlds[gameInfo.CurrentWorld].GoodScore;
			
            return nScore;
        }

        /// <summary>
        /// Checks worlds 1 to 5: every world other than the current one, whose total was just
        /// compared, must have a saved score of at least its good score.
        /// </summary>
        void AchievementTestCyrusSuperStar()
        {
            GameInfo gameInfo = GameInfo.Singleton;
            for (int i = 1; i < 6; ++i)
            {
                if ( (i != gameInfo.CurrentWorld) && (gameInfo.Save.m_iScores[i] < LevelInfoData.Worlds[i].GoodScore) )
                {
                    return;
                }
            }
            AchievementManager.Singleton.UnlockAchievement((int)AchievementsData.AchievementID.CyrusSuperstar);
        }
        
        /// <summary>
        /// Unlocks InOneGulp for a Perfect bonus on world 4, level index 2, shown as level 03.
        /// </summary>
        void AchievementTestInOneGulp()
        {
            if ( (BonusData.CompletedBonus(BonusData.BonusType.Perfect)) && (m_iCurrentWorld == 4) && (m_iCurrentLevel == 2) )
            {
                AchievementManager.Singleton.UnlockAchievement((int)AchievementsData.AchievementID.InOneGulp);
            }
        }

        /// <summary>
        /// Normal play: each update copies the panel values from GameInfo, runs the bubble timer,
        /// opens the pause state on a pause press or a disconnected first controller, and otherwise
        /// watches the scene for the end of the level.
        /// </summary>
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_bIdle = true;
                break;

                case FSM.StateStep.Update:

					m_fMagic = GameInfo.Singleton.Magic;
					Keys = GameInfo.Singleton.Keys;
					Lives = GameInfo.Singleton.Lives;
					Coins = (int)GameInfo.Singleton.Coins;
					HighScore = GameInfo.Singleton.GetHighScore();
					Score = (int)GameInfo.Singleton.TotalWorldScore;

                    if (!Paused)
                    {
                        if (m_iNumberBlinks > 0 && m_portraitAni.CurrentAnimation == (int)WizorbHUDAnimations.Idle)
                        {
                            // Trace from ShowPlaceBallBubble: visible 2 s, hidden 0.5 s, visible 2
                            // s with 2 left, hidden 0.5 s, visible 2 s with 1 left, hidden 0.5 s,
                            // then the count reaches 0 and Render stops drawing it. The countdown
                            // halts while the portrait is not idle.
                            m_fPlaceBallTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            if (m_fPlaceBallTimer <= 0)
                            {
                                m_bBubbleBlinkedOut = !m_bBubbleBlinkedOut;
                                if (m_bBubbleBlinkedOut)
                                {
                                    m_fPlaceBallTimer = WIZORBHUD_BUBBLE_BLINK_DURATION;
                                }
                                else
                                {
                                    --m_iNumberBlinks;
                                    //At the end, fake a show so the last message stays 2 seconds
                                    m_fPlaceBallTimer = WIZORBHUD_BUBBLE_SHOW_DURATION;
                                }
                            }
                        }

                        // Setting Paused switches to StatePaused; PauseOwner records the
                        // controller that must cancel the pause.
                        PlayerController somebodyPaused = SomeonePaused();
                        if (somebodyPaused != null)
                        {
                            Paused = true;
                            PauseOwner = somebodyPaused;
                            
                        }
                        else if (GameInfo.Singleton.Players[0].m_controller.Disconnected())
                        {
                            // A disconnected first controller also pauses, owned by that
                            // controller.
                            Paused = true;
                            PauseOwner = GameInfo.Singleton.Players[0].m_controller;
                        }
                        else
                        {
                            if (Scene2d.Active.TypeOfLevel != (int)LevelType.Frontend)
                            {
								// EndSequence is set here so HideBalls goes out once per level;
								// Reset and RegainFocus clear it.
								if (!GameInfo.Singleton.EndSequence)
								{
									if (ShouldStopAllBalls())
									{
										GameInfo.Singleton.EndSequence = true;
										
										SendMessageAll((int)MessageType.HideBalls, null);
									}
								}
                                
                                // Runs every update whether or not the end sequence has started;
                                // it passes only once every target is gone and no ball remains.
                                if (HasKilledEverything())
                                {
                                    m_fsm.ChangeState(new FSM.State(StateSuccess));
                                }
                            }
                        }
                    }

				break;

                case FSM.StateStep.Exit:
                    // Leaving idle cancels any bubble and makes Paused read true.
                    m_iNumberBlinks = 0;
                    m_bIdle = false;
                break;

            }
		}

        /// <summary>
        /// Shows the inventory while paused; the owner's cancel clears Paused, whose setter returns
        /// to StateIdle, and this state's Exit hides the inventory.
        /// </summary>
        public void StatePaused(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_inventory.Show();
                break;

                case FSM.StateStep.Update:
                    if (PauseOwner != null && PauseOwner.Cancel())
                    {
                        Paused = false;
                    }    

                break;

                case FSM.StateStep.Exit:
                    m_inventory.Hide();
                break;
            }
        }

        /// <summary>
        /// Plays the start text from TextStart_NormalStart, moving to the next animation id each
        /// time one finishes, until TextStart_NormalEnd finishes and play goes idle; the ids
        /// between the two must be consecutive.
        /// </summary>
        public void StateStart(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_start.Visible = true;
                    m_start.CurrentAnimation = (int)WizorbAnimationText.TextStart_NormalStart;
                    m_start.SetPosition(GetTextPosition());
                break;

                case FSM.StateStep.Update:
                    m_start.Tick(i_gameTime);

                    if (m_start.Finished)
                    {
                        if (m_start.CurrentAnimation == (int)WizorbAnimationText.TextStart_NormalEnd)
                        {
                            m_fsm.ChangeState(new FSM.State(StateIdle));
                        }
                        else
                        {
                            m_start.CurrentAnimation += 1;
                        }
                    }
                break;

                case FSM.StateStep.Exit:
                    m_start.Visible = false;
                break;
            }
        }

        public void StateLevelIntro(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_level.CurrentAnimation = (int)WizorbAnimationText.TextLevel_Level;
                    m_level.Visible = true;
                    // Digit animations come in pairs, so digit d starts at TextNumbers_0 + 2d: for
                    // world 3 and CurrentLevel 11 the slots are TextNumbers_0 + 6, the dot, then +
                    // 2 and + 4 for the tens and units of the shown level 12.
                    m_numbers[0].CurrentAnimation = (int)WizorbAnimationText.TextNumbers_0 + (GameInfo.Singleton.CurrentWorld * 2);
                    m_numbers[1].CurrentAnimation = (int)WizorbAnimationText.TextNumbers_Dot;
                    m_numbers[2].CurrentAnimation = (int)WizorbAnimationText.TextNumbers_0 + (((GameInfo.Singleton.CurrentLevel + 1) / 10) * 2);
                    m_numbers[3].CurrentAnimation = (int)WizorbAnimationText.TextNumbers_0 + (((GameInfo.Singleton.CurrentLevel + 1) % 10) * 2);
                    // Width of the four number frames plus a 1-pixel gap between neighbours; with
                    // 7-pixel frames that is 28 + 3 = 31.
                    int totalWidth = 0;
                    for (int i = 0; i < m_numbers.Length; i++)
                    {
                        m_numbers[i].Visible = true;
                        totalWidth += m_numbers[i].CurrentFrame.rect.Width;                       
                        if (i < m_numbers.Length - 1)
                            totalWidth += 1;
                    }
                    // The start x is the text centre less half the number width; the Level word
                    // goes there and the numbers follow after its frame width, its frame x offset
                    // and 6 more pixels, each one 1 pixel after the previous.
                    Vector2 pos = GetTextPosition() - new Vector2((int)(totalWidth * 0.5f), 0);
                    m_level.SetPosition(pos);
                    pos.X += (m_level.CurrentFrame.rect.Width + m_level.CurrentFrame.pos.X + WIZORBHUD_LEVEL_OFFSET_X);
                    for (int i = 0; i < m_numbers.Length; i++)
                    {
                        m_numbers[i].SetPosition(pos);
                        pos.X += (m_numbers[i].CurrentFrame.rect.Width + 1);
                    }
                break;

                case FSM.StateStep.Update:
                    m_level.Tick(i_gameTime);
                    for (int i = 0; i < m_numbers.Length; i++)
                    {
                        m_numbers[i].Tick(i_gameTime);
                    }
                    if (m_level.Finished)
                    {
                        if (m_level.CurrentAnimation == (int)WizorbAnimationText.TextLevel_LevelEnd)
                        {
                            m_fsm.ChangeState(new FSM.State(StateStart));
                        }
                        else
                        {
                            // Word and numbers advance together to their next animation until the
                            // word's LevelEnd animation finishes, then the start text plays.
                            m_level.CurrentAnimation += 1;
                            for (int i = 0; i < m_numbers.Length; i++)
                            {
                                m_numbers[i].CurrentAnimation += 1; // 02, 03, 15, 16...
                            }
                        }
                    }
                break;

                case FSM.StateStep.Exit:
                    m_level.Visible = false;
                    for (int i = 0; i < m_numbers.Length; i++)
                    {
                        m_numbers[i].Visible = false;
                    }
                break;
            }
        }

        /// <summary>
        /// Steps through the boss text animations the same way as StateStart, then hands over to
        /// StateStart.
        /// </summary>
        public void StateBossIntro(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_boss.Visible = true; 
                    m_boss.CurrentAnimation = (int)WizorbAnimationText.TextBoss_TextStart;
                    m_boss.SetPosition(GetTextPosition());
                break;

                case FSM.StateStep.Update:
                    m_boss.Tick(i_gameTime);
                    if (m_boss.Finished)
                    {
                        if (m_boss.CurrentAnimation == (int)WizorbAnimationText.TextBoss_TextEnd)
                        {                            
                            m_fsm.ChangeState(new FSM.State(StateStart));
                        }
                        else
                        {
                            m_boss.CurrentAnimation += 1;
                        }
                    }
                break;

                case FSM.StateStep.Exit:
                    m_boss.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Same stepping as StateBossIntro, with the bonus text.
        /// </summary>
        public void StateBonusIntro(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_bonus.Visible = true; 
                    m_bonus.CurrentAnimation = (int)WizorbAnimationText.TextBonus_TextStart;
                    m_bonus.SetPosition(GetTextPosition());
                break;

                case FSM.StateStep.Update:
                    m_bonus.Tick(i_gameTime);
                    if (m_bonus.Finished)
                    {
                        if (m_bonus.CurrentAnimation == (int)WizorbAnimationText.TextBonus_TextEnd)
                        {                            
                            m_fsm.ChangeState(new FSM.State(StateStart));
                        }
                        else
                        {
                            m_bonus.CurrentAnimation += 1;
                        }
                    }
                break;

                case FSM.StateStep.Exit:
                    m_bonus.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Broadcasts AllMonstersKilled, shows the success text and plays the level-complete music
        /// once, without looping.
        /// </summary>
        public void StateSuccess(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    SendMessageAll((int)MessageType.AllMonstersKilled, null);

                    m_success.Visible = true; 
                    m_success.CurrentAnimation = (int)WizorbAnimationText.TextSuccess_TextStart;
                    m_success.SetPosition(GetTextPosition());

                    AudioManager.Singleton.PlayMusic("Audio\\Music\\BGM_LevelComplete", false);
                break;

                case FSM.StateStep.Update:
                    m_success.Tick(i_gameTime);
                    if (m_success.Finished)
                    {
                        if (m_success.CurrentAnimation == (int)WizorbAnimationText.TextSuccess_TextEnd)
                        {
                            // After the text: a bonus level pops its context, the intro level
                            // resets to world 0 with fresh lives and loads the next level behind
                            // closing drapes, the sacred path goes straight to the next level, and
                            // other levels show the completion box.
                            if (Scene2d.Active.TypeOfLevel == (int)LevelType.Bonus)
                            {
                                ContextManager.Singleton().PopContext(1, Color.Black);
                            }
                            else if (GameInfo.Singleton.OnIntroLevel)
                            {
                                GameInfo.Singleton.OnIntroLevel = false;
                                GameInfo.Singleton.CurrentWorld = 0;
                                GameInfo.Singleton.EndWorld(false, true);
                                GameInfo.Singleton.ResetLives();
                                ContextManager.Singleton().CloseDrapes();
                                LevelInfoData.GotoLevel(false);
                            }
                            else if (m_bOnSacredPath)
                            {
                                GoToNextLevel();
                            }
                            else
                            {
                                m_fsm.ChangeState(new FSM.State(StateCompletion));
                            }
                        }
                        else if (!AudioManager.Singleton.IsMusicPlaying)
                        {
                            // Each step before the end waits for the music to stop, so the success
                            // text ends no earlier than the jingle.
                            m_success.CurrentAnimation += 1;
                        }
                        
                    }
                break;

                case FSM.StateStep.Exit:
                    m_success.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Clears the game over flag first so Tick does not re-enter this state, plays the missed
        /// text and then opens the game over menu.
        /// </summary>
        public void StateFailure(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_bGameOver = false;
                    m_failure.Visible = true; 
                    m_failure.CurrentAnimation = (int)WizorbAnimationText.TextMissed_TextStart;
                    m_failure.SetPosition(GetTextPosition());
                break;

                case FSM.StateStep.Update:
                    m_failure.Tick(i_gameTime);
                    if (m_failure.Finished)
                    {
                        if (m_failure.CurrentAnimation == (int)WizorbAnimationText.TextMissed_TextEnd)
                        {
                            m_fsm.ChangeState(new FSM.State(StateGameOver));
                        }
                        else
                        {
                            m_failure.CurrentAnimation += 1;
                        }
                    }
                break;

                case FSM.StateStep.Exit:
                    m_failure.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Runs the score box phases: ShowBox until the box animation ends, ShowBonuses adding one
        /// bonus at a time once the previous one has been counted, FinishCalculatingScore until the
        /// last points land, then Done, where accept moves on.
        /// </summary>
        public void StateCompletion(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    
                    m_completionState = CompletionState.ShowBox;
                    // The timer starts at 0 so the first bonus is added as soon as the box has
                    // finished.
                    m_fLocalTimer = 0.0f;
                    
                    AchievementTestInOneGulp();
                    GetCompletedBonuses();
                    
					m_scoreBox.CurrentAnimation = 0;
					m_scoreBox.Visible = true;
                    
                    m_iDrawnBonuses = 0;
                    m_fPointsToAdd = 0;
                    
                    // The starting total depends on the level kind in the same way as in
                    // UpdateScore.
                    if (IsEndOfWorld())
                    {
                        m_fDrawnScore = GameInfo.Singleton.TotalWorldScore;
                    }
                    else
                    {
                        m_fDrawnScore = GameInfo.Singleton.Score;
                    }
                break;

                case FSM.StateStep.Update:
                    
					Coins = (int)GameInfo.Singleton.Coins;
					HighScore = GameInfo.Singleton.GetHighScore();
					Score = (int)GameInfo.Singleton.TotalWorldScore;

                    // Accept before Done skips ahead: the box jumps to its last frame, every
                    // remaining bonus is added at once and the phase becomes Done; accept in Done
                    // adds the level score to WorldScore and loads the next level.
                    if (m_controller.Accept() || m_controller.MouseAccept())
                    {
                        if (m_completionState == CompletionState.Done)
                        {
                            // TOTAL ACCUMULATED SCORE
							GameInfo.Singleton.WorldScore += GameInfo.Singleton.Score;
                            
                            GoToNextLevel();
                        }
                        else
                        {
                            m_scoreBox.CurrentFrameID = m_scoreBox.CurrentAnimationFrameCount - 1;
                            while (m_iDrawnBonuses < m_completedBonuses.Count)
                            {
                                m_fPointsToAdd += BonusData.Bonuses[(int)m_completedBonuses[m_iDrawnBonuses]].Value;
                                ++m_iDrawnBonuses;
                            }

                            // Rounded sums match the rounding UpdateScore applies when counting
                            // ends.
                            GameInfo.Singleton.Score = (float)Math.Round((double)(GameInfo.Singleton.Score + m_fPointsToAdd));
                            GameInfo.Singleton.Coins = (float)Math.Round((double)(GameInfo.Singleton.Coins + m_fPointsToAdd));

                            if (IsEndOfWorld())
                            {
                                m_fDrawnScore = GameInfo.Singleton.TotalWorldScore;
                            }
                            else
                            {
                                m_fDrawnScore = GameInfo.Singleton.Score;
                            }
                            m_fPointsToAdd = 0;
                            m_completionState = CompletionState.Done;
                        }
                    }

                    // After the skip branch m_fPointsToAdd is 0, so this call then only runs the
                    // star test.
                    UpdateScore(i_gameTime);
                    
                    m_scoreBox.Tick(i_gameTime);
                    m_star.Tick(i_gameTime);
                    switch (m_completionState)
                    {
                        case CompletionState.ShowBox:
                            if (m_scoreBox.Finished)
                            {
                                // Relies on enum order: ShowBox + 1 is ShowBonuses.
                                m_completionState = m_completionState + 1;
                            }
                        break;

                        case CompletionState.ShowBonuses:
                            if (m_fPointsToAdd <= 0)
                            {
                                if (m_fLocalTimer > 0)
                                {
                                    m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                                    // Returning here ends this update; nothing further in the
                                    // method remains to run.
                                    return;
                                }
                                
                                m_fLocalTimer = WIZORBHUD_COMPLETION_DELAY_BONUS;
                                // A 50-point bonus is listed now, counted by UpdateScore over 0.5
                                // seconds, and only then does the 0.5-second delay before the next
                                // one begin.
                                m_fPointsToAdd += BonusData.Bonuses[(int)m_completedBonuses[m_iDrawnBonuses]].Value;
                                ++m_iDrawnBonuses;
                                if (m_iDrawnBonuses >= m_completedBonuses.Count)
                                {
                                    m_completionState = m_completionState + 1;
                                }
                            }
                        break;

                        case CompletionState.FinishCalculatingScore:
                            if (m_fPointsToAdd <= 0)
                            {
                                m_completionState = m_completionState + 1;
                            }
                        break;

                        case CompletionState.Done:
                        break;
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_scoreBox.Visible = false;
                    m_star.Visible = false;
                    // Resetting to None makes RenderCompletion draw nothing.
                    m_completionState = CompletionState.None;
                break;
            }
        }

        /// <summary>
        /// Shows the game over menu, ticks it and returns to idle when it reports Resume; Exit
        /// hides and disables it so RenderOverDrapes stops drawing it.
        /// </summary>
        public void StateGameOver(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_gameOverControl.Show();
                    break;

                case FSM.StateStep.Update:
                    
                    m_gameOverControl.Tick(i_gameTime);
                    if (m_gameOverControl.Resume())
                    {
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                break;

                case FSM.StateStep.Exit:
                    m_gameOverControl.Visible = false;
                    m_gameOverControl.Enabled = false;
                break;
            }
        }

	}
}
