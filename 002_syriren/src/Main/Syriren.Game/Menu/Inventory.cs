/*
 * Runs the in-game pause/inventory overlay: a menu box with resume, amulet, world-map and quit
 * options, the amulet icons, owned charm text and the current level number. Init builds the
 * controls once, and Show/Hide toggle the overlay. Tick and Render do nothing while it is hidden,
 * and they ignore input and draw only the box until the box animation finishes. Show saves the
 * music dim volume and mouse visibility, and Hide restores both. Menu selections either resume
 * play, fire the child beam, or leave the world. Leaving the world happens directly in world 0 and
 * otherwise through a yes/no popup whose callback does the switch.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Game.Shop;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.Scene;
using Syriren.Engine.Scene.HUD;
using Syriren.Engine.Messaging;
using Syriren.Game.Controller;
using Syriren.Engine;
using Syriren.Engine.Graphics.Animations;
using Syriren.Game.Menu.Control;
using Syriren.Engine.Save;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Game.Data;
using Syriren.Engine.System.Popup;

namespace Syriren.Game.Menu
{
    public partial class Inventory
    {
        /// <summary>
        /// One entry per menu item, in MenuOptions order, because Tick casts the selection index to
        /// MenuOptions and Show indexes Items by MenuOptions. The three numbers are the selected,
        /// unselected and disabled values handed to TextureSelectionItem. Only the UseAmulets and
        /// BackWorldMap entries give a disabled value, and these are the two items Show can
        /// disable.
        /// </summary>
        private SelectionItem.SelectionInfo[] INVENTORY_SELECTION_INFO = new SelectionItem.SelectionInfo[] { new SelectionItem.SelectionInfo(147, 148, -1),
            new SelectionItem.SelectionInfo(149, 150, 157),
            new SelectionItem.SelectionInfo(151, 152, 158),
            new SelectionItem.SelectionInfo(153, 154, -1),
            new SelectionItem.SelectionInfo(155, 156, -1)};

        private static readonly Vector2 INVENTORY_BOX_POS = new Vector2(56.0f, 48.0f);
        private static readonly Vector2 INVENTORY_POPUP_POS = new Vector2(60.0f, 48.0f);
        private static readonly Vector2 INVENTORY_SELECTION_POS = new Vector2(137.0f, 59.0f);
        private static readonly Vector2 INVENTORY_SELECTION_SPACING = new Vector2(0, 16);
        private static readonly Vector2 INVENTORY_LEVEL_BOX_POS = new Vector2(56.0f, 32.0f);
        private static readonly Vector2 INVENTORY_LEVEL_BOX_TEXT_POS = new Vector2(60.0f, 33.0f);
        private static readonly Vector2 INVENTORY_LEVEL_BOX_TEXTID_POS = new Vector2(140.0f, 33.0f);

        private static readonly Vector2 INVENTORY_CURSOR_OFFSET = new Vector2(1.0f, 1.0f);
        private static readonly string[] INVENTORY_AMULETS = new string[] {
            "2d\\Animations\\Menus\\Inventory\\AmuletBlue\\Amuletblue",
        "2d\\Animations\\Menus\\Inventory\\AmuletGreen\\Amuletgreen",
        "2d\\Animations\\Menus\\Inventory\\AmuletRed\\Amuletred",
        "2d\\Animations\\Menus\\Inventory\\AmuletYellow\\Amuletyellow",
        };
        /// <summary>
        /// Screen positions paired by index with INVENTORY_AMULETS. The same index selects the
        /// entry in the save's m_sacredChildSaved and m_amuletPickedUp arrays.
        /// </summary>
        private static readonly Vector2[] INVENTORY_AMULETS_POS = new Vector2[]{
        new Vector2(72.0f, 61.0f),
        new Vector2(72.0f, 89.0f),
        new Vector2(100.0f, 89.0f),
        new Vector2(100.0f, 61.0f),
        };

        private static readonly Vector2 INVENTORY_CHARM_TEXT_POS = new Vector2(75, 133);
        private static readonly Vector2 INVENTORY_CHARM_TEXT_SPACING = new Vector2(0, 10);
        private static readonly Color INVENTORY_CHARM_TEXT_COLOR = new Color(253, 255, 166);
        private const int INVENTORY_CHARM_TEXT_MAX_WIDTH = 175;

        private AnimatedObject2d[] m_amulets = new AnimatedObject2d[INVENTORY_AMULETS.Length];
        private string m_currentLevel = "";
        private Texture2D m_levelBox;

        private const string INVENTORY_BOX = "2d\\Animations\\Menus\\Inventory\\InventoryBoxEmpty\\Inventoryboxempty";
        private const string INVENTORY_LEVEL_BOX = "HUD\\levelBox";
        private const string INVENTORY_CURSOR = "2d\\Animations\\Menus\\Inventory\\SingleCursor\\Singlecursor";

        private SelectionMenuControl m_selectionControl = new SelectionMenuControl();

        private AnimatedObject2d m_box = new AnimatedObject2d();







        enum MenuOptions
        {
            Resume = 0,
            UseAmulets,
            BackWorldMap,
            SaveQuit,
            Quit
        }

        private string[] m_charmText = new string[2];
        private const float INVENTORY_PAUSE_DIM_VOLUME = 0.25f;
        /// <summary>
        /// Music dim volume in effect before Show lowered it, so that Hide can put it back.
        /// </summary>
        float m_fPreviousDimVolume = 1.0f;
        private int m_onCharmLine;
        private bool m_bVisible;
        private PlayerController m_controller;

        /// <summary>
        /// Records whether the mouse was already visible when Show ran, so that Hide only hides a
        /// cursor the overlay itself turned on.
        /// </summary>
        private bool m_bPreviousMouseVisible;

        public void Init()
        {
            m_box.AnimationSetPath = LocManager.Singleton.GetString((uint)LocManager.TextIDs.BLANK);
            m_box.SetPosition(INVENTORY_BOX_POS);
            m_box.AlignScreen = true;

            m_selectionControl.CursorAnim = INVENTORY_CURSOR;
            m_selectionControl.CursorOffset = INVENTORY_CURSOR_OFFSET;
            m_selectionControl.Centered = false;
            m_selectionControl.Position2D = INVENTORY_SELECTION_POS;
            m_selectionControl.Offset = INVENTORY_SELECTION_SPACING;
            // Items are appended in MenuOptions order, so Items[(int)option] addresses the
            // matching entry.
            for (int i = 0; i < INVENTORY_SELECTION_INFO.Length; i++)
            {
                m_selectionControl.Add(new TextureSelectionItem(INVENTORY_SELECTION_INFO[i].m_iSelected, INVENTORY_SELECTION_INFO[i].m_iUnselected, INVENTORY_SELECTION_INFO[i].m_iDisabled));
            }

            for (int i = 0; i < INVENTORY_AMULETS.Length; i++)
            {
                m_amulets[i] = new AnimatedObject2d();
                m_amulets[i].AnimationSetPath = INVENTORY_AMULETS[i];
                m_amulets[i].SetPosition(INVENTORY_AMULETS_POS[i]);
                m_amulets[i].AlignScreen = true;
            }


            // Input comes only from the first player's controller.
            m_controller = GameInfo.Singleton.Players[0].m_controller;


            m_levelBox = ContextManager.Singleton().LoadContent<Texture2D>(INVENTORY_LEVEL_BOX);

            // Format for level name
            if (GameInfo.Singleton.OnIntroLevel == false &&
                GameInfo.Singleton.CurrentWorld != 0 &&
                Scene2d.OpennedScenes <= 1) // 1 scene openned means no onscreen specific message up so far
            {
                // Sacred-child levels and normal levels are counted separately, and the final
                // level of each list shows no number. For example, CurrentLevel 2 with six Levels
                // gives "03/05". With CurrentLevel 5 the test 5 < 5 fails, m_currentLevel stays
                // empty, and Render skips the level box.
                if (GameInfo.Singleton.OnSacredChildPath)
                {
                    if (GameInfo.Singleton.CurrentLevel < LevelInfoData.Worlds[GameInfo.Singleton.CurrentWorld].SacredLevels.Length - 1)
                    {
                        m_currentLevel = string.Format("{0:D2}/{1:D2}", GameInfo.Singleton.CurrentLevel + 1, LevelInfoData.Worlds[GameInfo.Singleton.CurrentWorld].SacredLevels.Length - 1);
                    }
                }
                else
                {
                    if (GameInfo.Singleton.CurrentLevel < LevelInfoData.Worlds[GameInfo.Singleton.CurrentWorld].Levels.Length - 1)
                    {
                        m_currentLevel = string.Format("{0:D2}/{1:D2}", GameInfo.Singleton.CurrentLevel + 1, LevelInfoData.Worlds[GameInfo.Singleton.CurrentWorld].Levels.Length - 1);
                    }
                }
            }

            // Starts hidden. On a fresh instance m_bVisible is false, so the mouse is left
            // untouched and the music dim volume is set to the field's initial 1.0.
            Hide();
        }

        public void Reset()
        {
            m_selectionControl.Reset();
        }

        public void Uninit()
        {
            m_controller = null;
            // Clearing the items lets a later Init add them again without duplicates. The mouse is
            // hidden regardless of its state before Show.
            m_selectionControl.Items.Clear();
            Renderer.Singleton.IsMouseVisible = false;
        }

        public void Tick(GameTime i_gameTime)
        {
            if (m_bVisible)
            {
                m_box.Tick(i_gameTime);

                // Until the box opening animation finishes, only the box is ticked and input is
                // ignored.
                if (m_box.Finished)
                {
                    // The else-if chain handles at most one action per tick, with moves taking
                    // priority over accept. A mouse accept only selects when the cursor is over an
                    // item.
                    if (m_controller.JustPressedDown())
                    {
                        m_selectionControl.MoveDown();
                    }
                    else if (m_controller.JustPressedUp())
                    {
                        m_selectionControl.MoveUp();
                    }
                    else if (m_controller.Accept())
                    {
                        SelectMenuItem((MenuOptions)m_selectionControl.Selection);
                    }
                    else if (m_controller.MouseAccept() && m_selectionControl.IsMouseOverAnItem())
                    {
                        SelectMenuItem((MenuOptions)m_selectionControl.Selection);
                    }

                    m_selectionControl.Tick(i_gameTime);

                    // Amulets animate only while the overlay is fully open.
                    for (int i = 0; i < m_amulets.Length; i++)
                    {
                        m_amulets[i].Tick(i_gameTime);
                    }
                }
            }
        }

        public void Render()
        {
            if (m_bVisible)
            {
                m_box.Render();

                if (m_box.Finished)
                {
                    Renderer renderer = Renderer.Singleton;

                    m_selectionControl.Render();

                    // Amulets are drawn in the fixed order 0, 3, 2, 1.
                    m_amulets[0].Render();
                    m_amulets[3].Render();
                    m_amulets[2].Render();
                    m_amulets[1].Render();


                    // Charm text rendering
                    Vector2 l_pos = INVENTORY_CHARM_TEXT_POS;
                    // Both charm lines are drawn even when empty, stepping 10 pixels down per
                    // line.
                    for (int i = 0; i < m_charmText.Length; i++)
                    {
                        renderer.DrawText((int)FontData.FontType.FontType_Game, l_pos, m_charmText[i], INVENTORY_CHARM_TEXT_COLOR);
                        l_pos += INVENTORY_CHARM_TEXT_SPACING;
                    }

                    // An empty m_currentLevel hides the whole level box: intro level, world 0, an
                    // extra open scene, or the last level of the list.
                    if (m_currentLevel.Length > 0)
                    {
                        // Level box textures
                        renderer.DrawTexture(m_levelBox, Vector2.Zero, Vector2.Zero, INVENTORY_LEVEL_BOX_POS, Vector2.Zero, Color.White);
                        renderer.DrawText((int)FontData.FontType.FontType_Game, INVENTORY_LEVEL_BOX_TEXT_POS, LocManager.Singleton.GetString((uint)LocManager.TextIDs.LEVEL_NAME), INVENTORY_CHARM_TEXT_COLOR);
                        renderer.DrawTextAligned((int)FontData.FontType.FontType_Game, INVENTORY_LEVEL_BOX_TEXTID_POS, m_currentLevel, INVENTORY_CHARM_TEXT_COLOR, Renderer.Alignement.Right);
                    }
                }
            }
        }

        private void SelectMenuItem(MenuOptions i_menuSelected)
        {
            GameHUD l_hud = Scene2d.Active.HUD;
            AudioManager.Singleton.PlaySound((int)SoundIDs.MenuAccept);

            switch (i_menuSelected)
            {
                case MenuOptions.Resume:
                    if (l_hud != null)
                    {
                        l_hud.Paused = false;
                    }

                    break;

                case MenuOptions.UseAmulets:
                    // This case also clears AmuletCharged, so the option is disabled on the next
                    // Show, because CanUseAmulets requires the charge.
                    l_hud.SendMessageAll((int)Syriren.Game.Actor.MessageType.StartChildBeam, null);
                    GameInfo.Singleton.AmuletCharged = false;
                    if (l_hud != null)
                    {
                        l_hud.Paused = false;
                    }

                    break;


                case MenuOptions.BackWorldMap:
                    // World 0 leaves at once, ending the world and resetting lives. Other worlds
                    // first ask for confirmation, and BackToMap does the same steps only on a yes.
                    if (GameInfo.Singleton.CurrentWorld == 0)
                    {
                        GameInfo.Singleton.EndWorld(false, false);
                        GameInfo.Singleton.ResetLives();
                        ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
                    }
                    else
                    {
                        ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString((uint)LocManager.TextIDs.POPUP_BACK_TO_MAP), PopupType.YesNo, BackToMap, INVENTORY_POPUP_POS);
                    }

                    break;

                case MenuOptions.Quit:
                case MenuOptions.SaveQuit:
                    // Quit and SaveQuit share this path. A save is requested only for SaveQuit
                    // outside the intro level, and only in world 0. The popup path through
                    // QuitWorld ends the world without saving.
                    if (GameInfo.Singleton.CurrentWorld == 0)
                    {
                        GameInfo.Singleton.EndWorld(false, false);

                        // If its an ingame quit and the player wants to save on exit
                        if (GameInfo.Singleton.OnIntroLevel == false && i_menuSelected == MenuOptions.SaveQuit)
                        {
                            SaveSystemBase.Singleton.RequestSave(GameInfo.Singleton.Save, GameInfo.Singleton.Players[0].m_controller.GetPlayerIndex());
                        }

						ContextManager.Singleton().SwitchToContext("Syriren.Game.Menu.MainMenu", 1.0, Color.Black);
                    }
                    else
                    {
                        ContextManager.Singleton().Popup.Show(LocManager.Singleton.GetString((uint)LocManager.TextIDs.POPUP_QUIT_WORLD), PopupType.YesNo, QuitWorld, INVENTORY_POPUP_POS);
                    }
                    break;
            }
        }

        /// <summary>
        /// Popup callback: a "no" answer leaves the overlay open and changes nothing.
        /// </summary>
        private void QuitWorld(bool i_bContinue)
        {
            if (i_bContinue)
            {
                GameInfo.Singleton.EndWorld(false, false);
				ContextManager.Singleton().SwitchToContext("Syriren.Game.Menu.MainMenu", 1.0, Color.Black);
            }
        }

        /// <summary>
        /// Popup callback matching the world-0 branch of BackWorldMap, run only on a "yes".
        /// </summary>
        private void BackToMap(bool i_bContinue)
        {
            if (i_bContinue)
            {
                GameInfo.Singleton.EndWorld(false, false);
                GameInfo.Singleton.ResetLives();
                ContextManager.Singleton().SwitchToContext(typeof(WorldMap).AssemblyQualifiedName, 1.0, Color.Black);
            }
        }

        /// <summary>
        /// Requires a started game, a charged amulet and every sacred child saved. With an empty
        /// m_sacredChildSaved array the loop is skipped and the result is true once the first two
        /// checks pass.
        /// </summary>
        private bool CanUseAmulets()
        {
            if (GameInfo.Singleton.GameStarted == false || GameInfo.Singleton.AmuletCharged == false)
            {
                return false;
            }

            SaveGame l_save = GameInfo.Singleton.Save;

            for (int i = 0; i < l_save.m_sacredChildSaved.Length; i++)
            {
                if (l_save.m_sacredChildSaved[i] == false)
                {
                    return false;
                }
            }

            return true;
        }

        public void Show()
        {
            AudioManager.Singleton.PlaySound((int)SoundIDs.PauseMenuShow);
            // Music is dimmed to 0.25 while the overlay is open, and the previous value is kept
            // for Hide.
            m_fPreviousDimVolume = AudioManager.Singleton.MusicDimVolume;
            AudioManager.Singleton.MusicDimVolume = INVENTORY_PAUSE_DIM_VOLUME;

            m_bVisible = true;
            // Restarting the box animation means each Show replays the opening before the menu
            // accepts input.
            m_box.CurrentAnimation = 0;

            GameInfo l_gameInfo = GameInfo.Singleton;
            // Exactly one of SaveQuit and Quit is visible. Quit, which has no save, replaces
            // SaveQuit until the mayor intro has been seen or when the save system reports the
            // player won't save.
            bool l_bShowExitWithoutSave = l_gameInfo.Save.m_bSeenMayorIntro == false || SaveSystemBase.Singleton.PlayerWontSave;

            m_selectionControl.Items[(int)MenuOptions.BackWorldMap].Disabled = l_gameInfo.Save.m_bSeenMayorIntro == false;
            m_selectionControl.Items[(int)MenuOptions.UseAmulets].Disabled = CanUseAmulets() == false;

            m_selectionControl.Items[(int)MenuOptions.SaveQuit].Hidden = l_bShowExitWithoutSave;
            m_selectionControl.Items[(int)MenuOptions.Quit].Hidden = l_bShowExitWithoutSave == false;

            m_selectionControl.MoveSound = (int)SoundIDs.MenuMove;
            // Positions are refreshed after the Hidden flags change, then the cursor is reset for
            // this opening.
            m_selectionControl.RefreshPositioning();
            m_selectionControl.Reset();

            SetCharmInfo();

            SaveGame l_save = GameInfo.Singleton.Save;
            for (int i = 0; i < m_amulets.Length; i++)
            {
                // Animation 1 marks an amulet whose sacred child is saved. An amulet is visible
                // only once picked up, and both save arrays must hold at least four entries.
                m_amulets[i].CurrentAnimation = l_save.m_sacredChildSaved[i] ? 1 : 0;
                m_amulets[i].Visible = l_save.m_amuletPickedUp[i];
            }

            // The previous mouse state is captured before forcing the cursor on, so Hide can tell
            // whether to hide it again.
            m_bPreviousMouseVisible = Renderer.Singleton.IsMouseVisible;
            if (m_bPreviousMouseVisible == false)
            {
                Renderer.Singleton.IsMouseVisible = true;
            }
        }

        public void Hide()
        {
            // The cursor is hidden only if Show turned it on and the overlay is actually open. A
            // Hide on an already hidden overlay leaves the mouse alone.
            if (m_bPreviousMouseVisible == false && m_bVisible)
            {
                Renderer.Singleton.IsMouseVisible = false;
            }

            m_bVisible = false;
            // Restores the dim volume saved by the latest Show.
            AudioManager.Singleton.MusicDimVolume = m_fPreviousDimVolume;
        }

        private void SetCharmInfo()
        {
            // The line counter and both text lines are cleared before the AddCharmInfo calls.
            // Charms are then added in the fixed order long wand, strong ball, slow ball, magnet,
            // multiball.
            m_onCharmLine = 0;

            bool l_bHasLongWand = GameInfo.Singleton.Save.m_bHasLongWand;
            bool l_bHasMagnet = GameInfo.Singleton.Save.m_bHasMagnet;
            bool l_bHasStrongBall = GameInfo.Singleton.Save.m_bHasStrongball;
            bool l_bHasSlowBall = GameInfo.Singleton.Save.m_bHasSlowBall;
            bool l_bHasMultiBall = GameInfo.Singleton.Save.m_bHasMultiball;

            for (int i = 0; i < m_charmText.Length; i++)
            {
                m_charmText[i] = "";
            }

            if (l_bHasLongWand == true)
            {
                AddCharmInfo(ShopItems.ItemType.LongWand);
            }

            if (l_bHasStrongBall == true)
            {
                AddCharmInfo(ShopItems.ItemType.StrongBall);
            }

            if (l_bHasSlowBall == true)
            {
                AddCharmInfo(ShopItems.ItemType.SlowBall);
            }

            if (l_bHasMagnet == true)
            {
                AddCharmInfo(ShopItems.ItemType.Magnet);
            }

            if (l_bHasMultiBall == true)
            {
                AddCharmInfo(ShopItems.ItemType.MultiBall);
            }
        }
    }
}
