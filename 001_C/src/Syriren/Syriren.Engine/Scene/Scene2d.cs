/*
 * A Context that holds one 2D level: its playfield, HUD, camera, dialog box, collision manager and
 * the data for its game objects. Every open scene is kept in a static list, and the last one added
 * is Active, which the camera and other code look up. Init creates whatever is missing and resets;
 * Load, Tick, Render and Uninit pass each phase on to the playfield, HUD and dialog. While paused,
 * Tick freezes the playfield, collisions and dialog but still ticks the HUD. SceneReader builds a
 * scene from content data in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Xna.Framework;

using Syriren.Engine.Context;
using Syriren.Engine.DialogSystem;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Physic;
using Syriren.Engine.Scene.HUD;
using Syriren.Engine.Audio;
using Syriren.System.Input;

using FarseerPhysics.Common;

using Syriren.Engine.System.Helper;


namespace Syriren.Engine.Scene
{
	public class Scene2d : Context.Context
	{
		/// <summary>
		/// A zero alpha means no flash is drawn.
		/// </summary>
		private static readonly Color SCENE2D_FLASH_OFF = new Color(0, 0, 0, 0);
		private static readonly Vector2 SCENE2D_DIALOG_POS = new Vector2(25, 145);
		private static readonly Vector2 SCENE2D_DIALOG_SIZE = new Vector2(272, 64);
		private static readonly Vector2 SCENE2D_DIALOG_TEXT_OFFSET = new Vector2(16, 8);
		private static readonly Vector2 SCENE2D_DIALOG_LINE_OFFSET = new Vector2(0, 16);
		private static readonly Vector2 SCENE2D_DIALOG_ARROW_POS = new Vector2(280, 200);
		private const string SCENE2D_DEFAULT_CAMERA = @"2d\Actor2d\GameCamera\GameCamera";
		private const string SCENE2D_DIALOG_BOX_PATH = @"2d\Dialog\Box";
		private const string SCENE2D_DIALOG_ARROW_PATH = @"2d\Animations\Dialog\Arrow\Arrow";
		
		public enum LevelType
		{
			None = 0,
			Level,
			Boss,
			Bonus,
			Shop,
			Frontend,
			Editor,
			SacredPlace,
			Mountain,
			Ice
		}
		
		/// <summary>
		/// The constructor adds to this list and Uninit removes from it; Active is the last entry.
		/// </summary>
		static private List<Scene2d> ms_opennedScenes = new List<Scene2d>();

		private Playfield m_playfield;
		private String m_sPlayfieldPath = "";

		private GameHUD m_hud;

		private GameCamera2d m_gameCamera;

		private Color m_backgroundColor = Color.Black;

		private LevelType m_levelType = LevelType.None;
		private Int32 m_transparencyLayer = -1;

		private Boolean m_bUseEarClip = true;

		private Dialog m_dialogBox = new Dialog();

		private Syriren.Engine.Physic.CollisionManager m_collisionManager = new Syriren.Engine.Physic.CollisionManager();
		
		/// <summary>
		/// Horizontal inset, applied on both sides in the screen zone and the camera limits, and
		/// used as the drape position in Load.
		/// </summary>
		private Vector2 m_vOffset = new Vector2(16, 0);
		private Color m_flashColor = SCENE2D_FLASH_OFF;
		
		private List<GameObjectLayer.GameObjectData> m_gameobjects = new List<GameObjectLayer.GameObjectData>();

		private String m_musicFilename = "";

		public Scene2d()
		{
			ms_opennedScenes.Add(this);
		}

		#region Public methods
		[Browsable(false)]
		public static Scene2d Active
		{
			get
			{
				// Returns null when no scene is open.
				if (ms_opennedScenes.Count > 0)
				{
					return ms_opennedScenes[ms_opennedScenes.Count - 1];
				}
				return null;
			}
		}
		
		[Browsable(false)]
        public bool IsActive
        {
            get
            {
                return Scene2d.Active == this;
            }
        }

		[Browsable(false)]
		public static int OpennedScenes
		{
			get
			{
				return ms_opennedScenes.Count;
			}
		}

		[Description("Use earclip decomposer or bayazit decomposer to generate playfield collision.")]
		public Boolean UseEarclip
		{
			set
			{
				m_bUseEarClip = value;
			}

			get
			{
				return m_bUseEarClip;
			}
		}

		[Browsable(false)]
		public CollisionManager CollisionManager
		{
			get
			{
				return m_collisionManager;
			}
		}
		[Browsable(false)]
		public Boolean Paused { set { if (m_hud != null) m_hud.Paused = value; } get { return m_hud != null && m_hud.Paused; } }

		[Browsable(false)]
		public Playfield Playfield
		{
			set
			{
				m_playfield = value;
			}

			get
			{
				return m_playfield;
			}

		}

		[Browsable(false)]
		public GameHUD HUD
		{
			get
			{
				return m_hud;
			}
		}

		[Browsable(false)]
		public int TransparencyLayer
		{
			set
			{
				m_transparencyLayer = value;
			}

			get
			{
				return m_transparencyLayer;
			}
		}
		[Browsable(false)]
		public Color FlashColor
		{
			set
			{
				m_flashColor = value;
			}

			get
			{
				return m_flashColor;
			}
		}

        [Browsable(false)]
		public override Color ClearColor
        {
            get
            {
                return this.BackgroundColor;
            }
        }

		public Color BackgroundColor
		{
			set
			{
				m_backgroundColor = value;
			}

			get
			{
				return m_backgroundColor;
			}
		}

        [Category("Info")]
        [TypeConverter(typeof(EnumTypeConverter))]
        [EnumType(typeof(LevelType)), Description("Type of level for intro and outro")]
		public int TypeOfLevel
		{
			set
			{
				// The value is cast without checking, so numbers outside LevelType are stored as
				// they are.
				m_levelType = (LevelType)value;
			}

			get
			{
				return (Int32) m_levelType;
			}
		}

		[TypeConverter(typeof(HUDTypeConverter))]
        public String HUDType
        {
            get
            {
                return m_hud != null ? m_hud.GetType().AssemblyQualifiedName : "";
            }
            
            set
            {
                // Replacing the HUD uninits the old one. A nonempty value is resolved as a type
                // name, instantiated and initialised, and an empty string leaves no HUD. The
                // getter returns the assembly-qualified name, so the value round-trips.
                if (m_hud != null)
                {
                    m_hud.Uninit();
                    m_hud = null;
                }

                if (value != "")
                {
                    Type huType = Helpers.GetType(value);
                    m_hud = (GameHUD)Activator.CreateInstance(huType);
                    m_hud.Init();
                }
            }
        }

		[Browsable(false)]
        public GameCamera2d GameCamera
        {
            get { return m_gameCamera; }
			set
			{
				// Replacing an existing camera goes through Playfield.GOLayer, so a playfield must
				// be loaded by then.
				if (m_gameCamera != null)
				{
					Playfield.GOLayer.RemoveGameObject(m_gameCamera);
				}
				m_gameCamera = value;
			}
        }


		public String PlayfieldPath
		{
			set
			{
				m_sPlayfieldPath = value;
				// Assigning this property reloads the playfield at once; SetPlayfieldPath stores
				// the path without loading.
				LoadPlayfield();
				
			}
			get
			{
				return m_sPlayfieldPath;
			}
		}

		[Browsable(false)]
		public List<GameObjectLayer.GameObjectData> GameObject2dList
		{
			set
			{
				m_gameobjects = value;
			}
			get
			{
				return m_gameobjects;
			}
		}

		public String SceneMusicCue
		{
			set
			{
				m_musicFilename = value;
			}

			get
			{
				return m_musicFilename;
			}
		}

		[Browsable(false)]
		public Dialog DialogBox
		{
			get { return m_dialogBox; }
		}

		public Vector2 Offset
		{
			get
			{
				return m_vOffset;
			}
			set
			{
				m_vOffset = value;
			}
		}
		#endregion


		public override void Init()
		{
			// Re-adds a scene that an earlier Uninit removed; the Contains check avoids a
			// duplicate entry from the constructor.
			if (!ms_opennedScenes.Contains(this))
			{
				ms_opennedScenes.Add(this);
			}

			base.Init();

			CollisionManager.Init();
			
			if (Playfield == null)
			{
				// An empty path builds a blank playfield through LoadPlayfield.
				PlayfieldPath = "";
			}
			Playfield.Init();

			if (GameCamera == null)
			{
				// The created camera registers itself with Scene2d.Active, so this scene must be
				// the last one opened at this point.
				Playfield.GOLayer.CreateObject(SCENE2D_DEFAULT_CAMERA, Vector2.Zero);
			}

			if (m_hud != null && !m_hud.Initialized)
			{
				m_hud.Init();
			}
		    
			// The negated offset counters the scene offset that is still set on the renderer when
			// Render draws the dialog.
			m_dialogBox.Offset = -Offset;
			m_dialogBox.Init(SCENE2D_DIALOG_BOX_PATH, SCENE2D_DIALOG_POS, SCENE2D_DIALOG_SIZE, SCENE2D_DIALOG_TEXT_OFFSET, SCENE2D_DIALOG_LINE_OFFSET, SCENE2D_DIALOG_ARROW_PATH, SCENE2D_DIALOG_ARROW_POS);
            Reset();
		}
		
		public override void Load()
		{
			base.Load();
			Playfield.Load();
			
			if (m_hud != null)
			{
				m_hud.Load();
			}

			// When the screen is faded out, the drape is placed at the offset with
			// QuickSetDrapePos; otherwise it is set through the DrapePos property.
			if (ContextManager.Singleton().Fadestate == ContextManager.FadeState.FS_FadedOut)
			{
				ContextManager.Singleton().QuickSetDrapePos((int)m_vOffset.X);
			}
			else
			{
				ContextManager.Singleton().DrapePos = m_vOffset.X;
			}
		}

		public override void Reset()
		{
			base.Reset();
			m_playfield.Reset();

			if (m_hud != null)
			{
				m_hud.Reset();
			}
		}

        public override void Tick(GameTime gameTime)
        {
            
			base.Tick(gameTime);
			if (!Paused)
			{
				m_playfield.Tick(gameTime);
				CollisionManager.Tick(gameTime);
				m_dialogBox.Tick(gameTime);
			}

			// The HUD ticks even while paused.
			if (m_hud != null)
			{
				m_hud.Tick(gameTime);
			}

			// PostTick runs after the HUD tick, and only when not paused.
			if (!Paused)
				m_playfield.PostTick();
		}

		public static void FlushOpenScenes()
		{
			ms_opennedScenes.Clear();
		}

		public override void RegainFocus()
		{
			base.RegainFocus();
			foreach (GameObjectLayer.GameObjectData gameObj in GameObject2dList)
			{
				gameObj.m_gameObject.RegainFocus();
			}

			if (m_hud != null)
			{
				m_hud.RegainFocus();
			}

			// Refreshes the playfield once after focus returns.
			m_playfield.PostTick();
		}

		public override void LoseFocus()
		{
			base.LoseFocus();
			foreach (GameObjectLayer.GameObjectData gameObj in GameObject2dList)
			{
				gameObj.m_gameObject.LoseFocus();
			}
			if (m_hud != null)
			{
				m_hud.LoseFocus();
			}
		}

		public override void Uninit()
		{
			base.Uninit();
			if (m_hud != null)
			{
				m_hud.Uninit();
			}
			Playfield.Uninit();
			m_dialogBox.Uninit();

            // stop music
            if (ms_opennedScenes.Count == 1)
            {
                AudioManager.Singleton.PlayMusic("", false);
            }

			CollisionManager.Uninit();
			ms_opennedScenes.Remove(this);

		}

		public void SetPlayfieldPath(String i_sNewPath)
		{
			m_sPlayfieldPath = i_sNewPath;
		}

		public Vector2 GetMousePosition()
		{
            Vector2 mousePos = InputManager.Singleton.GetMousePosition();
			if (GameCamera != null) mousePos += GameCamera.Position2D;
			return mousePos;
		}

		public Rectangle GetScreenZone()
		{
			// Needs a camera. The width and height are the game screen size minus the offset on
			// both sides.
			return new Rectangle((int)GameCamera.Position.X, (int)GameCamera.Position.Y, (int)(Constants.GAME_SCREENSIZE.X - this.Offset.X * 2), (int)(Constants.GAME_SCREENSIZE.Y - this.Offset.Y * 2));
		}

		public GameObject2d FindObject(String i_sName)
		{
			// Linear search by exact name that returns the first match, or null.
			foreach (GameObjectLayer.GameObjectData data in GameObject2dList)
			{
				if (i_sName == data.m_gameObject.Name)
				{
					return data.m_gameObject;
				}
			}
			return null;
		}

		private void LoadPlayfield()
		{
			// Keeps the current game object layer: the first GameObjectLayer in the new
			// playfield's list is replaced by the old one, so existing objects survive a playfield
			// change.
			GameObjectLayer gol = null;
			if (Playfield != null)
			{
				gol = Playfield.GOLayer;
			}

			if (m_sPlayfieldPath == "")
			{
				Playfield = new Playfield();
				Playfield.InitLayers();
			}
			else
			{
				Playfield = ContextManager.Singleton().LoadContent<Playfield>(m_sPlayfieldPath);
			}
            

			if (gol != null)
			{
				for (int i = 0; i < Playfield.LayerList.Count && gol != null; ++i)
				{
					if (Playfield.LayerList[i] is GameObjectLayer)
					{
						Playfield.LayerList[i] = gol;
						gol = null;
					}
				}
			}

            // Runs again after the swap; for an empty path InitLayers is called twice.
            Playfield.InitLayers();
        }

		public GameObject2d GetGameObject2d(int index)
		{
			// The list indexer throws ArgumentOutOfRangeException for a bad index.
			return GameObject2dList[index].m_gameObject;
		}

		public GameObject2d GetGameObject2dByName(String i_sName)
		{
			foreach (GameObjectLayer.GameObjectData data in GameObject2dList)
			{
				if (data.m_gameObject.Name == i_sName)
				{
					return data.m_gameObject;
				}
			}
			return null;
		}

		public override void Render()
		{
			base.Render();
			Renderer gfx = Renderer.Singleton;
		    
			// Ends the batch begun earlier so the map can be drawn in a new batch translated by
			// the camera position.
			gfx.End();
		    
			// Draw map
			gfx.Begin(false, -GameCamera.Position2D);
			if (!ContextManager.Singleton().EditorMode)
			{
				// Scene offset and shake apply only outside editor mode.
				gfx.Offset = Offset + GameCamera.ShakeOffset;
			}
			// A non-negative TransparencyLayer is passed to the playfield's render overload.
			if (m_transparencyLayer >= 0)
			{
				m_playfield.Render(m_transparencyLayer);
			}
			else
			{
				m_playfield.Render();
			}
			
			gfx.End();

			// Draw foreground
			gfx.Begin(false, Vector2.Zero);

            // dialog box
			m_dialogBox.Render();

			// The flash is drawn for one frame and then cleared, so a longer flash needs
			// FlashColor set every frame.
			if (FlashColor.A > 0)
			{
				gfx.DrawBox(new Rectangle(0, 0, (int)Constants.GAME_SCREENSIZE.X, (int)Constants.GAME_SCREENSIZE.Y), FlashColor);
				FlashColor = SCENE2D_FLASH_OFF;
			}

			// The offset is reset before the HUD draws, so the HUD ignores the scene offset and
			// shake.
			gfx.Offset = Vector2.Zero;
			
			if (m_hud != null)
			{
				m_hud.Render();
			}
		}

		public override void RenderOverDrapes()
		{
			base.RenderOverDrapes();

			if (m_hud != null)
			{
				m_hud.RenderOverDrapes();
			}
		}

		public void RenderDebugInfo()
		{
			Renderer gfx = Renderer.Singleton;
			if (!ContextManager.Singleton().EditorMode && GameCamera != null)
			{
				gfx.Offset = Offset + GameCamera.ShakeOffset;
			}

			CollisionManager.RenderDebug();
			m_playfield.RenderDebug();
            gfx.DrawText(new Vector2(120, 4), "Mouse Pos" + Scene2d.Active.GetMousePosition().ToString(), Color.White);
            gfx.DrawText(new Vector2(120, 20), "Camera Pos" + Scene2d.Active.GameCamera.Position2D.ToString(), Color.White);
            gfx.Offset = Vector2.Zero;
		}

		public GameObjectLayer.GameObjectData CreateObject(String i_sFilename, Vector2 i_vPos)
		{
			// Returns null when the playfield has no game object layer; Playfield itself must not
			// be null.
			GameObjectLayer gol = Playfield.GOLayer;
			if (gol != null)
			{
				return gol.CreateObject(i_sFilename, i_vPos);
			}
			return null;
		}

		public void RemoveGameObject(GameObject2d i_pGameObject)
		{
			GameObjectLayer gol = Playfield.GOLayer;
			if (gol != null)
			{
				gol.RemoveGameObject(i_pGameObject);
			}
		}
	}

	public class SceneReader : Microsoft.Xna.Framework.Content.ContentTypeReader<Scene2d>
	{
		/// <summary>
		/// Always builds a new scene, and the constructor makes it Active at once. Setting
		/// PlayfieldPath loads the playfield during the read, and setting HUDType creates and
		/// initialises the HUD. The fields must be read in exactly this order.
		/// </summary>
		protected override Scene2d Read(Microsoft.Xna.Framework.Content.ContentReader input, Scene2d existingInstance)
		{
			Scene2d scene = new Scene2d();
			scene.PlayfieldPath = input.ReadString();
			scene.TypeOfLevel = input.ReadInt32();
			scene.Offset = input.ReadVector2();
			scene.BackgroundColor = input.ReadObject<Color>();
			
			scene.HUDType = input.ReadString();

			scene.SceneMusicCue = input.ReadString();
			scene.UseEarclip = input.ReadBoolean();
			scene.GameObject2dList = input.ReadObject<List<GameObjectLayer.GameObjectData>>();
			
			return scene;
		}
	}
}
