using Syriren.Engine.Graphics.Animations;
using Syriren.System.Input;

using Microsoft.Xna.Framework;

using System;
using System.Collections.Generic;
using Syriren.Engine.Audio;

namespace Syriren.Game.Menu.Control
{
    /// <summary>
    /// Vertical list of SelectionItems with one cursor. The selection wraps at both ends and skips
    /// hidden or disabled items, as long as at least one item is neither.
    /// </summary>
    public class SelectionMenuControl
    {
        /// <summary>
        /// The index of the selected item
        /// </summary>
        int m_iSelectedItem = 0;

        /// <summary>
        /// The lists of SelectionItems
        /// </summary>
        List<SelectionItem> m_selectionItems = new List<SelectionItem>();

        /// <summary>
        /// If we are ready for rendering
        /// </summary>
        bool m_bReady = true;

        /// <summary>
        /// Whether the menu is visible
        /// </summary>
        bool m_bVisible = true;

        /// <summary>
        /// The cursor offset
        /// </summary>
        Vector2 m_vCursorOffset = Vector2.Zero;

        /// <summary>
        /// Offset between two items of the list
        /// </summary>
        Vector2 m_vOffset = Vector2.Zero;

        /// <summary>
        /// The position where the list will start rendering
        /// </summary>
        Vector2 m_vPosition = Vector2.Zero;

        /// <summary>
        /// If we are centered around the position or displayed from the position going to the right
        /// </summary>
        bool m_bCentered = true;

        /// <summary>
        /// The cursor animation
        /// </summary>
        AnimatedObject2d m_cursorAnim = new AnimatedObject2d();

        /// <summary>
        /// The sound we'll make when pressing up and down
        /// </summary>
        int m_iMoveSound = -1;


        #region Constructors
        /// <summary>
        /// Do some initialization here
        /// </summary>
        public SelectionMenuControl()
        {
            m_cursorAnim.AlignScreen = true;
        }

        #endregion

        #region Accessors
        /// <summary>
        /// The list of selection items
        /// </summary>
        public List<SelectionItem> Items
        {
            get { return m_selectionItems; }
        }

        /// <summary>
        /// Whether or not we are ready to be displayed
        /// </summary>
        public bool Ready
        {
            get { return m_bReady; }
            set { m_bReady = value; }
        }

