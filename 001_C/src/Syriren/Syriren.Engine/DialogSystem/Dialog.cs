/*
 * Shows paged text in a box and optionally ends with a row of selectable choices. Init fixes the
 * layout; Play stores the controller, callback and choices, lays out the choices, then wraps and
 * paginates the text, because pagination needs the number of rows the choices take. Tick, called
 * every frame, grows the count of revealed characters, reads the controller and either completes
 * the page, moves the choice cursor, turns the page or finishes. Render draws the box, the
 * revealed prefix of the current page, the choices and the arrow. All measurement goes through the
 * Renderer singleton with font 0, so that renderer must be able to measure text before Play is
 * called.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Controller;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;

namespace Syriren.Engine.DialogSystem
{
    /// <summary>
    /// A text box. Play() word-wraps the text to the box, cuts it into pages of the lines that fit
    /// and reveals each page letter by letter. Accept completes the page, then turns it; after the
    /// last page the dialog closes and calls the callback (with the selected choice when choices are
    /// given: they are listed after the text and picked with up/down and accept; -1 otherwise).
    /// The arrow shows when a complete page has more to come.
    /// </summary>
    public class Dialog
    {
        public delegate void DialogChoiceCallback(int i_choiceSelected);

        private const int DIALOG_FONT = 0;
        private const float DIALOG_CHARACTERS_PER_SECOND = 40.0f;
        private const string DIALOG_CHOICE_CURSOR = "> ";
        private const string DIALOG_CHOICE_NO_CURSOR = "  ";
        private const string DIALOG_CHOICE_SPACING = "  ";

        /// <summary>
        /// Row counts from the line just after the last text line of the page; X is in pixels from
        /// the text origin.
        /// </summary>
        private struct ChoicePlacement
        {
            public int Row;
            public float X;
        }

        // layout
        private string m_sBoxPath = "";
        /// <summary>
        /// Loaded lazily by Render from m_sBoxPath; Init resets it so a new path is loaded on the
        /// next draw.
        /// </summary>
        private Texture2D m_boxTexture;
        private AnimatedObject2d m_arrow;
        private Vector2 m_vPos;
        private Vector2 m_vSize;
        private Vector2 m_vTextOffset;
        /// <summary>
        /// Step from one line to the next; its Y also decides how many lines fit on a page (see
        /// LinesPerPage).
        /// </summary>
        private Vector2 m_vLineOffset;
        private Vector2 m_vArrowPos;
        private Vector2 m_vOffset = Vector2.Zero;

        // settings
        private Color m_textColor = Color.White;
        private Vector2 m_vDropShadowOffset = Vector2.Zero;
        private bool m_bCenterText;
        private bool m_bSilent;
        private bool m_bClearOnDone = true;
        private bool m_bWillHaveMoreToAdd;
        private float m_fAutoAdvanceTimer;

        // current text
        private List<List<string>> m_pages = new List<List<string>>();
        /// <summary>
        /// Index into m_pages; Render checks it against the page count because Stop empties the
        /// pages without resetting it.
        /// </summary>
        private int m_iPage;
        /// <summary>
        /// Kept as a float so fractional progress adds up: at 40 characters per second and 60
        /// frames per second each frame adds about 0.67, and Render truncates the sum.
        /// </summary>
        private float m_fShownCharacters;
        /// <summary>
        /// Restarted on every page, but only decremented once the page is complete, so the delay
        /// counts from the moment the last letter appears.
        /// </summary>
        private float m_fAutoAdvanceCountdown;
        private List<string> m_choices;
        /// <summary>
        /// Same order as m_choices: entry i places choice i.
        /// </summary>
        private List<ChoicePlacement> m_choicePlacements = new List<ChoicePlacement>();
        /// <summary>
        /// 0 when there are no choices; Paginate uses it to reserve room on the last page.
        /// </summary>
        private int m_iChoiceRows;
        private int m_iSelectedChoice;
        private DialogChoiceCallback m_callback;
        private BaseController m_controller;
        private bool m_bPlaying;
        /// <summary>
        /// Can stay true after m_bPlaying turns false, when ClearOnDone is false and the last page
        /// remains visible.
        /// </summary>
        private bool m_bShown;
        private bool m_bSkipInput;

        #region Accessors
        /// <summary>Added to every position (Scene2d cancels the renderer's playfield offset with it).</summary>
        public Vector2 Offset
        {
            get { return m_vOffset; }
            set { m_vOffset = value; }
        }

        public bool IsPlaying
        {
            get { return m_bPlaying; }
        }

        /// <summary>Whoever plays this text will play more after it (shows the arrow on the last page). Play() clears it.</summary>
        public bool WillHaveMoreToAdd
        {
            get { return m_bWillHaveMoreToAdd; }
            set { m_bWillHaveMoreToAdd = value; }
        }

        public bool CenterText
        {
            get { return m_bCenterText; }
            set { m_bCenterText = value; }
        }

        public Color TextColor
        {
            get { return m_textColor; }
            set { m_textColor = value; }
        }

        /// <summary>When false, the last page stays on screen after the dialog is done.</summary>
        public bool ClearOnDone
        {
            get { return m_bClearOnDone; }
            set { m_bClearOnDone = value; }
        }

        /// <summary>No sounds.</summary>
        public bool Silent
        {
            get { return m_bSilent; }
            set { m_bSilent = value; }
        }

        /// <summary>Seconds after which a complete page turns by itself (0: wait for accept).</summary>
        public float AutoAdvanceTimer
        {
            get { return m_fAutoAdvanceTimer; }
            set { m_fAutoAdvanceTimer = value; }
        }

        /// <summary>When not zero, the text is drawn a second time in black at this offset, under it.</summary>
        public Vector2 DropShadowOffset
        {
            get { return m_vDropShadowOffset; }
            set { m_vDropShadowOffset = value; }
        }
        #endregion

        #region Public
        /// <summary>
        /// i_sBox: box texture ("" for none), drawn at i_vPos stretched to i_vSize. The first line of
        /// text is at i_vPos + i_vTextOffset, each next one i_vLineOffset further. i_sArrow: arrow
        /// animation ("" for none) drawn at i_vArrowPos.
        /// </summary>
        public void Init(string i_sBox, Vector2 i_vPos, Vector2 i_vSize, Vector2 i_vTextOffset, Vector2 i_vLineOffset, string i_sArrow, Vector2 i_vArrowPos)
        {
            // Stopping first drops any pages, choices and callback that belong to the previous
            // layout.
            Stop();

            m_sBoxPath = i_sBox ?? "";
            m_boxTexture = null;
            m_vPos = i_vPos;
            m_vSize = i_vSize;
            m_vTextOffset = i_vTextOffset;
            m_vLineOffset = i_vLineOffset;
            m_vArrowPos = i_vArrowPos;

            m_arrow = null;
            if (!string.IsNullOrEmpty(i_sArrow))
            {
                m_arrow = new AnimatedObject2d();
                m_arrow.AnimationSetPath = i_sArrow;
                m_arrow.Init();
            }
        }

        public void Uninit()
        {
            Stop();
            if (m_arrow != null)
            {
                m_arrow.Uninit();
            }
        }

        public void Play(string i_sText, BaseController i_controller)
        {
            Play(i_sText, i_controller, null, null);
        }

        public void Play(string i_sText, BaseController i_controller, List<string> i_choices, DialogChoiceCallback i_callback)
        {
            m_controller = i_controller;
            m_callback = i_callback;
            // An empty list is treated the same as no choices, so ChoicesShown stays false and the
            // dialog ends with -1.
            m_choices = (i_choices != null && i_choices.Count > 0) ? i_choices : null;
            m_iSelectedChoice = 0;
            m_bWillHaveMoreToAdd = false;

            // Must come after m_choices is set and before Paginate, which reads m_iChoiceRows.
            LayoutChoices();
            Paginate(i_sText ?? "");

            m_bPlaying = true;
            m_bShown = true;
            m_bSkipInput = true;    // the press that started the dialog is not for it
            StartPage(0);
        }

        public void Stop()
        {
            m_bPlaying = false;
            m_bShown = false;
            // The pending callback is dropped without being called.
            m_callback = null;
            m_choices = null;
            m_pages.Clear();
        }

        public void Tick(GameTime i_gameTime)
        {
            // The arrow animation keeps running even while no text is playing.
            if (m_arrow != null)
            {
                m_arrow.Tick(i_gameTime);
            }

            if (!m_bPlaying)
                return;

            float dt = (float)i_gameTime.ElapsedGameTime.TotalSeconds;

            bool bAccept = false;
            if (m_bSkipInput)
            {
                m_bSkipInput = false;
            }
            else if (m_controller != null)
            {
                bAccept = m_controller.Accept() || m_controller.MouseAccept();
            }

            // While letters are still appearing, accept only completes the page; the next accept
            // turns it.
            if (!PageComplete)
            {
                m_fShownCharacters += dt * DIALOG_CHARACTERS_PER_SECOND;
                if (bAccept)
                {
                    m_fShownCharacters = PageCharacterCount;
                }
                return;
            }

            if (ChoicesShown)
            {
                if (m_controller != null)
                {
                    int move = 0;
                    if (m_controller.JustPressedUp() || m_controller.JustPressedLeft())
                    {
                        move = -1;
                    }
                    else if (m_controller.JustPressedDown() || m_controller.JustPressedRight())
                    {
                        move = 1;
                    }

                    if (move != 0)
                    {
                        // Wraps around in both directions: with 3 choices, moving up from 0 gives
                        // (0 - 1 + 3) % 3 = 2.
                        m_iSelectedChoice = (m_iSelectedChoice + move + m_choices.Count) % m_choices.Count;
                        PlaySound(SoundIDs.MenuMove);
                    }
                }

                // With choices shown, accept confirms the selection instead of turning the page,
                // and auto-advance does not apply.
                if (bAccept)
                {
                    PlaySound(SoundIDs.MenuAccept);
                    Finish(m_iSelectedChoice);
                }
                return;
            }

            if (bAccept)
            {
                NextPage();
            }
            else if (m_fAutoAdvanceTimer > 0.0f)
            {
                // Auto-advance is checked only when no accept was pressed this frame, and only
                // after the page is complete, because the reveal branch returns earlier.
                m_fAutoAdvanceCountdown -= dt;
                if (m_fAutoAdvanceCountdown <= 0.0f)
                {
                    NextPage();
                }
            }
        }

        public void Render()
        {
            if (!m_bShown)
                return;

            Renderer renderer = Renderer.Singleton;
            Vector2 origin = m_vPos + m_vOffset;

            if (m_boxTexture == null && m_sBoxPath != "")
            {
                m_boxTexture = ContextManager.Singleton().LoadContent<Texture2D>(m_sBoxPath);
            }
            if (m_boxTexture != null)
            {
                renderer.DrawTexture(m_boxTexture, Vector2.Zero, Vector2.Zero, origin, m_vSize, Color.White);
            }

            if (m_iPage >= m_pages.Count)
                return;

            List<string> page = m_pages[m_iPage];
            Vector2 textOrigin = origin + m_vTextOffset;
            // Once the dialog has finished, the whole last page is drawn at once.
            int remaining = m_bPlaying ? (int)m_fShownCharacters : int.MaxValue;

            // The revealed count is spread over the lines in order: with lines "Hello" and "there"
            // and 7 characters shown, the first line is drawn whole and the second as "th".
            for (int i = 0; i < page.Count && remaining > 0; ++i)
            {
                string line = page[i];
                string shown = line.Length <= remaining ? line : line.Substring(0, remaining);
                remaining -= shown.Length;

                Vector2 pos = textOrigin + m_vLineOffset * i;
                if (m_bCenterText)
                {
                    // Centering measures the full line, not the revealed prefix, so letters appear
                    // in place instead of the line sliding as it grows; it centers across the box
                    // width and ignores the text offset's X.
                    pos.X = origin.X + (float)Math.Floor((m_vSize.X - renderer.MeasureString(DIALOG_FONT, line).X) * 0.5f);
                }
                DrawText(renderer, pos, shown);
            }

            if (m_bPlaying && ChoicesShown)
            {
                for (int i = 0; i < m_choices.Count; ++i)
                {
                    ChoicePlacement placement = m_choicePlacements[i];
                    // Choices sit on the rows just after the page's last text line.
                    Vector2 pos = textOrigin + m_vLineOffset * (page.Count + placement.Row);
                    pos.X += placement.X;
                    // The selected choice gets the cursor prefix and the others two spaces, so
                    // every entry has the same number of prefix characters.
                    DrawText(renderer, pos, (i == m_iSelectedChoice ? DIALOG_CHOICE_CURSOR : DIALOG_CHOICE_NO_CURSOR) + m_choices[i]);
                }
            }

            // The arrow appears only on a complete page with more to come: either another page, or
            // more text that the caller has announced with WillHaveMoreToAdd.
            if (m_arrow != null && m_bPlaying && PageComplete && !ChoicesShown
                && (m_iPage + 1 < m_pages.Count || m_bWillHaveMoreToAdd))
            {
                m_arrow.SetPosition(m_vArrowPos + m_vOffset);
                m_arrow.Render();
            }
        }
        #endregion

        #region Internal
        private bool PageComplete
        {
            // A page with no characters counts as complete at once.
            get { return m_fShownCharacters >= PageCharacterCount; }
        }

        private int PageCharacterCount
        {
            get
            {
                // Line breaks are not counted, so the reveal moves straight from the end of one
                // line to the start of the next.
                int count = 0;
                if (m_iPage < m_pages.Count)
                {
                    List<string> page = m_pages[m_iPage];
                    for (int i = 0; i < page.Count; ++i)
                    {
                        count += page[i].Length;
                    }
                }
                return count;
            }
        }

        private bool ChoicesShown
        {
            // Choices belong to the last page only, and appear once that page is fully revealed.
            get { return m_choices != null && m_iPage == m_pages.Count - 1 && PageComplete; }
        }

        private void StartPage(int i_iPage)
        {
            m_iPage = i_iPage;
            m_fShownCharacters = 0.0f;
            m_fAutoAdvanceCountdown = m_fAutoAdvanceTimer;
        }

        private void NextPage()
        {
            if (m_iPage + 1 < m_pages.Count)
            {
                // The sound plays when a page turns; finishing the last page is silent here.
                PlaySound(SoundIDs.MenuAccept);
                StartPage(m_iPage + 1);
            }
            else
            {
                Finish(-1);
            }
        }

        private void Finish(int i_iChoice)
        {
            // The callback is copied and all per-text state is cleared before it runs, so a
            // callback that calls Play keeps the new state instead of having it wiped afterwards.
            DialogChoiceCallback callback = m_callback;

            m_callback = null;
            m_choices = null;
            m_bPlaying = false;
            m_bShown = !m_bClearOnDone;

            // may Play() the next text
            if (callback != null)
            {
                callback(i_iChoice);
            }
        }

        private int LinesPerPage
        {
            get
            {
                // A non-positive line step allows one line per page.
                if (m_vLineOffset.Y <= 0.0f)
                    return 1;
                // The rows that fit below the first line's offset: a box 64 high with text offset
                // Y 8 and line step 12 gives (64 - 8) / 12 = 4 lines.
                return Math.Max(1, (int)((m_vSize.Y - m_vTextOffset.Y) / m_vLineOffset.Y));
            }
        }

        private float TextWidth
        {
            get
            {
                // The text offset's X is used as the margin on both sides: a box 200 wide with
                // offset 8 gives 184. A non-positive result disables wrapping.
                float width = m_vSize.X - 2.0f * m_vTextOffset.X;
                return width > 0.0f ? width : float.MaxValue;
            }
        }

        private void Paginate(string i_sText)
        {
            List<string> lines = WrapText(i_sText);
            int linesPerPage = LinesPerPage;

            m_pages.Clear();
            for (int i = 0; i < lines.Count; i += linesPerPage)
            {
                // Cuts the lines into consecutive pages: 10 lines at 4 per page gives pages of 4,
                // 4 and 2.
                m_pages.Add(lines.GetRange(i, Math.Min(linesPerPage, lines.Count - i)));
            }
            if (m_pages.Count == 0)
            {
                // Empty text still produces one empty page, so page index 0 is always valid after
                // Play.
                m_pages.Add(new List<string>());
            }

            // the choices go under the text of the last page: give them room
            if (m_iChoiceRows > 0)
            {
                // With 4 lines per page and one row of choices, room is 3; a full last page of 4
                // lines keeps its first line, and its last 3 move to a new page with the choices
                // under them. At least one text line always stays.
                int room = Math.Max(1, linesPerPage - m_iChoiceRows);
                List<string> last = m_pages[m_pages.Count - 1];
                if (last.Count > room)
                {
                    m_pages.Add(last.GetRange(last.Count - room, room));
                    last.RemoveRange(last.Count - room, room);
                }
            }
        }

        private List<string> WrapText(string i_sText)
        {
            List<string> lines = new List<string>();
            float width = TextWidth;

            // CRLF is normalized first, so each '\n' starts a new line and an empty paragraph
            // becomes a blank line.
            string[] paragraphs = i_sText.Replace("\r\n", "\n").Split('\n');
            foreach (string paragraph in paragraphs)
            {
                string current = "";
                foreach (string word in paragraph.Split(' '))
                {
                    // Skipping empty pieces collapses runs of spaces into a single space.
                    if (word.Length == 0)
                        continue;

                    string candidate = current.Length == 0 ? word : current + " " + word;
                    if (Measure(candidate) <= width)
                    {
                        current = candidate;
                        continue;
                    }

                    if (current.Length > 0)
                    {
                        lines.Add(current);
                    }

                    // a word wider than the box is cut
                    current = word;
                    // Repeatedly splits off the longest prefix that fits, taking at least one
                    // character, so even a box narrower than one letter makes progress.
                    while (current.Length > 1 && Measure(current) > width)
                    {
                        int length = current.Length - 1;
                        while (length > 1 && Measure(current.Substring(0, length)) > width)
                        {
                            --length;
                        }
                        lines.Add(current.Substring(0, length));
                        current = current.Substring(length);
                    }
                }
                lines.Add(current);
            }

            // no empty lines at the end
            while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }

            return lines;
        }

        /// <summary>Places the choices side by side after the text, on as many rows as they need.</summary>
        private void LayoutChoices()
        {
            m_choicePlacements.Clear();
            m_iChoiceRows = 0;

            if (m_choices == null)
                return;

            float width = TextWidth;
            float spacing = Measure(DIALOG_CHOICE_SPACING);
            int row = 0;
            float x = 0.0f;

            for (int i = 0; i < m_choices.Count; ++i)
            {
                float choiceWidth = Measure(DIALOG_CHOICE_CURSOR + m_choices[i]);
                // Testing x > 0 lets a choice wider than the row take a row of its own instead of
                // wrapping forever.
                if (x > 0.0f && x + choiceWidth > width)
                {
                    ++row;
                    x = 0.0f;
                }

                ChoicePlacement placement;
                placement.Row = row;
                placement.X = x;
                m_choicePlacements.Add(placement);

                // Spacing follows every choice, so the next one starts after the cursor prefix,
                // the text and two spaces.
                x += choiceWidth + spacing;
            }

            // Rows are counted from 0, so a single row gives 1.
            m_iChoiceRows = row + 1;
        }

        private float Measure(string i_sText)
        {
            return Renderer.Singleton.MeasureString(DIALOG_FONT, i_sText).X;
        }

        private void DrawText(Renderer i_renderer, Vector2 i_vPos, string i_sText)
        {
            if (i_sText.Length == 0)
                return;

            if (m_vDropShadowOffset != Vector2.Zero)
            {
                // The shadow is drawn first so that the text sits over it.
                i_renderer.DrawText(DIALOG_FONT, i_vPos + m_vDropShadowOffset, i_sText, Color.Black);
            }
            i_renderer.DrawText(DIALOG_FONT, i_vPos, i_sText, m_textColor);
        }

        private void PlaySound(SoundIDs i_sound)
        {
            // The dialog's own Silent flag mutes only its menu sounds; the AudioManager's silent
            // mode is separate.
            if (m_bSilent)
                return;

            AudioManager audio = AudioManager.Singleton;
            if (audio != null)
            {
                audio.PlaySound((int)i_sound);
            }
        }
        #endregion
    }
}
