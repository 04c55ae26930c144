/*
 * The player's avatar on a tile grid. Input from player 0's controller (direction keys or stick,
 * or a mouse click turned into a direction) sets its facing and picks one adjacent free tile at a
 * time as m_vTargetPosition. Accept starts a dialog with the NPC on the faced tile. Further states
 * cover walking in through a village door, waiting for a dialog to finish, the delayed mayor
 * greeting on entering the village, and the fade-out/fade-in sequence once everything is repaired.
 * Trigger messages from objects other than a village door save and then leave the scene, going to
 * the world map from the village or popping the context elsewhere.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using Syriren;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Save;
using Syriren.Engine.Scene;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Controller;
using Syriren.Engine.DialogSystem;
using Syriren.Game.Actor.Objects;
using Syriren.System.Input;
using Syriren.System.FSM;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Controller;
using Syriren.Game.Data;
using Syriren.Game.Menu;
using Rune = Syriren.Game.Actor.Objects.Rune;   // not System.Text.Rune (.NET Core)

namespace Syriren.Game.Actor
{
	public class TileActorPlayer : TileActor
	{
		/// <summary>
		/// Set after every turn; CalculateNextPosition will not choose a new tile until this has
		/// counted down to zero.
		/// </summary>
		private const float TILEACTORPLAYER_WALK_DELAY			= 0.01f;			   // in seconds
		private const float TILEACTORPLAYER_DELAY_INTRO			= 1.0f;			   // in seconds
		private const int TILEACTORPLAYER_NB_TILES_TELEPORT_TO_MAYOR = 2;
		/// <summary>
		/// A click this close to the player, in mouse-position units, is ignored as a move.
		/// </summary>
		private const float TILEACTORPLAYER_MOUSE_MOVE_OFFSET	    = 7.0f;
		/// <summary>
		/// In scenes whose TypeOfLevel equals this, the idle state ignores dialog and movement
		/// input.
		/// </summary>
		private const int TILEACTORPLAYER_SCENE_TYPE_MENU			= 4;

		/// <summary>
		/// Indexed by (int)PlayerDirection. Left and Right share animation IDs and differ only in
		/// the flip flag.
		/// </summary>
		private static AnimInfo[] TILEACTOR_ANIMINFO = 
		{
			new AnimInfo(2, 5, false),  // Down
			new AnimInfo(0, 3, false),  // Up
			new AnimInfo(1, 4, true),   // Left
			new AnimInfo(1, 4, false),  // Right
		};

		
		private MainController m_controller;

		/// <summary>
		/// Collects the distance moved in StateWalkIn; RegainFocus assigns it to Position and then
		/// zeroes it.
		/// </summary>
		private Vector3	m_vWalkInPos = Vector3.Zero;

		private float  m_fDelayWalk;
		private float  m_fLocalTimer;
		/// <summary>
		/// Holds back mouse-accept until the button has been let go, so a click that is still held
		/// does not open a dialog.
		/// </summary>
		private bool	m_bMouseReleased = true;
		private bool	m_bWalkIn = false;

		public TileActorPlayer()
		{
		}

		public override void Init()
		{
			m_controller = GameInfo.Singleton.Players[0].m_controller;
			Scene2d.Active.GameCamera.AddFollow(this);
			
			base.Init();
			// The mouse cursor is shown while this actor is in use and hidden again in Uninit.
			Renderer.Singleton.IsMouseVisible = true;
		}

		public override void Uninit()
		{
			base.Uninit();
			Renderer.Singleton.IsMouseVisible = false;
		}

		public override void Reset()
		{
			m_bWalkIn = false;
			m_vWalkInPos = Vector3.Zero;

			base.Reset();

			SetDirection(PlayerDirection.Up);

			Scene2d scene = Scene2d.Active;
			// The scene name is matched case-insensitively. The mayor scene never starts in editor
			// mode.
			if (scene.PlayfieldPath.ToLower().EndsWith("village") && ContextManager.Singleton().EditorMode == false)
			{
				// JustSavedASacredChild returns Rune.Colors.Count when no child has just been
				// saved, so any other value means a rescue happened.
				if (GameInfo.Singleton.SeenMayorIntro == false || NPCDialogData.JustSavedASacredChild() != Rune.Colors.Count)
				{
					// if this is first time we see the mayor, or we're back from going to save a friend, play dialog, otherwise idle
					TeleportInFrontOfMayor();
					m_fsm.SetState(StateChatWithMayor);
				}
			}
		}

		public override void CreateBody()
		{
			base.CreateBody();

			m_body.FixtureList[0].CollidesWith |= Category.Cat11;				// objects
			m_body.FixtureList[0].CollisionCategories |= Category.Cat7; 		// player
		}
		
		/// <summary>
		/// Scans the scene objects one by one and returns the first NPC of type Mayor, or null if
		/// there is none.
		/// </summary>
		private NPC FindMayor()
		{
			Scene2d scene = Scene2d.Active;
			foreach (Engine.Graphics.Playfield.GameObjectLayer.GameObjectData data in scene.GameObject2dList)
			{
				if (data.m_gameObject is NPC)
				{
					NPC npc = (NPC)data.m_gameObject;
					if (npc.NPCType == (int)NPCDialogData.NPCType.Mayor)
					{
						return npc;
					}
				}
			}
			return null;
		}

		private void TeleportInFrontOfMayor()
		{
			Scene2d scene = Scene2d.Active;

			NPC mayor = FindMayor();
			if (mayor != null)
			{
				// Places the player two tiles along +Y from the mayor, e.g. 64 units when
				// TileScale is 32.
				TeleportTo(mayor.Position2D + new Vector2(0.0f, scene.Playfield.CollisionLayer.TileScale * TILEACTORPLAYER_NB_TILES_TELEPORT_TO_MAYOR));
			}
		}

		/// <summary>
		/// Keeping the same direction does not reset the delay, so holding a direction keeps
		/// walking without pausing.
		/// </summary>
		private void ChangeDirection(PlayerDirection l_newDirection)
		{
			if (m_direction != l_newDirection)
			{
				SetDirection(l_newDirection);
				m_fDelayWalk = TILEACTORPLAYER_WALK_DELAY;
			}
		}

		public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, Engine.Messaging.MessageExtraInfo i_param )
		{
			base.ProcessMessage(i_sender, i_messageType, i_param);
			
			Scene2d scene;
			switch((MessageType)i_messageType)
			{
			case MessageType.Trigger:
				{
					// A door makes the player walk in. Any other trigger leaves the scene, and a
					// save is requested first when leaving from the village.
					if (i_sender is VillageDoor)
					{
						m_fsm.ChangeState(StateWalkIn);
					}
					else
					{
						scene = Scene2d.Active;
						if (scene.PlayfieldPath.ToLower().EndsWith("village"))
						{
							SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
							// go directly to world map
                            ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
						}
						else
						{
							// go back to previous context (e.g. world map)
							ContextManager.Singleton().PopContext(1.0, Color.Black);
						}
					}
					break;
				}
			}
		}

		private void SetDirection(PlayerDirection l_newDirection)
		{
			m_direction = l_newDirection;

			int animID = Animator.CurrentAnimation;
			// The walk-in state counts as walking, so the walk animation plays during it.
			if (m_bWalking || m_bWalkIn)
			{
				animID = TILEACTOR_ANIMINFO[(int)m_direction].m_walkAnimID;
			}
			else
			{
				animID = TILEACTOR_ANIMINFO[(int)m_direction].m_idleAnimID;
			}

			if (Animator.CurrentAnimation != animID)
			{
				Animator.CurrentAnimation = animID;
			}

			Animator.HorizontalFlipped = TILEACTOR_ANIMINFO[(int)m_direction].m_bFlipHorizontal;
		}

		public void StartAllRepairedSequence()
		{
			m_fsm.ChangeState(StateRepairedSequenceStart);
		}

		/// <summary>
		/// Does nothing until the current target tile is reached, so the player moves exactly one
		/// tile at a time.
		/// </summary>
		private void CalculateNextPosition(GameTime i_gameTime)
		{
			if (ReachedTargetPosition())
			{
				if (m_fDelayWalk > 0.0f)
				{
					m_fDelayWalk -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				}

				Vector2 direction = m_controller.GetDirection(false);



				// The mouse is used only when the controller gives no direction, and only for the
				// Keyboard1 or Joystick1 input types.
				if (direction.Length() == 0.0f && InputManager.Singleton.IsMouseLeftClicked() == true)
				{
					if (m_controller.GetControllerType() == InputManager.InputType.Keyboard1 
						|| m_controller.GetControllerType() == InputManager.InputType.Joystick1)
					{
						// Convert mous click to movement direction
						Vector2 vTransToCamera = Position2D - Scene2d.Active.GameCamera.Position2D;
						// Gives the mouse position relative to the player on screen, by taking
						// away the scene offset and the player's offset from the camera.
						Vector2 vMouse = InputManager.Singleton.GetMousePosition() - Scene2d.Active.Offset - vTransToCamera;
						if (vMouse.Length() > TILEACTORPLAYER_MOUSE_MOVE_OFFSET)
						{
							// Y is flipped so that a click above the player gives +Y, which counts
							// as Up. Example: a click 20 right and 10 below gives (20,10), length
							// 22.4 > 7, flipped to (20,-10), normalised to (0.89,-0.45), so the
							// facing is Right.
							vMouse.Y = -vMouse.Y;
							direction = vMouse;
							direction.Normalize();
						}
					}
				}

				// Ties go to the horizontal axis, e.g. (0.7,0.7) faces Right.
				bool upDownEdge = Math.Abs(direction.Y) > Math.Abs(direction.X);
				if (upDownEdge && direction.Y > 0.0f)
				{
					ChangeDirection(PlayerDirection.Up);
				}
				else if (upDownEdge && direction.Y < 0.0f)
				{
					ChangeDirection(PlayerDirection.Down);
				}
				else if (direction.X > 0.0f)
				{
					ChangeDirection(PlayerDirection.Right);
				}
				else if (direction.X < 0.0f)
				{
					ChangeDirection(PlayerDirection.Left);
				}
				else
				{
					// to make sure you are allowed to move as soon as you are allowed
					m_fDelayWalk = 0.0f;
				}

				// A turn sets the delay, so the first call after a turn only changes facing; the
				// step happens on a later call once the delay has run out.
				if ((direction.X != 0.0f || direction.Y != 0.0f) && (m_fDelayWalk <= 0.0f))
				{
					Vector2 vNextTile = m_vCurrentTilePosition;
					switch(m_direction)
					{
					case PlayerDirection.Down:
						// Tile Y grows downward, the opposite of the input direction, where Up is
						// +Y.
						vNextTile.Y += 1.0f;
						break;
					case PlayerDirection.Up:
						vNextTile.Y -= 1.0f;
						break;
					case PlayerDirection.Left:
						vNextTile.X -= 1.0f;
						break;
					case PlayerDirection.Right:
						vNextTile.X += 1.0f;
						break;
					}

					if (vNextTile != m_vCurrentTilePosition)
					{
						// A blocked tile leaves the target unchanged, so the player only turns in
						// place.
						if (CanGoToTargetTilePos(vNextTile) == true)
						{
							m_vTargetPosition = vNextTile;
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks at the tile the player faces and starts a dialog with the actor there. Returns
		/// false if that tile is empty.
		/// </summary>
		private bool StartDialogWithSomeone()
		{
			Vector2 vNextTile = m_vCurrentTilePosition;
			switch(m_direction)
			{
			case PlayerDirection.Up:
				vNextTile.Y -= 1.0f;
				break;
			case PlayerDirection.Down:
				vNextTile.Y += 1.0f;
				break;
			case PlayerDirection.Left:
				vNextTile.X -= 1.0f;
				break;
			case PlayerDirection.Right:
				vNextTile.X += 1.0f;
				break;
			}

			NPC target = (NPC)IsTargetIntersectingWithOtherActor(vNextTile, true);

			if (target != null)
			{
				target.StartDialog(this, m_controller);
				return true;
			}

			return false;
		}

		private void ToggleFixedCheat()
		{
			SaveGame save = GameInfo.Singleton.Save;

			// Sets every repair state to the opposite of the first one's current value, e.g. if
			// the first is false, all become true. Sacred children are only ever set to saved,
			// never cleared.
			bool bRepaired = !save.m_repairStates[0];
			for (int index = 0; index < save.m_repairStates.Length; index++)
			{
				save.m_repairStates[index] = bRepaired;
			}

			for (int index = 0; index < save.m_sacredChildSaved.Length; index++)
			{
				save.m_sacredChildSaved[index] = true;
			}

			// this will refresh collision if needed 
			VillageData.ApplyLayerChanges();
		}

		/// <summary>
		/// The choice is ignored. The player turns to face Down, then a second line plays.
		/// </summary>
		private void DoneRepairLineCallback(int i_choiceSelected)
		{
			// turn back around so the player can look at the whole city
			SetDirection(PlayerDirection.Down);

			Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(65), m_controller);
		}

		public override void RegainFocus()
		{
			Position = m_vWalkInPos;
			m_vWalkInPos = Vector3.Zero;
			// Setting the current tile to the target drops any step that was in progress.
			m_vCurrentTilePosition = m_vTargetPosition;
			m_fsm.ChangeState(StateIdle);
			SetDirection(PlayerDirection.Down);		// turn around to look at the fixed city below him

			base.RegainFocus();
			Renderer.Singleton.IsMouseVisible = true;
		}

		#region Player state machines
		public override void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					base.StateIdle(i_stateStep, i_gameTime);
					SetDirection(m_direction);

					// ignore a mouse click still held from before the enter until it is released
					m_bMouseReleased = !InputManager.Singleton.IsMouseLeftClicked();
					break;
				}
			case FSM.StateStep.Update:
				{
					if (Scene2d.Active.TypeOfLevel != TILEACTORPLAYER_SCENE_TYPE_MENU)
					{
						bool bStartedDialog = false;
						// Accept from the controller always counts. A mouse accept counts only
						// after the button has been released since entering idle.
						if (m_controller.Accept() || (m_bMouseReleased && m_controller.MouseAccept()))
						{
							if (StartDialogWithSomeone())
							{
								m_fsm.ChangeState(StateConversation);
								bStartedDialog = true;
							}
						}

						// Movement is skipped on the frame a dialog starts, so the player does not
						// step away from the NPC.
						if (!bStartedDialog)
						{
							CalculateNextPosition(i_gameTime);
						}
					}

					// Release is tracked after the input checks, so a click is acted on only in
					// the frame after it was first released.
					if (!InputManager.Singleton.IsMouseLeftClicked())
					{
						m_bMouseReleased = true;
					}

					base.StateIdle(i_stateStep, i_gameTime);
					break;
				}
			case FSM.StateStep.Exit:
				{
					base.StateIdle(i_stateStep, i_gameTime);
					break;
				}
			}
		}

		public override void StateWalk(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					base.StateWalk(i_stateStep, i_gameTime);
					SetDirection(m_direction);
					break;
				}
			case FSM.StateStep.Update:
				{
					// The next tile is chosen before the base walk update, so a held direction
					// carries on into the next tile.
					CalculateNextPosition(i_gameTime);

					base.StateWalk(i_stateStep, i_gameTime);
					break;
				}
			case FSM.StateStep.Exit:
				{
					base.StateWalk(i_stateStep, i_gameTime);
					break;
				}
			}
		}

		public void StateWalkIn(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					m_bWalkIn = true;
					SetDirection(PlayerDirection.Up);
					// The body is turned off so the door and walls do not block the scripted walk.
					BodyComponent.Enabled = false;
					break;
				}
			case FSM.StateStep.Update:
				{
					// The player moves by WalkSpeed times the frame time along -Y, e.g. 60 * (1/60
					// s) = 1 unit per frame. The same amount is added to m_vWalkInPos.
					float distToMove = (float)i_gameTime.ElapsedGameTime.TotalSeconds * WalkSpeed;
					m_vWalkInPos.Y -= distToMove;
					Position -= new Vector3(0.0f, distToMove, 0.0f);
					break;
				}
			case FSM.StateStep.Exit:
				{
					m_bWalkIn = false;
					BodyComponent.Enabled = true;
					break;
				}
			}
		}

		public void StateConversation(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					SetDirection(m_direction);
					break;
				}
			case FSM.StateStep.Update:
				{
					// The player returns to idle once the dialog box stops playing.
					if (Scene2d.Active.DialogBox.IsPlaying == false)
					{
						m_fsm.ChangeState(StateIdle);
					}
					break;
				}
			}
		}

		public void StateChatWithMayor(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					// Waits one second before the mayor speaks.
					m_fLocalTimer = TILEACTORPLAYER_DELAY_INTRO;
					break;
				}
			case FSM.StateStep.Update:
				{
					m_fLocalTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
					if (m_fLocalTimer <= 0.0f)
					{
						NPC mayor = FindMayor();
						if (mayor != null)
						{
							// mayor saying hello !
							mayor.StartDialog(this, m_controller);

							GameInfo gameInfo = GameInfo.Singleton;

							Rune.Colors justSavedColor = NPCDialogData.JustSavedASacredChild();
							// After a rescue, all just-saved flags are cleared so the rescue
							// dialog does not play again. Otherwise the first visit marks the
							// intro as seen and unlocks world 1. A save is requested in either
							// case.
							if (justSavedColor != Rune.Colors.Count)
							{
								for (int index = 0; index < (int)Rune.Colors.Count; index++)
								{
									gameInfo.Save.m_justSavedSacredChild[index] = false;
								}
							}
							else if (!gameInfo.SeenMayorIntro)
							{
								gameInfo.SeenMayorIntro = true;
								gameInfo.Save.m_iUnlockedWorld = 1;
								gameInfo.Save.m_bJustUnlockedWorld = true;
							}

							SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
							m_fsm.ChangeState(StateConversation);
						}
						else
						{
							// With no mayor in the scene, the greeting is skipped.
							m_fsm.ChangeState(StateIdle);
						}
					}
					break;
				}
			}
		}

		public void StateRepairedSequenceStart(FSM.StateStep i_stateStep, GameTime i_gameTime)
		{
			switch(i_stateStep)
			{ 
			case FSM.StateStep.Enter:
				{
					ContextManager.Singleton().RequestFadeOut(1.0, Color.Black);
					break;
				}
			case FSM.StateStep.Update:
				{
					ContextManager  contextManager = ContextManager.Singleton();

					// The village is changed while the screen is fully black, so the change is
					// never seen.
					if (contextManager.Fadestate == ContextManager.FadeState.FS_FadedOut)
					{
						SetDirection(PlayerDirection.Up);

						// show the bottom half of the village at once
						VillageData.ApplyLayerChanges();

						TeleportInFrontOfMayor();

						contextManager.RequestFadeIn(1.0);
					}
					else if (contextManager.Fadestate == ContextManager.FadeState.FS_FadedIn)
					{
						// Amulet slot 2 is marked as picked up when the fade-in completes.
						GameInfo.Singleton.Save.m_amuletPickedUp[2] = true;
						Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(64), 
													  m_controller,
													  null,
													  DoneRepairLineCallback);
						// Keeps the dialog box expecting the follow-up line that
						// DoneRepairLineCallback plays.
						Scene2d.Active.DialogBox.WillHaveMoreToAdd = true;
						m_fsm.ChangeState(StateConversation);
					}

					break;
				}
			}
		}
		#endregion
	}
}