        /// <summary>
        /// Whether or not we are visible
        /// </summary>
        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value;}
        }

        /// <summary>
        /// Whether or not we are centered around the position
        /// </summary>
        public bool Centered
        {
            get { return m_bCentered; }
            set { m_bCentered = value;}
        }

        /// <summary>
        /// Set the cursor animation
        /// </summary>
        public string CursorAnim
        {
            set { m_cursorAnim.AnimationSetPath = value; }
        }

        /// <summary>
        /// The offset between two items
        /// </summary>
        public Vector2 Offset
        {
            get
            { return m_vOffset; }
            set
            { m_vOffset = value; }
        }

        /// <summary>
        /// The cursor offset
        /// </summary>
        public Vector2 CursorOffset
        {
            get { return m_vCursorOffset; }
            set { m_vCursorOffset = value;}
        }

        /// <summary>
        /// The index of the selected item
        /// </summary>
        public int Selection
        {
            get
            {
                return m_iSelectedItem;
            }
            set
            {
                // The step is the direction used to skip unselectable items. From index 2, setting
                // 3 gives +1 and setting 1 gives -1.
                int step = value - m_iSelectedItem;

                // If we change by more than 1 or we are returning to the same item when we change direction, we want to skip in the same direction of the last step
                if (Math.Abs(step) > 1 || step == 0)
                {
                    step = 1;
                }

                m_iSelectedItem = value;

                // Only a single wrap is done. Any negative value becomes the last index, and any
                // value at or past Count becomes 0. With an empty list this leaves -1 or 0, and
                // nothing indexes it below.
                if (m_iSelectedItem < 0)
                {
                     m_iSelectedItem = Items.Count - 1;
                }
                else if(m_iSelectedItem >= Items.Count)
                {
                    m_iSelectedItem = 0;
                }

                // Exists is tested first. It short-circuits before Items is indexed, so an empty
                // list is never indexed. It also ends the recursion when no item can be selected.
                if (Items.Exists(item => !item.Hidden && !item.Disabled) && (Items[m_iSelectedItem].Hidden || Items[m_iSelectedItem].Disabled))
                {
                    // The recursive call sees a difference of exactly +1 or -1, so it keeps the
                    // same direction. With 5 items, moving up from 0 onto a disabled item 4 goes
                    // on to 3.
                    Selection += step;
                }
            }
        }

        public Vector2 Position2D
        {
            get {  return m_vPosition;}
            set { m_vPosition = value; }
        }

        public int MoveSound
        {
            set { m_iMoveSound = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a SelectionItem to the menu
        /// </summary>
        /// <param name="i_selectionItem">SelectionItem to add</param>
        public void Add(SelectionItem i_selectionItem)
        {
            m_selectionItems.Add(i_selectionItem);
        }

        /// <summary>
        /// Clear the list of selection items
        /// </summary>
        public void Clear()
        {
            m_selectionItems.Clear();
        }

        /// <summary>
        /// Removes a SelectionItem from the menu
        /// </summary>
        /// <param name="i_selectionItem">SelectionItem to remove</param>
        public void Remove(SelectionItem i_selectionItem)
        {
            m_selectionItems.Remove(i_selectionItem);
        }

        /// <summary>
        /// Manages the mouse selection and ticks the items
        /// </summary>
        /// <param name="i_gameTime">Game Engine time info</param>
        public void Tick(GameTime i_gameTime)
        {
            m_cursorAnim.Tick(i_gameTime);

            if (Visible)
            {
                // Hover selection only applies when player 0 uses the Console or Mouse input type.
                if(GameInfo.Singleton.Players[0].m_inputType == InputManager.InputType.Console ||
                    GameInfo.Singleton.Players[0].m_inputType == InputManager.InputType.Mouse)
                {
                    // Only re-pick on movement or a click, so a still mouse does not undo pad or
                    // keyboard moves.
                    if (InputManager.Singleton.GetMouseDeltaPosition().Length() > 0 || InputManager.Singleton.IsMouseLeftJustClicked())
                    { 
                        for(int i = 0;i < Items.Count; ++i)
                        {
                            // This writes the field directly and bypasses the Selection setter, so
                            // the hidden or disabled skip is not applied. Skipping the current
                            // index means the sound only plays on a real change.
                            if(m_iSelectedItem != i && Items[i].IsMouseOver(Position2D, Centered))
                            {
                                        m_iSelectedItem = i;
                                        PlaySound();
                                        break;
                                    }
                        }
                    }
                }
            }
            
            // The cursor position needs an item to index, so an empty menu leaves it where it was.
            if (Items.Count > 0)
            {
                // Item positions are relative to the menu position, so the cursor is placed at the
                // menu position plus the item position plus CursorOffset.
                m_cursorAnim.SetPosition(CursorOffset + Position2D + Items[Selection].Position2D);
            }

            for (int i = 0; i < Items.Count; ++i)
            {
                Items[i].Tick(Selection == i, i_gameTime);
            }
        }

        /// <summary>
        /// Move up in the selection
        /// </summary>
        public void MoveUp()
        {
            // The sound plays only if the index really moved. With a single selectable item the
            // setter wraps back to the same index and stays silent.
            int previousSel = Selection;
            --Selection;
            
            if (Selection != previousSel)
                PlaySound();
        }

        /// <summary>
        /// Move down in the selection
        /// </summary>
        public void MoveDown()
        {
            // Same rule as MoveUp, but in the +1 direction.
            int previousSel = Selection;
            ++Selection;
            
            if (Selection != previousSel)
                PlaySound();
        }

        private void PlaySound()
        {
            // -1 means no move sound was assigned.
            if (m_iMoveSound != -1)
            {
                AudioManager.Singleton.PlaySound(m_iMoveSound);
            }
        }

        /// <summary>
        /// This tests every item, hidden ones included.
        /// </summary>
        public bool IsMouseOverAnItem()
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                if (Items[i].IsMouseOver(Position2D, Centered))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Setting the field first makes the setter see a step of 0, which is forced to +1. If
            // item 0 is hidden or disabled, the selection lands on the first selectable item after
            // it.
            m_iSelectedItem = 0;
            Selection = 0;
        }

        /// <summary>
        /// Render the menu
        /// </summary>
        public void Render()
        {
            if (Visible)
            {
                for (int i = 0; i < Items.Count; ++i)
                {
                    if (!Items[i].Hidden)
                    {
                        // The highlighted look is only passed while Ready, and the same rule
                        // applies to the cursor below.
                        Items[i].Render(Position2D, i == Selection && Ready, Centered);
                    }
                }
                if (Ready)
                {
                    m_cursorAnim.Render();
                }
            }
        }

        /// <summary>
        /// reorganise the apperance in case of a hidden object 
        /// </summary>
        public void RefreshPositioning()
        {
            // Hidden items do not advance the running offset, so the next visible item takes their
            // slot. With Offset (0,40) and items A, hidden B, C, the positions are A=0, B=40,
            // C=40.
            Vector2 currentPos = Vector2.Zero;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Position2D = currentPos;

                if (!Items[i].Hidden)
                { 
                        currentPos += Offset;
                }
            }
        }
        #endregion
    }
}
