/*
 * Shows one leaderboard at a time with its top ten entries. Init selects board 0 and asks for its
 * entries, and Render draws the board's title, the column headers, and then a loading message, a
 * no-scores message or the rows. Keys and mouse clicks on the arrows both go through ChangeBoard.
 * ChangeBoard wraps the board index, plays an arrow's pressed animation, and asks for the new
 * board's entries. Tick returns each arrow to idle when its pressed animation ends, and the mouse
 * cursor is shown from Init until Uninit.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Data;
using Syriren.System.Input;

namespace Syriren.Game.Menu
{
    /// <summary>
    /// Rankings: one leaderboard at a time (best score of worlds 1 to 5, then the total game score) with the
    /// rank, name and score of its best entries. Left/Right (or the arrows) change the board, Cancel goes
    /// back to the main menu.
    /// </summary>
    public class LeaderboardMenu : MenuBase
    {
        private const string LEADERBOARDMENU_BACKGROUND = @"Menu\menubg_book";
        private const string LEADERBOARDMENU_ARROWLEFT = @"2d\Animations\Menus\Settings\ArrowLeft\Arrowleft";
        private const string LEADERBOARDMENU_ARROWRIGHT = @"2d\Animations\Menus\Settings\ArrowRight\Arrowright";
        /// <summary>
        /// Sets both how many ranks are requested (1 to 10) and the most rows Render draws.
        /// </summary>
        private const int LEADERBOARDMENU_NB_ENTRIES = 10;

        // Arrow animations: 2 idle, 3 pressed (as the settings arrows)
        private const int LEADERBOARDMENU_ARROW_IDLE = 2;
        private const int LEADERBOARDMENU_ARROW_PRESSED = 3;

        // String ids
        private const int LEADERBOARDMENU_RANK = 380;
        private const int LEADERBOARDMENU_NAME = 381;
        private const int LEADERBOARDMENU_SCORE = 382;
        private const int LEADERBOARDMENU_NO_SCORES = 383;
        private const int LEADERBOARDMENU_LOADING = 194;

        private static readonly Vector2 LEADERBOARDMENU_TITLE_POS = new Vector2(192f, 21f);
        private static readonly Vector2 LEADERBOARDMENU_ARROWLEFT_POS = new Vector2(92f, 22f);
        private static readonly Vector2 LEADERBOARDMENU_ARROWRIGHT_POS = new Vector2(284f, 22f);
        /// <summary>
        /// Only the Y of these two positions is used; each column takes its X from the constants
        /// below. Row i is drawn at y = 56 + 12i, so the tenth row sits at 164.
        /// </summary>
        private static readonly Vector2 LEADERBOARDMENU_HEADER_POS = new Vector2(0f, 42f);
        private static readonly Vector2 LEADERBOARDMENU_ENTRY_POS = new Vector2(0f, 56f);
        private static readonly Vector2 LEADERBOARDMENU_ENTRY_OFFSET = new Vector2(0f, 12f);
        /// <summary>
        /// Rank text is right-aligned to end at x = 72, names start at x = 80, and scores are
        /// right-aligned to end at x = 312.
        /// </summary>
        private const float LEADERBOARDMENU_RANK_X = 72f;
        private const float LEADERBOARDMENU_NAME_X = 80f;
        private const float LEADERBOARDMENU_SCORE_X = 312f;
        private static readonly Vector2 LEADERBOARDMENU_MESSAGE_POS = new Vector2(192f, 100f);

        private static readonly Color LEADERBOARDMENU_HEADER_COLOR = new Color(128, 32, 32);
        private static readonly Color LEADERBOARDMENU_ENTRY_COLOR = Color.Black;
        private static readonly Color LEADERBOARDMENU_PLAYER_COLOR = new Color(32, 64, 160);

        /// <summary>
        /// Indexes both LeaderboardManagerBase.Leaderboards and LeaderboardData.LEADERBOARDINFO,
        /// and ChangeBoard keeps it in [0, board count).
        /// </summary>
        private int m_iCurrentBoard;
        private AnimatedObject2d m_leftArrow = new AnimatedObject2d();
        private AnimatedObject2d m_rightArrow = new AnimatedObject2d();

        public LeaderboardMenu() : base(Buttons.B, LEADERBOARDMENU_BACKGROUND)
        {
        }

        public override void Init()
        {
            base.Init();

            m_leftArrow.AnimationSetPath = LEADERBOARDMENU_ARROWLEFT;
            m_leftArrow.SetPosition(LEADERBOARDMENU_ARROWLEFT_POS);
            m_leftArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_IDLE;

            m_rightArrow.AnimationSetPath = LEADERBOARDMENU_ARROWRIGHT;
            m_rightArrow.SetPosition(LEADERBOARDMENU_ARROWRIGHT_POS);
            m_rightArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_IDLE;

            m_iCurrentBoard = 0;
            // Ranks 1 to 10 of board 0 are requested, and Render shows the loading text until the
            // board reports EntriesReady.
            CurrentBoard.RequestEntries(1, LEADERBOARDMENU_NB_ENTRIES);

            // The cursor is made visible so the arrows can be clicked, because Tick ignores clicks
            // while it is hidden; Uninit hides it again.
            Renderer.Singleton.IsMouseVisible = true;
        }

        public override void Uninit()
        {
            base.Uninit();
            Renderer.Singleton.IsMouseVisible = false;
        }

        /// <summary>
        /// Render looks up the title in LEADERBOARDINFO with the same index, so the manager must
        /// not hold more boards than that array has entries.
        /// </summary>
        private LeaderboardBase CurrentBoard
        {
            get { return LeaderboardManagerBase.Singleton.Leaderboards[m_iCurrentBoard]; }
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            m_leftArrow.Tick(i_gameTime);
            // The pressed animation plays once; without this reset, the arrow would stay on the
            // last pressed frame instead of going back to idle.
            if (m_leftArrow.Finished && m_leftArrow.CurrentAnimation == LEADERBOARDMENU_ARROW_PRESSED)
            {
                m_leftArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_IDLE;
            }

            m_rightArrow.Tick(i_gameTime);
            if (m_rightArrow.Finished && m_rightArrow.CurrentAnimation == LEADERBOARDMENU_ARROW_PRESSED)
            {
                m_rightArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_IDLE;
            }

            // A click counts when the left button is released inside an arrow's current frame
            // rectangle. The left arrow is tested first, so if the two rectangles overlapped, only
            // the left one would act.
            if (Renderer.Singleton.IsMouseVisible && InputManager.Singleton.IsMouseLeftJustReleased())
            {
                Vector2 l_mousePos = InputManager.Singleton.GetMousePosition();
                if (m_leftArrow.GetCurrentFrameRect().Contains((int)l_mousePos.X, (int)l_mousePos.Y))
                {
                    ChangeBoard(-1);
                }
                else if (m_rightArrow.GetCurrentFrameRect().Contains((int)l_mousePos.X, (int)l_mousePos.Y))
                {
                    ChangeBoard(1);
                }
            }
        }

        public override void Render()
        {
            base.Render();

            Renderer l_renderer = Renderer.Singleton;
            int l_iMenuFont = (int)FontData.FontType.FontType_Menu;
            int l_iFont = (int)FontData.FontType.FontType_Game;

            // The board's title string comes from LeaderboardData's name id at the current board
            // index.
            l_renderer.DrawTextAligned(l_iMenuFont, LEADERBOARDMENU_TITLE_POS, LocManager.Singleton.GetString(LeaderboardData.LEADERBOARDINFO[m_iCurrentBoard].m_iName), Color.White, Renderer.Alignement.Center);
            m_leftArrow.Render();
            m_rightArrow.Render();

            Vector2 l_pos = LEADERBOARDMENU_HEADER_POS;
            l_renderer.DrawTextAligned(l_iFont, new Vector2(LEADERBOARDMENU_RANK_X, l_pos.Y), LocManager.Singleton.GetString(LEADERBOARDMENU_RANK), LEADERBOARDMENU_HEADER_COLOR, Renderer.Alignement.Right);
            l_renderer.DrawText(l_iFont, new Vector2(LEADERBOARDMENU_NAME_X, l_pos.Y), LocManager.Singleton.GetString(LEADERBOARDMENU_NAME), LEADERBOARDMENU_HEADER_COLOR);
            l_renderer.DrawTextAligned(l_iFont, new Vector2(LEADERBOARDMENU_SCORE_X, l_pos.Y), LocManager.Singleton.GetString(LEADERBOARDMENU_SCORE), LEADERBOARDMENU_HEADER_COLOR, Renderer.Alignement.Right);

            LeaderboardBase l_board = CurrentBoard;
            // Returning early means no rows are drawn until the requested entries have arrived.
            if (l_board.EntriesReady == false)
            {
                l_renderer.DrawTextAligned(l_iFont, LEADERBOARDMENU_MESSAGE_POS, LocManager.Singleton.GetString(LEADERBOARDMENU_LOADING), LEADERBOARDMENU_ENTRY_COLOR, Renderer.Alignement.Center);
                return;
            }

            // Clamps to ten rows even if the board returns more entries; when it returns none, a
            // message is drawn instead.
            int l_iCount = global::System.Math.Min(l_board.Entries.Count, LEADERBOARDMENU_NB_ENTRIES);
            if (l_iCount == 0)
            {
                l_renderer.DrawTextAligned(l_iFont, LEADERBOARDMENU_MESSAGE_POS, LocManager.Singleton.GetString(LEADERBOARDMENU_NO_SCORES), LEADERBOARDMENU_ENTRY_COLOR, Renderer.Alignement.Center);
                return;
            }

            string l_sUsername = LeaderboardManagerBase.Singleton.Username;
            l_pos = LEADERBOARDMENU_ENTRY_POS;
            for (int i = 0; i < l_iCount; i++)
            {
                LeaderboardEntry l_entry = l_board.Entries[i];
                string l_sName = l_entry.m_sName;
                // An exact string match with the manager's Username marks the player's own rows.
                Color l_color = (l_sName == l_sUsername) ? LEADERBOARDMENU_PLAYER_COLOR : LEADERBOARDMENU_ENTRY_COLOR;

                // A rank of 1 is drawn as "1.".
                l_renderer.DrawTextAligned(l_iFont, new Vector2(LEADERBOARDMENU_RANK_X, l_pos.Y), l_entry.m_iRank.ToString() + ".", l_color, Renderer.Alignement.Right);
                l_renderer.DrawText(l_iFont, new Vector2(LEADERBOARDMENU_NAME_X, l_pos.Y), l_sName, l_color);
                l_renderer.DrawTextAligned(l_iFont, new Vector2(LEADERBOARDMENU_SCORE_X, l_pos.Y), l_entry.m_iScore.ToString(), l_color, Renderer.Alignement.Right);
                l_pos += LEADERBOARDMENU_ENTRY_OFFSET;
            }
        }

        /// <summary>
        /// Key presses and arrow clicks share ChangeBoard, so both give the same wrap, sound and
        /// request.
        /// </summary>
        protected override void PressedLeft()
        {
            base.PressedLeft();
            ChangeBoard(-1);
        }

        protected override void PressedRight()
        {
            base.PressedRight();
            ChangeBoard(1);
        }

        protected override void Cancel()
        {
            base.Cancel();

            AudioManager.Singleton.PlaySound((int)SoundIDs.MenuBack);
            // The return to the main menu is requested first, and the static MainMenu flag is set
            // right after it.
            ContextManager.Singleton().SwitchToContext(typeof(MainMenu).AssemblyQualifiedName, 1.0, Color.Black);
            MainMenu.GoStraightToMainMenu = true;
        }

        private void ChangeBoard(int i_iDirection)
        {
            int l_iNbBoards = LeaderboardManagerBase.Singleton.Leaderboards.Count;

            // The board count is added before the modulo because C# % keeps the sign of a negative
            // left operand. With 6 boards, going left from 0 gives (0 - 1 + 6) % 6 = 5, and going
            // right from 5 gives 6 % 6 = 0.
            m_iCurrentBoard = (m_iCurrentBoard + i_iDirection + l_iNbBoards) % l_iNbBoards;
            if (i_iDirection < 0)
            {
                m_leftArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_PRESSED;
            }
            else
            {
                m_rightArrow.CurrentAnimation = LEADERBOARDMENU_ARROW_PRESSED;
            }

            AudioManager.Singleton.PlaySound((int)SoundIDs.MenuMove);
            // Entries are requested again on every switch, including for a board shown before, so
            // Render falls back to the loading text until the new request reports EntriesReady.
            CurrentBoard.RequestEntries(1, LEADERBOARDMENU_NB_ENTRIES);
        }
    }
}
