/*
 * Plays the end-credits screen: a sequence of background images, credit pages drawn one at a time,
 * and an animated character that runs a blink-out sequence on the last page. A chain of state
 * callbacks moves each page through show, idle, hide and hidden phases, then switches to the main
 * menu after the last page. UpdateCyrusState runs a second, smaller state machine alongside it.
 * The show state starts that machine on the final page, and when it finishes it pushes the credits
 * machine into the hide state, because the idle state stops counting down on the final page.
 * Images change on a timer sized so the sequence spans all pages.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Data;
using Syriren.System.FSM;

namespace Syriren.Game.Menu
{
	public class EndCredits : MenuBase
	{
		public EndCredits() : base(MenuBase.Buttons.None, "")
		{
			ContextManager.Singleton().QuickSetDrapePos(0);
		}

		public override void Init()
		{
			base.Init();
			this.m_cyrus.AnimationSetPath = ENDCREDITS_CYRUS_ANIM;
			this.m_cyrus.SetPosition(CreditData.CREDITS_CYRUS_POS);
			// Each page spends 0.3 s showing, 3 s idle, 0.3 s hiding and 0.3 s hidden, 3.9 s in
			// all, and that total is split evenly among the images. With 8 pages and 4 images,
			// each image lasts 8 × 3.9 / 4 = 7.8 s. The final page is held longer by the character
			// sequence, and the last image simply stays up.
			this.m_fImageDuration = CreditData.CREDITS_NAMES.Length * 3.9f / (float)EndCredits.ENDCREDITS_IMAGE.Length;
			ContextManager contextManager = ContextManager.Singleton();
			this.m_images = new Texture2D[EndCredits.ENDCREDITS_IMAGE.Length];
			for (int i = 0; i < EndCredits.ENDCREDITS_IMAGE.Length; i++)
			{
				this.m_images[i] = contextManager.LoadContent<Texture2D>(EndCredits.ENDCREDITS_IMAGE[i]);
			}
			AudioManager.Singleton.PlayMusic(ENDCREDITS_MUSIC, true);
		}

		public override void Load()
		{
			base.Load();
			// Starts at -1 because StateShowCredits increments it on Enter, making the first page
			// index 0. Render skips text while it is negative.
			this.m_iCurrentCreditLine = -1;
			this.m_iCurrentImage = 0;
			this.m_fImageTimer = this.m_fImageDuration;
			this.m_bTransition = false;
			this.m_bHidden = false;
			this.m_fBlinkTimer = 0f;
			// Idle leaves UpdateCyrusState inert until the last page advances it to Wait. The
			// blink timer starts at zero, so the first FlashOut update toggles the frame at once.
			this.m_cyrusAnimState = EndCredits.CyrusAnimState.Idle;
			base.m_fsm.SetState(new FSM.State(this.StateWaitToStart));
		}

		public override void Uninit()
		{
			base.Uninit();
			AudioManager.Singleton.PlayMusic("", true);
		}

		public override void Tick(GameTime i_gameTime)
		{
			this.UpdateCyrusState(i_gameTime);
			base.Tick(i_gameTime);
			this.m_cyrus.Tick(i_gameTime);
			// The index only advances while a later image exists, so it never runs past m_images
			// and the last image stays on screen.
			if (this.m_iCurrentImage + 1 < EndCredits.ENDCREDITS_IMAGE.Length)
			{
				this.m_fImageTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fImageTimer < 0f)
				{
					this.m_fImageTimer = this.m_fImageDuration;
					this.m_iCurrentImage++;
				}
			}
		}

		public override void Render()
		{
			base.Render();
			Renderer renderer = Renderer.Singleton;
			this.m_cyrus.Render();
			renderer.DrawTexture(this.m_images[this.m_iCurrentImage], Vector2.Zero, Vector2.Zero, CreditData.CREDITS_IMAGE_POS, Vector2.Zero, Color.White);
			// Text is drawn only from StateShowCredits until StateHidden. The range check keeps
			// the starting index of -1 from reading CREDITS_NAMES.
			if (!this.m_bHidden && this.m_iCurrentCreditLine >= 0 && this.m_iCurrentCreditLine < CreditData.CREDITS_NAMES.Length)
			{
				Vector2 pos = CreditData.CREDITS_HEADER_POS;
				for (int i = 0; i < CreditData.CREDITS_NAMES[this.m_iCurrentCreditLine].Length; i++)
				{
					Color color = Color.White;
					// m_bTransition is true during both the 0.3 s show phase and the 0.3 s hide
					// phase, so the SHOW colours apply while a page appears and while it leaves.
					// The plain colours apply while it sits idle.
					if (this.m_bTransition)
					{
						if (CreditData.CREDITS_NAMES[this.m_iCurrentCreditLine][i].m_bTitle)
						{
							color = CreditData.CREDITS_TITLE_COLOR_SHOW;
						}
						else
						{
							color = CreditData.CREDITS_NAME_COLOR_SHOW;
						}
					}
					else if (CreditData.CREDITS_NAMES[this.m_iCurrentCreditLine][i].m_bTitle)
					{
						color = CreditData.CREDITS_TITLE_COLOR;
					}
					else
					{
						color = CreditData.CREDITS_NAME_COLOR;
					}
					renderer.DrawTextAligned((int)FontData.FontType.FontType_Default, pos, LocManager.Singleton.GetString(CreditData.CREDITS_NAMES[this.m_iCurrentCreditLine][i].m_iName), color, Renderer.Alignement.Center);
					// Each entry of the page is drawn one CREDITS_OFFSET step after the previous
					// one, starting at CREDITS_HEADER_POS.
					pos += CreditData.CREDITS_OFFSET;
				}
			}
		}

		protected override void Accept(bool i_bMouseClick)
		{
			base.Accept(i_bMouseClick);
			// Accepting skips any remaining pages and goes straight to the main menu.
			ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
		}

		/// <summary>
		/// Moves Idle → Wait → FlashOut → Dead → Done by adding one to the enum value. Idle and
		/// Done have no case, so nothing happens in them. From the moment the last page shows, Wait
		/// lasts 1 s, FlashOut 1 s and Dead 10 s, so that page stays up about 12 s before this
		/// method forces StateHideCredits.
		/// </summary>
		private void UpdateCyrusState(GameTime i_gameTime)
		{
			if (this.m_fCyrusTimer > 0f)
			{
				this.m_fCyrusTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
			}
			switch (this.m_cyrusAnimState)
			{
			case EndCredits.CyrusAnimState.Wait:
				if (this.m_fCyrusTimer <= 0f)
				{
					this.m_fCyrusTimer = ENDCREDITS_CYRUS_BLINKOUT_DURATION;
					this.m_cyrusAnimState = (EndCredits.CyrusAnimState)((int)this.m_cyrusAnimState + 1);
				}
				break;
			case EndCredits.CyrusAnimState.FlashOut:
				this.m_fBlinkTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fBlinkTimer <= 0f)
				{
					this.m_fBlinkTimer = ENDCREDITS_CYRUS_BLINK_DURATION;
					// Flips between frames 0 and 1 every 0.0334 s, about 30 flips during the 1 s
					// FlashOut.
					this.m_cyrus.CurrentAnimation = ((this.m_cyrus.CurrentAnimation == 0) ? 1 : 0);
				}
				if (this.m_fCyrusTimer <= 0f)
				{
					// Forces frame 1 so the blinking does not stop on whichever frame it last
					// reached.
					this.m_cyrus.CurrentAnimation = 1;
					this.m_fCyrusTimer = ENDCREDITS_CYRUS_DEAD_DURATION;
					this.m_cyrusAnimState = (EndCredits.CyrusAnimState)((int)this.m_cyrusAnimState + 1);
				}
				break;
			case EndCredits.CyrusAnimState.Dead:
				if (this.m_fCyrusTimer <= 0f)
				{
					// Moving on to Done keeps the ChangeState below from firing again on every
					// later frame.
					this.m_cyrusAnimState = (EndCredits.CyrusAnimState)((int)this.m_cyrusAnimState + 1);
					base.m_fsm.ChangeState(new FSM.State(this.StateHideCredits));
				}
				break;
			}
		}

		public void StateWaitToStart(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case FSM.StateStep.Update:
				// The first page is held back by one update, so its show phase starts from a tick
				// rather than from Load.
				base.m_fsm.ChangeState(new FSM.State(this.StateShowCredits));
				return;
			case FSM.StateStep.Enter:
			case FSM.StateStep.Exit:
				return;
			}
		}

		public void StateShowCredits(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case FSM.StateStep.Enter:
				this.m_fLocalTimer = 0.3f;
				this.m_iCurrentCreditLine++;
				// Reaching the final page starts the character sequence with a 1 s Wait.
				if (this.m_iCurrentCreditLine == CreditData.CREDITS_NAMES.Length - 1)
				{
					this.m_fCyrusTimer = ENDCREDITS_CYRUS_WAIT_DURATION;
					this.m_cyrusAnimState = (EndCredits.CyrusAnimState)((int)this.m_cyrusAnimState + 1);
				}
				this.m_bTransition = true;
				return;
			case FSM.StateStep.Update:
				this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fLocalTimer <= 0f)
				{
					base.m_fsm.ChangeState(new FSM.State(this.StateIdle));
				}
				break;
			case FSM.StateStep.Exit:
				this.m_bTransition = false;
				break;
			}
		}

		public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case FSM.StateStep.Enter:
				this.m_fLocalTimer = 3f;
				return;
			case FSM.StateStep.Update:
				// On the last page the countdown stops, so the page stays until UpdateCyrusState
				// switches to StateHideCredits.
				if (this.m_iCurrentCreditLine < CreditData.CREDITS_NAMES.Length - 1)
				{
					this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
					if (this.m_fLocalTimer <= 0f)
					{
						base.m_fsm.ChangeState(new FSM.State(this.StateHideCredits));
					}
				}
				break;
			case FSM.StateStep.Exit:
				break;
			}
		}

		public void StateHideCredits(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case FSM.StateStep.Enter:
				this.m_fLocalTimer = 0.3f;
				this.m_bTransition = true;
				return;
			case FSM.StateStep.Update:
				this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fLocalTimer <= 0f)
				{
					base.m_fsm.ChangeState(new FSM.State(this.StateHidden));
				}
				break;
			case FSM.StateStep.Exit:
				this.m_bTransition = false;
				break;
			}
		}

		public void StateHidden(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch (i_stateStep)
			{
			default:
				return;
			case FSM.StateStep.Enter:
				this.m_fLocalTimer = 0.3f;
				this.m_bHidden = true;
				return;
			case FSM.StateStep.Update:
				this.m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				if (this.m_fLocalTimer <= 0f)
				{
					// m_iCurrentCreditLine is only incremented by StateShowCredits, so this checks
					// whether another page follows.
					if (this.m_iCurrentCreditLine + 1 < CreditData.CREDITS_NAMES.Length)
					{
						base.m_fsm.ChangeState(new FSM.State(this.StateShowCredits));
					}
					else
					{
						ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
					}
				}
				break;
			case FSM.StateStep.Exit:
				// Clearing the flag lets the next page's text render as soon as its show phase
				// starts.
				this.m_bHidden = false;
				break;
			}
		}

		private static readonly string[] ENDCREDITS_IMAGE = new string[]
		{
			"Menu\\Credits\\1_autumn",
			"Menu\\Credits\\2_winter",
			"Menu\\Credits\\3_spring",
			"Menu\\Credits\\4_summer"
		};

		private const string ENDCREDITS_MUSIC = "Audio\\Music\\BGM_EndCredits";

		private const string ENDCREDITS_CYRUS_ANIM = "2d\\Animations\\Menus\\Ending\\Ending";

		private const float ENDCREDITS_CYRUS_WAIT_DURATION = 1f;

		private const float ENDCREDITS_CYRUS_BLINKOUT_DURATION = 1f;

		private const float ENDCREDITS_CYRUS_DEAD_DURATION = 10f;

		private const float ENDCREDITS_CYRUS_BLINK_DURATION = 0.0334f;

		private float m_fImageDuration;

		private float m_fImageTimer;

		private float m_fLocalTimer;

		private int m_iCurrentCreditLine;

		private int m_iCurrentImage;

		private Texture2D[] m_images;

		private bool m_bTransition;

		private bool m_bHidden;

		private EndCredits.CyrusAnimState m_cyrusAnimState;

		private float m_fCyrusTimer;

		private float m_fBlinkTimer;

		private AnimatedObject2d m_cyrus = new AnimatedObject2d();

		/// <summary>
		/// The order matters, because every transition adds one to the integer value.
		/// </summary>
		private enum CyrusAnimState
		{
			Idle,
			Wait,
			FlashOut,
			Dead,
			Done
		}
	}
}
