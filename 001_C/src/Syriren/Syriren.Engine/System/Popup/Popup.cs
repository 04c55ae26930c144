/*
 * Shows a two-answer question over the game and reports the answer through a callback. Open wraps
 * the text to the box's inner width, makes the popup visible and selects No. Each Tick reads
 * MainController: a direction flips the selection, a mouse click inside an answer zone answers it,
 * accept answers the selected choice, and cancel answers No. Answer hides the popup before calling
 * the callback once. GetBox, GetLineHeight and GetChoiceZone recompute the layout from the wrapped
 * lines and the font on every call, so Tick's mouse tests use the same rectangles that Render
 * draws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Syriren.Engine.Controller;
using Syriren.Engine.Graphics;
using Syriren.Engine.System.Localisation;
using Syriren.System.Input;

namespace Syriren.Engine.System.Popup
{
    public enum PopupType
    {
        YesNo,
    }

    /// <summary>
    /// Receives true for Yes and false for No; cancel also gives false.
    /// </summary>
    public delegate void PopupChoiceCallback(bool i_bYes);

    /// <summary>
    /// Modal question box drawn over everything: the text and Yes / No. While it is shown the
    /// ContextManager ticks it instead of the active context. Left/right (or up/down) moves between the
    /// answers, accept answers the selected one, cancel answers No. "No" is selected when it opens.
    /// </summary>
    public class Popup
    {
        private const int POPUP_WIDTH = 200;
        private const int POPUP_MARGIN = 8;
        private const int POPUP_CHOICE_GAP = 6;
        /// <summary>
        /// String ids passed to LocManager for the two answer labels.
        /// </summary>
        private const int POPUP_YES_STRING = 222;
        private const int POPUP_NO_STRING = 223;
        private static readonly Color POPUP_BACKGROUND_COLOR = new Color(0, 0, 0, 235);
        private static readonly Color POPUP_FRAME_COLOR = Color.White;
        private static readonly Color POPUP_TEXT_COLOR = Color.White;
        private static readonly Color POPUP_SELECTED_COLOR = Color.Yellow;
        private static readonly Color POPUP_UNSELECTED_COLOR = Color.Gray;

        private int m_iFontType = 0;
        private BaseController m_mainController;

        private bool m_bVisible = false;
        private PopupType m_type = PopupType.YesNo;
        private PopupChoiceCallback m_callback;
        private List<string> m_lines = new List<string>();
        private Vector2 m_vPos;
        private bool m_bCentered;
        /// <summary>
        /// False means No is highlighted; Open resets it to false every time.
        /// </summary>
        private bool m_bYesSelected;

        public Popup()
        {
        }

        public int FontType
        {
            get { return m_iFontType; }
            set { m_iFontType = value; }
        }

        /// <summary>
        /// The controller that answers (the player who pressed start).
        /// </summary>
        public BaseController MainController
        {
            get { return m_mainController; }
            set { m_mainController = value; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
        }

        /// <summary>
        /// Shows the question centred on the screen.
        /// </summary>
        public void Show(string i_sText, PopupType i_type, PopupChoiceCallback i_callback)
        {
            Open(i_sText, i_type, i_callback, Vector2.Zero, true);
        }

        /// <summary>
        /// Shows the question with the top left corner of its box at i_vPos.
        /// </summary>
        public void Show(string i_sText, PopupType i_type, PopupChoiceCallback i_callback, Vector2 i_vPos)
        {
            Open(i_sText, i_type, i_callback, i_vPos, false);
        }

        public void Tick(GameTime i_gameTime)
        {
            // Without a controller nothing can answer, so a visible popup stays open until
            // MainController is set.
            if (!m_bVisible || m_mainController == null)
            {
                return;
            }

            BaseController controller = m_mainController;

            // With only two answers any direction toggles: from No, pressing left selects Yes, and
            // pressing right after that selects No again.
            if (controller.JustPressedLeft() || controller.JustPressedRight() ||
                controller.JustPressedUp() || controller.JustPressedDown())
            {
                m_bYesSelected = !m_bYesSelected;
            }

            // The mouse is checked first; a click outside both zones does nothing, and because of
            // the else-if chain, accept and cancel are not checked in that frame.
            if (controller.MouseAccept())
            {
                Vector2 mouse = InputManager.Singleton.GetMousePosition();
                if (GetChoiceZone(true).Contains((int)mouse.X, (int)mouse.Y))
                {
                    Answer(true);
                }
                else if (GetChoiceZone(false).Contains((int)mouse.X, (int)mouse.Y))
                {
                    Answer(false);
                }
            }
            else if (controller.Accept())
            {
                Answer(m_bYesSelected);
            }
            else if (controller.Cancel())
            {
                Answer(false);
            }
        }

        public void Render()
        {
            if (!m_bVisible)
            {
                return;
            }

            Renderer renderer = Renderer.Singleton;
            Rectangle box = GetBox();
            renderer.DrawBox(box, POPUP_BACKGROUND_COLOR);
            renderer.DrawRectangle(box, POPUP_FRAME_COLOR);

            float lineHeight = GetLineHeight();
            Vector2 pos = new Vector2(box.X + POPUP_MARGIN, box.Y + POPUP_MARGIN);
            foreach (string sLine in m_lines)
            {
                float width = renderer.MeasureString(m_iFontType, sLine).X;
                // Each line is centred in the box: in a 200-pixel box a 100-pixel line starts at
                // box.X + 50, floored to a whole pixel.
                Vector2 linePos = new Vector2((int)(box.X + (box.Width - width) * 0.5f), (int)pos.Y);
                renderer.DrawText(m_iFontType, linePos, sLine, POPUP_TEXT_COLOR);
                pos.Y += lineHeight;
            }

            RenderChoice(renderer, true);
            RenderChoice(renderer, false);
        }

        private void Open(string i_sText, PopupType i_type, PopupChoiceCallback i_callback, Vector2 i_vPos, bool i_bCentered)
        {
            m_type = i_type;
            m_callback = i_callback;
            m_vPos = i_vPos;
            m_bCentered = i_bCentered;
            m_bYesSelected = false;
            // The wrap width is the box width minus both margins: 200 - 2 * 8 = 184 pixels.
            m_lines = WrapText(i_sText ?? "", POPUP_WIDTH - 2 * POPUP_MARGIN);
            m_bVisible = true;
        }

        private void Answer(bool i_bYes)
        {
            // the callback may show another popup
            PopupChoiceCallback callback = m_callback;
            // Clearing the callback first means a later Tick cannot call it again, and a Show made
            // inside the callback keeps its new callback and visibility.
            m_callback = null;
            m_bVisible = false;

            if (callback != null)
            {
                callback(i_bYes);
            }
        }

        private void RenderChoice(Renderer i_renderer, bool i_bYes)
        {
            string sLabel = GetChoiceLabel(i_bYes);
            Rectangle zone = GetChoiceZone(i_bYes);
            Vector2 size = i_renderer.MeasureString(m_iFontType, sLabel);
            Vector2 pos = new Vector2((int)(zone.Center.X - size.X * 0.5f), zone.Y);
            Color color = (i_bYes == m_bYesSelected) ? POPUP_SELECTED_COLOR : POPUP_UNSELECTED_COLOR;
            i_renderer.DrawText(m_iFontType, pos, sLabel, color);

            // the popup's font draws in its own colours: the selected answer is framed too
            if (i_bYes == m_bYesSelected)
            {
                // Frames the label 3 pixels wider on each side and 2 pixels above the answer zone.
                i_renderer.DrawRectangle(new Rectangle((int)pos.X - 3, zone.Y - 2, (int)size.X + 6, zone.Height + 2), POPUP_FRAME_COLOR);
            }
        }

        private string GetChoiceLabel(bool i_bYes)
        {
            return LocManager.Singleton.GetString(i_bYes ? POPUP_YES_STRING : POPUP_NO_STRING);
        }

        private float GetLineHeight()
        {
            // "Ay" has both a tall letter and a descender, so it measures a full line; a zero
            // height falls back to 10 pixels so the layout does not collapse.
            float height = Renderer.Singleton.MeasureString(m_iFontType, "Ay").Y;
            return height > 0f ? height : 10f;
        }

        private Rectangle GetBox()
        {
            float lineHeight = GetLineHeight();
            int height = (int)(POPUP_MARGIN * 2 + m_lines.Count * lineHeight + POPUP_CHOICE_GAP + lineHeight);

            Vector2 pos = m_vPos;
            if (m_bCentered)
            {
                // Centred on the game screen size, not on the renderer's current offset.
                pos = new Vector2((Constants.GAME_SCREENSIZE.X - POPUP_WIDTH) * 0.5f, (Constants.GAME_SCREENSIZE.Y - height) * 0.5f);
            }
            return new Rectangle((int)pos.X, (int)pos.Y, POPUP_WIDTH, height);
        }

        /// <summary>
        /// Yes on the left half of the answer line, No on the right half.
        /// </summary>
        private Rectangle GetChoiceZone(bool i_bYes)
        {
            Rectangle box = GetBox();
            float lineHeight = GetLineHeight();
            // The answer row starts just below the text, after the gap, and is one line high; it
            // matches the height GetBox reserved.
            int y = (int)(box.Y + POPUP_MARGIN + m_lines.Count * lineHeight + POPUP_CHOICE_GAP);
            int halfWidth = box.Width / 2;
            // With the 200-pixel box, Yes covers x from box.X to box.X + 99 and No covers box.X +
            // 100 onward.
            return new Rectangle(i_bYes ? box.X : box.X + halfWidth, y, halfWidth, (int)lineHeight);
        }

        private List<string> WrapText(string i_sText, float i_fMaxWidth)
        {
            Renderer renderer = Renderer.Singleton;
            List<string> lines = new List<string>();

            // Removing \r lets CRLF text split like LF text; each \n starts a new line, and a
            // blank paragraph gives an empty line.
            foreach (string sParagraph in i_sText.Replace("\r", "").Split('\n'))
            {
                string sLine = "";
                foreach (string sWord in sParagraph.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string sCandidate = sLine.Length == 0 ? sWord : sLine + " " + sWord;
                    // A word is always placed on an empty line, even one wider than the limit, so
                    // no word is dropped, though it may run past the box.
                    if (sLine.Length > 0 && renderer.MeasureString(m_iFontType, sCandidate).X > i_fMaxWidth)
                    {
                        lines.Add(sLine);
                        sLine = sWord;
                    }
                    else
                    {
                        sLine = sCandidate;
                    }
                }
                // The last line of each paragraph is always kept, even when it is empty.
                lines.Add(sLine);
            }
            return lines;
        }
    }
}
