/*
 * Shows the world map: six locations in a fixed order, with a walking character (m_cyrus) moving
 * between neighbouring unlocked locations. Init builds an icon and a path animation for each
 * WORLDMAP_INFO entry. SetWorldMapState then chooses what is visible and whether to play the
 * reveal of a newly unlocked world, and it clears the save's just-unlocked flag. Each Tick,
 * UpdateSelection turns stick or mouse input into a target index (m_iCyrusWorldPos), the
 * animations advance, and the character walks only when no reveal is playing. m_iPreviousPos is
 * the last location reached, and the character walks one segment at a time from it toward the
 * target. Accept starts the chosen world only while the character stands on it, and Cancel asks
 * whether to return to MainMenu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Save;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.System.Popup;
using Syriren.Game.Data;
using Syriren.System.Input;
namespace Syriren.Game.Menu
{
	public class WorldMap : MenuBase
	{
		private static readonly Vector2 WORLDMAP_HIGHSCORE_STAR_POS = new Vector2(146f, 75f);

		private static readonly Vector2 WORLDMAP_TOTAL_STAR_POS = new Vector2(146f, 55f);

		private static readonly Color WORLDMAP_VALUE_COLOR = new Color(102, 0, 0);

		private static readonly Vector2 WORLDMAP_SCORE_POS = new Vector2(91f, 35f);

		private static readonly Vector2 WORLDMAP_TOTAL_POS = new Vector2(69f, 44f);

		private static readonly Vector2 WORLDMAP_TOTAL_SCORE_POS = new Vector2(69f, 53f);

		private static readonly Vector2 WORLDMAP_LOCALTION_NAME_POS = new Vector2(69f, 64f);

		private static readonly Vector2 WORLDMAP_LOCALTION_SCORE_POS = new Vector2(69f, 73f);

		/// <summary>
		/// One entry per location, in walking order. The index is also the world index used with
		/// save scores and LevelInfoData.Worlds. Entry 0 has no path animation, so its path object
		/// stays hidden.
		/// </summary>
		private static readonly WorldMap.WorldMapInfo[] WORLDMAP_INFO = new WorldMap.WorldMapInfo[]
		{
			new WorldMap.WorldMapInfo(new Vector2(112f, 171f), "2d\\Animations\\Menus\\WorldMap\\Tarot\\Tarot", new Vector2(91f, 147f), "", Vector2.Zero),
			new WorldMap.WorldMapInfo(new Vector2(268f, 168f), "2d\\Animations\\Menus\\WorldMap\\Clover\\Clover", new Vector2(247f, 136f), "2d\\Animations\\Menus\\WorldMap\\Tarot2Clover\\Tarot2clover", new Vector2(134f, 160f)),
			new WorldMap.WorldMapInfo(new Vector2(213f, 140f), "2d\\Animations\\Menus\\WorldMap\\Forest\\Forest", new Vector2(191f, 106f), "2d\\Animations\\Menus\\WorldMap\\Clover2Forest\\Clover2forest", new Vector2(223f, 139f)),
			new WorldMap.WorldMapInfo(new Vector2(173f, 116f), "2d\\Animations\\Menus\\WorldMap\\Mine\\Mine", new Vector2(150f, 88f), "2d\\Animations\\Menus\\WorldMap\\Forest2Mine\\Forest2mine", new Vector2(181f, 116f)),
			new WorldMap.WorldMapInfo(new Vector2(188f, 64f), "2d\\Animations\\Menus\\WorldMap\\Castle\\Castle", new Vector2(167f, 27f), "2d\\Animations\\Menus\\WorldMap\\Mine2Castle\\Mine2castle", new Vector2(173f, 66f)),
			new WorldMap.WorldMapInfo(new Vector2(235f, 60f), "2d\\Animations\\Menus\\WorldMap\\Netherworld\\Netherworld", new Vector2(204f, 14f), "2d\\Animations\\Menus\\WorldMap\\Castle2Netherworld\\Castle2netherworld", new Vector2(201f, 52f))
		};

		private const string WORLDMAP_CYRUS = "2d\\Animations\\Menus\\WorldMap\\Cyrus\\Cyrus";

		private const string WORLDMAP_WORLDMAP_MUSIC = "Audio\\Music\\BGM_WorldMap";

		private const string WORLDMAP_STAR = "2d\\Animations\\Menus\\WorldMap\\Star\\Star";

		/// <summary>
		/// Walking speed in pixels per second. At 60 frames per second this is about 1.33 pixels
		/// per frame.
		/// </summary>
		private const float WORLDMAP_CYRUS_SPEED = 80f;

		/// <summary>
		/// The smallest dot product between the stick direction and the unit vector toward a
		/// neighbour that counts as pointing at it. A value of 0.25 accepts directions up to about
		/// 75.5 degrees away.
		/// </summary>
		private const float WORLDMAP_PATH_ACCEPTANCE_DOT = 0.25f;

		private List<AnimatedObject2d> m_worldIcons = new List<AnimatedObject2d>();

		private List<AnimatedObject2d> m_worldPaths = new List<AnimatedObject2d>();

		private AnimatedObject2d m_cyrus = new AnimatedObject2d();

		private AnimatedObject2d m_highScoreStar = new AnimatedObject2d();

		private AnimatedObject2d m_totalStar = new AnimatedObject2d();

		/// <summary>
		/// The location the character is heading to or standing on. It drives the text, Accept and
		/// the neighbours UpdateSelection compares against.
		/// </summary>
		private int m_iCyrusWorldPos;

		/// <summary>
		/// The last location the character reached. UpdateCyrusPos walks from here toward the
		/// location one step closer to m_iCyrusWorldPos.
		/// </summary>
		private int m_iPreviousPos;

		private int m_iTotalScore;

		private string m_totalScoreString = "";

		private string m_highScoreString = "";

		private string m_levelNameString = "";

		public WorldMap() : base(MenuBase.Buttons.None, LocManager.Singleton.GetString(264))
		{
		}

		public override void Init()
		{
			base.Init();
			for (int i = 0; i < WORLDMAP_INFO.Length; i++)
			{
				AnimatedObject2d icon = new AnimatedObject2d();
				icon.AnimationSetPath = WORLDMAP_INFO[i].Icon;
				icon.SetPosition(WORLDMAP_INFO[i].IconPos);
				this.m_worldIcons.Add(icon);
				AnimatedObject2d path = new AnimatedObject2d();
				if (WORLDMAP_INFO[i].Path != "")
				{
					path.AnimationSetPath = WORLDMAP_INFO[i].Path;
					path.SetPosition(WORLDMAP_INFO[i].PathPos);
				}
				else
				{
					path.Visible = false;
				}
				this.m_worldPaths.Add(path);
			}
			this.m_cyrus.AnimationSetPath = WORLDMAP_CYRUS;
			this.m_totalStar.AnimationSetPath = WORLDMAP_STAR;
			this.m_totalStar.SetPosition(WORLDMAP_TOTAL_STAR_POS);
			// The total-score star is shown only if the save has m_bBigStar set.
			this.m_totalStar.Visible = GameInfo.Singleton.Save.m_bBigStar;
			this.m_highScoreStar.AnimationSetPath = WORLDMAP_STAR;
			this.m_highScoreStar.SetPosition(WORLDMAP_HIGHSCORE_STAR_POS);
			this.m_iTotalScore = (int)GameInfo.Singleton.TotalGameScore;
			this.m_totalScoreString = this.m_iTotalScore.ToString();
			// This must run before UpdateString, because UpdateString indexes save scores and
			// world data by m_iCyrusWorldPos, which is set here.
			this.SetWorldMapState();
			this.UpdateString();
			AudioManager.Singleton.PlayMusic(WORLDMAP_WORLDMAP_MUSIC, true);
			ContextManager.Singleton().QuickSetDrapePos(0);
			Renderer.Singleton.IsMouseVisible = true;
		}

		public override void Uninit()
		{
			base.Uninit();
			AudioManager.Singleton.PlayMusic("", false);
			Renderer.Singleton.IsMouseVisible = false;
		}

		public override void Tick(GameTime i_gameTime)
		{
			this.UpdateSelection();
			base.Tick(i_gameTime);
			bool bAnimating = false;
			// A path with animation 1 is a reveal in progress. Its icon is not advanced until the
			// path finishes; then the icon switches to animation 1, and it is reset to 0 when
			// done. Both phases count as animating and hold the character still.
			for (int i = 0; i < this.m_worldIcons.Count; i++)
			{
				this.m_worldPaths[i].Tick(i_gameTime);
				if (this.m_worldPaths[i].CurrentAnimation == 0 || !this.m_worldPaths[i].Visible)
				{
					this.m_worldIcons[i].Tick(i_gameTime);
					if (this.m_worldIcons[i].CurrentAnimation == 1)
					{
						bAnimating = true;
						if (this.m_worldIcons[i].Finished)
						{
							this.m_worldIcons[i].CurrentAnimation = 0;
						}
					}
				}
				else
				{
					bAnimating = true;
					if (this.m_worldPaths[i].Finished)
					{
						this.m_worldIcons[i].CurrentAnimation = 1;
						this.m_worldPaths[i].CurrentAnimation = 0;
						this.m_worldIcons[i].Visible = true;
						// Revealing the last location (index 5) also plays the new-world sound.
						if (i == 5)
						{
							AudioManager.Singleton.PlaySound((int)SoundIDs.WorldMapNewWorld);
						}
					}
				}
			}
			this.m_highScoreStar.Tick(i_gameTime);
			this.m_totalStar.Tick(i_gameTime);
			this.m_cyrus.Tick(i_gameTime);
			if (!bAnimating)
			{
				this.UpdateCyrusPos(i_gameTime);
			}
		}

		private void UpdateSelection()
		{
			// Stick Y points up while screen Y points down, so it is negated before being compared
			// with map vectors. Neighbour vectors are taken from the target location, not from the
			// character's current position.
			Vector2 direction = this.m_controller.GetDirection(false);
			if (direction.Length() > 0f)
			{
				direction.Y = -direction.Y;
				direction.Normalize();
				float fPreviousDot = float.MinValue;
				float fNextDot = float.MinValue;
				if (this.m_iCyrusWorldPos > 0)
				{
					Vector2 toPrevious = WORLDMAP_INFO[this.m_iCyrusWorldPos - 1].CyrusPos - WORLDMAP_INFO[this.m_iCyrusWorldPos].CyrusPos;
					toPrevious.Normalize();
					fPreviousDot = SyrirenMath.Dot(direction, toPrevious);
				}
				// The next location is offered only if it is unlocked and exists. When a neighbour
				// is missing, its dot stays at float.MinValue and can never pass the threshold.
				if (this.m_iCyrusWorldPos + 1 <= GameInfo.Singleton.Save.m_iUnlockedWorld && this.m_iCyrusWorldPos + 1 < WORLDMAP_INFO.Length)
				{
					Vector2 toNext = WORLDMAP_INFO[this.m_iCyrusWorldPos + 1].CyrusPos - WORLDMAP_INFO[this.m_iCyrusWorldPos].CyrusPos;
					toNext.Normalize();
					fNextDot = SyrirenMath.Dot(direction, toNext);
				}
				if (fPreviousDot > fNextDot)
				{
					// The position checks allow a reversal but not a second step away while a walk
					// is underway. Example: standing at 2 (previous 2), pressing back sets target
					// 1, previous 2. Pressing back again fails because 1 < 2, but pressing forward
					// sets previous 1, target 2, and the character turns around. Once the
					// character arrives, previous equals target again, so a held direction keeps
					// walking.
					if (fPreviousDot >= WORLDMAP_PATH_ACCEPTANCE_DOT && this.m_iCyrusWorldPos >= this.m_iPreviousPos)
					{
						this.m_iPreviousPos = this.m_iCyrusWorldPos;
						this.m_iCyrusWorldPos--;
						this.UpdateString();
					}
				}
				else if (fNextDot >= WORLDMAP_PATH_ACCEPTANCE_DOT && this.m_iCyrusWorldPos <= this.m_iPreviousPos)
				{
					this.m_iPreviousPos = this.m_iCyrusWorldPos;
					this.m_iCyrusWorldPos++;
					this.UpdateString();
				}
			}
			this.UpdateMouseSelection();
		}

		private void UpdateMouseSelection()
		{
			if (InputManager.Singleton.IsMouseLeftJustReleased())
			{
				int world = this.MouseOverWorld();
				if (world != -1 && this.m_iCyrusWorldPos != world)
				{
					// If the clicked world lies on the other side of m_iPreviousPos from the
					// current heading, previous moves one step so the walk reverses from the
					// segment's far end. Example: previous 2, target 3, click 1 makes previous 3
					// and target 1, and the character walks back to 2 and then to 1. While
					// standing still the sign is 0, so previous is unchanged.
					if (Math.Sign(this.m_iCyrusWorldPos - this.m_iPreviousPos) != Math.Sign(world - this.m_iPreviousPos))
					{
						this.m_iPreviousPos += Math.Sign(this.m_iCyrusWorldPos - this.m_iPreviousPos);
					}
					this.m_iCyrusWorldPos = world;
					this.UpdateString();
				}
			}
		}

		private int MouseOverWorld()
		{
			Vector2 mousePos = InputManager.Singleton.GetMousePosition();
			// Only unlocked worlds are hit-tested, against their current frame rectangle, and the
			// lowest matching index wins.
			for (int i = 0; i < this.m_worldIcons.Count && i <= GameInfo.Singleton.Save.m_iUnlockedWorld; i++)
			{
				if (this.m_worldIcons[i].GetCurrentFrameRect().Contains((int)mousePos.X, (int)mousePos.Y))
				{
					return i;
				}
			}
			return -1;
		}

		private void UpdateString()
		{
			// World 0 shows "-----" instead of a stored score.
			if (this.m_iCyrusWorldPos != 0)
			{
				this.m_highScoreString = GameInfo.Singleton.Save.m_iScores[this.m_iCyrusWorldPos].ToString();
			}
			else
			{
				this.m_highScoreString = "-----";
			}
			this.m_levelNameString = LocManager.Singleton.GetString(LevelInfoData.Worlds[this.m_iCyrusWorldPos].Name) + ":";
		}

		private bool CyrusReachedPos()
		{
			// Exact equality works because UpdateCyrusPos snaps to each location on arrival.
			return this.m_cyrus.Position2D == WORLDMAP_INFO[this.m_iCyrusWorldPos].CyrusPos;
		}

		private void UpdateCyrusPos(GameTime i_gameTime)
		{
			if (!this.CyrusReachedPos())
			{
				int step = Math.Sign(this.m_iCyrusWorldPos - this.m_iPreviousPos);
				Vector2 currentPos = this.m_cyrus.Position2D;
				// The walk goes toward the location next to m_iPreviousPos in the target's
				// direction, so a target two steps away is reached through the location between.
				Vector2 targetPos = WORLDMAP_INFO[this.m_iPreviousPos + step].CyrusPos;
				Vector2 delta = targetPos - currentPos;
				float fDistance = WORLDMAP_CYRUS_SPEED * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
				// If less than one frame's distance remains, the character snaps to the location,
				// m_iPreviousPos advances and a step sound plays. Walking continues next Tick
				// while the target is still further on.
				if (delta.Length() < fDistance)
				{
					this.m_iPreviousPos += step;
					AudioManager.Singleton.PlaySound((int)SoundIDs.WorldMapStep);
					this.m_cyrus.SetPosition(targetPos);
					return;
				}
				delta.Normalize();
				this.m_cyrus.SetPosition(currentPos + delta * fDistance);
			}
		}

		public override void Render()
		{
			base.Render();
			for (int i = 0; i < this.m_worldIcons.Count; i++)
			{
				this.m_worldIcons[i].Render();
				// Paths are drawn after icons, so they appear on top.
				this.m_worldPaths[i].Render();
			}
			this.m_cyrus.Render();
			SaveGame save = GameInfo.Singleton.Save;
			Renderer renderer = Renderer.Singleton;
			renderer.DrawText(WORLDMAP_SCORE_POS, LocManager.Singleton.GetString(181), Color.White);
			renderer.DrawText(WORLDMAP_TOTAL_POS, LocManager.Singleton.GetString(182), Color.White);
			renderer.DrawText(WORLDMAP_TOTAL_SCORE_POS, this.m_totalScoreString, WORLDMAP_VALUE_COLOR);
			this.m_totalStar.Render();
			// The location name and score appear only while the character stands on the target.
			// The star needs a score of at least the world's GoodScore and is never shown for
			// world 0.
			if (this.CyrusReachedPos())
			{
				renderer.DrawText(WORLDMAP_LOCALTION_NAME_POS, this.m_levelNameString, Color.White);
				renderer.DrawText(WORLDMAP_LOCALTION_SCORE_POS, this.m_highScoreString, WORLDMAP_VALUE_COLOR);
				if (this.m_iCyrusWorldPos != 0 && save.m_iScores[this.m_iCyrusWorldPos] >= LevelInfoData.Worlds[this.m_iCyrusWorldPos].GoodScore)
				{
					this.m_highScoreStar.Render();
				}
			}
		}

		protected override void Accept(bool i_bMouseClick)
		{
			base.Accept(i_bMouseClick);
			if (this.CyrusReachedPos())
			{
				// A click must be over some unlocked icon, not necessarily the current one. A
				// non-mouse accept needs no position check.
				if (!i_bMouseClick || this.MouseOverWorld() != -1)
				{
					GameInfo gameInfo = GameInfo.Singleton;
					AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);
					gameInfo.CurrentWorld = this.m_iCyrusWorldPos;
					gameInfo.CurrentLevel = 0;
					// StartWorld is called only for worlds other than 0, while every accepted
					// world is entered at level 0.
					if (gameInfo.CurrentWorld != 0)
					{
						gameInfo.StartWorld();
					}
					LevelInfoData.GotoLevel(true);
				}
			}
		}

		protected override void Cancel()
		{
			base.Cancel();
			ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString(49), PopupType.YesNo, new PopupChoiceCallback(this.QuitWorldMap));
		}

		private void QuitWorldMap(bool i_bContinue)
		{
			if (i_bContinue)
			{
				// Only a "yes" in the popup leaves for MainMenu.
				ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
			}
		}

		private void SetWorldMapState()
		{
			SaveGame save = GameInfo.Singleton.Save;
			for (int i = 0; i < this.m_worldIcons.Count; i++)
			{
				// A world unlocked since the last visit, and not world 0, plays its path animation
				// 1 with its icon hidden. Tick shows the icon when the path finishes.
				if (i == save.m_iUnlockedWorld && save.m_bJustUnlockedWorld && i > 0)
				{
					this.m_worldPaths[i].CurrentAnimation = 1;
					this.m_worldIcons[i].Visible = false;
					if (WORLDMAP_INFO[i].Path != "")
					{
						this.m_worldPaths[i].Visible = true;
					}
				}
				else
				{
					this.m_worldIcons[i].CurrentAnimation = 0;
					if (WORLDMAP_INFO[i].Path != "")
					{
						this.m_worldPaths[i].CurrentAnimation = 0;
					}
					bool bUnlocked = i <= save.m_iUnlockedWorld;
					this.m_worldIcons[i].Visible = bUnlocked;
					if (WORLDMAP_INFO[i].Path != "")
					{
						this.m_worldPaths[i].Visible = bUnlocked;
					}
				}
			}
			// After an unlock, the character starts at the previous world with m_iPreviousPos one
			// below the target, so it walks to the new world once the reveal ends. Otherwise it
			// stands on the save's current world.
			if (save.m_bJustUnlockedWorld && save.m_iUnlockedWorld > 0)
			{
				this.m_iCyrusWorldPos = save.m_iUnlockedWorld;
				this.m_iPreviousPos = this.m_iCyrusWorldPos - 1;
				this.m_cyrus.SetPosition(WORLDMAP_INFO[this.m_iCyrusWorldPos - 1].CyrusPos);
			}
			else
			{
				this.m_iCyrusWorldPos = save.m_iCurrentWorld;
				this.m_iPreviousPos = this.m_iCyrusWorldPos;
				this.m_cyrus.SetPosition(WORLDMAP_INFO[this.m_iCyrusWorldPos].CyrusPos);
			}
			// Clearing the flag keeps the reveal from replaying on the next visit.
			save.m_bJustUnlockedWorld = false;
		}

		/// <summary>
		/// The coordinates and animation asset paths for one map location: where the character
		/// stands, the icon and its position, and an optional path animation and its position,
		/// where an empty Path means none.
		/// </summary>
		private struct WorldMapInfo
		{
			public WorldMapInfo(Vector2 i_cyrusPos, string i_icon, Vector2 i_vIconPos, string i_path, Vector2 i_vPathPos)
			{
				this.CyrusPos = i_cyrusPos;
				this.Icon = i_icon;
				this.IconPos = i_vIconPos;
				this.Path = i_path;
				this.PathPos = i_vPathPos;
			}

			public Vector2 CyrusPos;

			public string Icon;

			public Vector2 IconPos;

			public string Path;

			public Vector2 PathPos;
		}
	}
}
