/*
 * Runs the game loop on the XNA Game class. It builds the content, context, renderer and input
 * managers, initializes each engine subsystem, then each frame ticks them and draws the active
 * context. Init runs from Initialize and, if it has not finished, again from Update, which then
 * skips the rest of that frame. Input and context logic only advance while the window is active,
 * but the platform, save, stats, achievement and audio ticks run regardless. When the context
 * manager asks to exit, platform services shut down before Exit is called.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Save;
using Syriren.Engine.Steam;
using Syriren.Engine.System.Achievements;
using Syriren.Engine.System.Helper;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Localisation;
using Syriren.Game;
using Syriren.Game.Data;
using Syriren.System.Input;
using Syriren.System.Stats;

namespace Syriren
{
	public class SyrirenGame : global::Microsoft.Xna.Framework.Game
	{
		[DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Auto)]
		public static extern uint MessageBox(IntPtr hWnd, string text, string caption, uint type);

		public SyrirenGame()
		{
			this.m_content = new ContentManager(this.Services, "Content");
			this.m_contextManager = new ContextManager(this);
			// StartWindowed is read here, so it must be set before the game object is constructed.
			this.m_renderer = Renderer.CreateSingleton(this, SyrirenGame.StartWindowed);
			this.m_inputManager = new InputManager(this);
			this.m_renderer.IsMouseVisible = false;
		}

		protected override void Initialize()
		{
			base.Initialize();
			// With a variable time step, Update runs once per frame and all timers rely on
			// ElapsedGameTime instead of a fixed tick.
			base.IsFixedTimeStep = false;
			this.Init();
		}

		private void Init()
		{
			Helpers.PROJECT_NAME = "Wizorb";
			SaveSystemBase.Singleton.Init("Example Studio", "Wizorb", "GameSave.sav");
			this.m_contextManager.GlobalContentManager = this.m_content;
			this.m_contextManager.Init();
			this.m_contextManager.LoadDrapes("Global\\DoorLeft", "Global\\DoorRight", 33, 32);
			this.m_contextManager.Popup.FontType = (int)FontData.FontType.FontType_Menu;
			LocManager.Singleton.Init(LocData.LANGUAGES);
			Stats.Init(this.m_content);
			this.m_renderer.Init();
			this.InitPlatform();
			AudioManager.Singleton.Init(SFXHeader.Sounds);
			if (!Constants.USEBIGFILE)
			{
				this.m_renderer.SetCursorPath("2d\\Animations\\HUD\\Cursor\\Cursor");
				AchievementManager.Singleton.Init(278);
			}
			this.m_renderer.LoadFonts(FontData.RENDERER_FONT_LIST);
			// Casting the tick count to int keeps its low 32 bits as the random seed.
			SyrirenMath.Randomize((int)DateTime.Now.Ticks);
			this.m_contextManager.SwitchToContext("Syriren.Game.Menu.LogoScreen");
			this.InitLeaderboards();
			// Set last, so Update keeps calling Init until every step has run.
			this.m_bInitialized = true;
		}

		protected override void LoadContent()
		{
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
			// Set before the initialization check, so GameClock is current even on a frame spent
			// in Init.
			GameInfo.Singleton.GameClock = gameTime;
			if (!this.m_bInitialized)
			{
				this.Init();
				return;
			}
			this.m_renderer.Tick(gameTime);
			this.UpdatePlatform(gameTime);
			Stats.Tick(gameTime);
			SaveSystemBase.Singleton.Tick();
			// While the window is inactive, input and the active context are frozen, which pauses
			// gameplay and menus.
			if (base.IsActive)
			{
				this.m_inputManager.Tick(gameTime);
				this.m_contextManager.Tick(gameTime);
			}
			AchievementManager.Singleton.Tick(gameTime);
			AudioManager.Singleton.Tick(gameTime);
			base.Update(gameTime);
			// Checked after every subsystem has ticked, so the frame completes before shutdown.
			if (this.m_contextManager.ShouldExit)
			{
				this.UninitPlatform();
				base.Exit();
			}
		}

		protected override void Draw(GameTime gameTime)
		{
			this.m_renderer.Begin(true, Vector2.Zero);
			this.m_contextManager.Render();
			this.RenderPlatform();
			AchievementManager.Singleton.Render();
			this.m_renderer.End();
			base.Draw(gameTime);
		}

		private void InitPlatform()
		{
			SteamWorks.Singleton.Init();
			foreach (AchievementsData.AchievementInfo achievementInfo in AchievementsData.ACHIEVEMENTINFO)
			{
				AchievementManager.Singleton.Add((int)achievementInfo.m_name, (int)achievementInfo.m_description, achievementInfo.m_iPoints, achievementInfo.m_sIcon);
			}
			// The callback is attached after the loop because it indexes Achievements by id, which
			// needs that entry registered.
			AchievementManager.Singleton.Achievements[(int)AchievementsData.AchievementID.FilthyRich].Test = new global::Syriren.Engine.System.Achievements.Achievement.TestAchivementCallback(GameInfo.Singleton.AchievementReachedFilthyRich);
		}

		private void InitLeaderboards()
		{
			global::Syriren.Engine.Steam.LeaderboardManager leaderboardManager = new global::Syriren.Engine.Steam.LeaderboardManager();
			leaderboardManager.Init("YOUR_APP_ID", "YOUR_SECRET_KEY");
			// Registers the first six LEADERBOARDINFO entries, so that table must hold at least
			// six.
			for (int i = 0; i < 6; i++)
			{
				leaderboardManager.Add(new global::Syriren.Engine.Steam.Leaderboard(LeaderboardData.LEADERBOARDINFO[i].m_iName, LeaderboardData.LEADERBOARDINFO[i].m_sKey));
			}
		}

		private void UninitPlatform()
		{
			SteamWorks.Singleton.Uninit();
		}

		private void UpdatePlatform(GameTime i_gameTime)
		{
			SteamWorks.Singleton.Tick(i_gameTime);
			this.UpdateFullScreenToggle();
			LeaderboardManagerBase.Singleton.Tick();
		}

		private void RenderPlatform()
		{
		}

		private void UpdateFullScreenToggle()
		{
			// Alt+Enter toggles fullscreen: Enter must be newly pressed while either Alt key is
			// held. This runs even when the window is inactive.
			if (this.m_inputManager.IsKeyJustPressed(Keys.Enter))
			{
				if (this.m_inputManager.IsKeyPressed(Keys.LeftAlt) || this.m_inputManager.IsKeyPressed(Keys.RightAlt))
				{
					// The toggle is skipped while the renderer has no graphics manager, and the
					// back buffer is reset so the new mode takes effect.
					if (this.m_renderer.GraphicsMgr != null)
					{
						this.m_renderer.Fullscreen = !this.m_renderer.Fullscreen;
						this.m_renderer.SetBackBuffer();
					}
				}
			}
		}

		private void ShowMessage(Exception ex)
		{
		}

		private bool m_bInitialized;

		private ContentManager m_content;

		private ContextManager m_contextManager;

		private Renderer m_renderer;

		private InputManager m_inputManager;

		public static bool StartWindowed;
	}
}
