/*
 * Shows the title logo with a "PRESS START" prompt that blinks once per second and waits for a
 * start press. The first press records player 0's input type, plays the accept sound and asks the
 * save system to load that player's save if it has not been loaded yet. After that, Tick stops
 * blinking and reading input and only waits for the save system to be ready. It then switches to
 * MainMenu with a one-second black transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Save;
using Syriren.Engine.System;
using Syriren.System.Input;
namespace Syriren.Game.Menu
{
	public class TitleScreen : Context
	{
		private readonly Vector2 TITLESCREEN_PRESSSTART_POS = new Vector2(192f, 151f);

		private const string TITLESCREEN_LOGO = "Menu\\MainMenu\\wizorb_titlescreen";

		private const string TITLESCREEN_PRESSSTART_TXT = "PRESS START";

		private const float TITLESCREEN_FADE_DURACTION = 1f;

		private Texture2D m_logoTxt;

		/// <summary>
		/// Seconds left until the prompt toggles. It starts at 1, so the first toggle comes after
		/// one second.
		/// </summary>
		private float m_fLocalTimer = 1f;

		private bool m_bBlinkedOut;

		/// <summary>
		/// Once PressedStart sets this, Tick only waits for the save, so a second press cannot
		/// start again.
		/// </summary>
		private bool m_bRequestStart;

		public TitleScreen()
		{
		}

		public override void Init()
		{
			base.Init();
			ContextManager contextManager = ContextManager.Singleton();
			this.m_logoTxt = contextManager.LoadContent<Texture2D>(TITLESCREEN_LOGO);
			contextManager.QuickSetDrapePos(0);
		}

		public override void Tick(GameTime gameTime)
		{
			if (this.m_bRequestStart)
			{
				if (SaveSystemBase.Singleton.Ready)
				{
					ContextManager contextManager = ContextManager.Singleton();
					contextManager.SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
				}
			}
			else
			{
				base.Tick(gameTime);
				this.m_fLocalTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fLocalTimer <= 0f)
				{
					// Resetting to the full duration, rather than adding it, drops any overshoot
					// from a long frame.
					this.m_fLocalTimer = TITLESCREEN_FADE_DURACTION;
					this.m_bBlinkedOut = !this.m_bBlinkedOut;
				}
				if (InputManager.Singleton.IsButtonJustPressed(0, Buttons.Start))
				{
					this.PressedStart(InputManager.InputType.Joystick1);
					// Returning here keeps a keyboard press in the same frame from starting a
					// second time.
					return;
				}
				if (InputManager.Singleton.IsKeyJustPressed(Keys.Enter) || InputManager.Singleton.IsMouseLeftJustClicked())
				{
					// Enter or a click is ignored until the save system is ready, and it must then
					// be pressed again.
					if (SaveSystemBase.Singleton.Ready)
					{
						this.PressedStart(InputManager.InputType.Keyboard);
					}
				}
			}
		}

		public override void Uninit()
		{
			base.Uninit();
		}

		public override void Render()
		{
			base.Render();
			Renderer renderer = Renderer.Singleton;
			renderer.DrawTexture(this.m_logoTxt, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);
			if (!this.m_bBlinkedOut)
			{
				int font = (int)FontData.FontType.FontType_Menu;
				Vector2 textPos = this.TITLESCREEN_PRESSSTART_POS;
				// Centres the text on X = 192. For example, a measured width of 80 gives X = 152.
				textPos.X = textPos.X - renderer.MeasureString(font, TITLESCREEN_PRESSSTART_TXT).X / 2f;
				renderer.DrawText(font, textPos, TITLESCREEN_PRESSSTART_TXT);
			}
		}

		private void PressedStart(InputManager.InputType i_inputType)
		{
			GameInfo.Singleton.Players[0] = new GameInfo.PlayerInfo(i_inputType);
			// Keeps the prompt on screen while Tick waits for the save.
			this.m_bBlinkedOut = false;
			AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
			PlayerIndex playerIndex = GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex();
			// A save that is already loaded is reused rather than loaded again.
			if (!SaveSystemBase.Singleton.LoadedSave(playerIndex))
			{
				SaveSystemBase.Singleton.RequestLoad(GameInfo.Singleton.Save, playerIndex);
			}
			this.m_bRequestStart = true;
		}
	}
}
