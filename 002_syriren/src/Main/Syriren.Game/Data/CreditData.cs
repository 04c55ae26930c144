namespace Syriren.Game.Data
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Layout and text of the end credits (EndCredits). Each block of CREDITS_NAMES is shown on its own,
    /// centred under the season picture; the last block is the one Cyrus waits on.
    /// </summary>
    public class CreditData
    {
        public struct CreditLine
        {
            public bool m_bTitle;
            public int m_iName;

            public CreditLine(bool i_bTitle, int i_iName)
            {
                m_bTitle = i_bTitle;
                m_iName = i_iName;
            }
        }

        #region Layout
        // Season pictures (Menu\Credits\*, 192x108) in the upper half of the screen
        public static readonly Vector2 CREDITS_IMAGE_POS = new Vector2(96.0f, 16.0f);
        // Cyrus stands in front of the picture's bottom edge
        public static readonly Vector2 CREDITS_CYRUS_POS = new Vector2(180.0f, 100.0f);
        // First line of a block, centred on x; the next lines go down by CREDITS_OFFSET
        public static readonly Vector2 CREDITS_HEADER_POS = new Vector2(192.0f, 140.0f);
        public static readonly Vector2 CREDITS_OFFSET = new Vector2(0.0f, 14.0f);
        #endregion

        #region Colors
        public static readonly Color CREDITS_TITLE_COLOR = new Color(255, 189, 64);
        public static readonly Color CREDITS_TITLE_COLOR_SHOW = new Color(128, 95, 32);
        public static readonly Color CREDITS_NAME_COLOR = new Color(255, 255, 255);
        public static readonly Color CREDITS_NAME_COLOR_SHOW = new Color(128, 128, 128);
        #endregion

        #region Credits
        public static readonly CreditLine[][] CREDITS_NAMES = new CreditLine[][]
        {
            new CreditLine[] { new CreditLine(true, 350), new CreditLine(false, 351) },
            new CreditLine[] { new CreditLine(true, 352), new CreditLine(false, 353) },
            new CreditLine[] { new CreditLine(true, 354), new CreditLine(false, 355) },
            new CreditLine[] { new CreditLine(true, 356), new CreditLine(false, 357) },
            new CreditLine[] { new CreditLine(true, 358), new CreditLine(false, 359) },
            new CreditLine[] { new CreditLine(true, 360), new CreditLine(false, 361), new CreditLine(false, 362) },
            new CreditLine[] { new CreditLine(true, 363), new CreditLine(false, 364) }
        };
        #endregion
    }
}
