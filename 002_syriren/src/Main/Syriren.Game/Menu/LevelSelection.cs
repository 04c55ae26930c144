/*
 * Lets a player browse the level folders under the content root and launch any level directly.
 * DirectoryStructure supplies the entries; up and down wrap the selection, and mouse or touch
 * clicks pick an entry. Accepting either descends into a folder or loads the level. The list
 * scrolls so the selected entry stays at a fixed height, and the mouse cursor is shown only while
 * this menu is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Game.Data;
using Syriren.System.Input;
using Syriren.Engine.Context;
using Syriren.System.Helper;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Save;

namespace Syriren.Game.Menu
{
    public class LevelSelection : MenuBase
    {
        private const string    LEVELSELECTION_LOGO = "Menu\\MainMenu\\wizorb_titlescreen";
        private static readonly Vector2 LEVELSELECTION_BASE_POS = new Vector2(8, 24);
        private DirectoryStructure      m_dirStructure;
        private int                     m_iSelection = 0;
        /// <summary>
        /// Scrolled copy of the base position, recomputed every Tick from the selection.
        /// </summary>
        private Vector2                 m_levelSelectionPos = LEVELSELECTION_BASE_POS;

        public LevelSelection()
            : base(Buttons.A|Buttons.B, LEVELSELECTION_LOGO)
        {
        }

        public override void Init()
        {
            base.Init();
            // Shows the cursor for this menu; Uninit hides it again.
            Engine.Graphics.Renderer.Singleton.IsMouseVisible = true;

            // Lists the Scene2d folder under the content root.
            m_dirStructure = new DirectoryStructure(ContextManager.Singleton().ContentManager.RootDirectory + "\\2d\\Level\\Scene2d");
        }

        public override void    Load()
        {
            base.Load();
            ContextManager.Singleton().DrapePos = 0;
        }
        
        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
            // The list shifts up one SelectionOffset per selected row. With an offset of 10 and
            // selection 3, Y becomes 24 - 30 = -6.
            m_levelSelectionPos.Y = LEVELSELECTION_BASE_POS.Y - m_iSelection * m_dirStructure.SelectionOffset;

            // Only mouse and touch players select by clicking; other input types move through
            // PressedUp and PressedDown.
            switch (GameInfo.Singleton.Players[0].m_inputType)
            {
                case InputManager.InputType.Mouse:
                case InputManager.InputType.Touch:
                    {
                        if (InputManager.Singleton.IsMouseLeftJustClicked())
                        {
                            // The click is resolved against the current scrolled position;
                            // DoSelect treats -1 as nothing selected.
                            m_iSelection = m_dirStructure.GetSelection(m_levelSelectionPos);
                        }
                        break;
                    }
            }
        }

        protected override void PressedUp()
        {
            base.PressedUp();
            m_iSelection--;
            // Moving up from the first entry wraps to the last.
            if (m_iSelection < 0)
            {
                m_iSelection = m_dirStructure.Count - 1;
            }
        }

        protected override void PressedDown()
        {
            base.PressedDown();
            m_iSelection++;
            // Moving down from the last entry wraps to the first.
            if (m_iSelection >= m_dirStructure.Count)
            {
                m_iSelection = 0;
            }
        }

        protected override void Accept(bool i_bMouseClick)
        {
            base.Accept(i_bMouseClick);
            DoSelect();
        }

        protected override void Cancel()
        {
            base.Cancel();
            ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
        }

        public override void Uninit()
        {
            Engine.Graphics.Renderer.Singleton.IsMouseVisible = false;
            base.Uninit();
        }

        public override void Render()
        {
            base.Render();
            m_dirStructure.Render(m_iSelection, m_levelSelectionPos);
        }

        private void    DoSelect()
        {
            if (m_iSelection != -1)
            {
                // A folder is entered and the selection returns to its first entry; any other
                // entry is loaded by its full path.
                if (m_dirStructure.IsDirectory(m_iSelection))
                {
                    m_dirStructure.MoveTo(m_iSelection);
                    m_iSelection = 0;
                    return;
                }

                if (m_iSelection != -1)
                {
                    LoadLevel(m_dirStructure.GetFullPath(m_iSelection));
                }
            }
        }

        private void LoadLevel(string i_sLevelName)
        {
            // Marks the player as not saving, then clears the save data so the level starts from
            // fresh progress.
            SaveSystemBase.Singleton.PlayerWontSave = true;
            GameInfo.Singleton.Save.Reset();
            // Tops up lives to the difficulty minimum using the freshly reset save.
            GameInfo.Singleton.ResetLives();
            ContextManager.Singleton().CloseDrapes();
            // Switches to the level by its path relative to the content manager, then starts a
            // world so the world copies and snapshots are set up.
            ContextManager.Singleton().SwitchToContext(PathManager.GetContentManagerRelativePath(i_sLevelName));
            GameInfo.Singleton.StartWorld();
        }
    }
}
