using System.Collections.Generic;
using Syriren.Engine.Graphics.Font;

namespace Syriren.Engine.Graphics
{
    /// <summary>
    /// The fonts of the game, by index in the font list given to LoadFonts.
    /// </summary>
    public class FontManager
    {
        private const string FONTMANAGER_GAMEFONT_EXTENSION = ".xml";

        private List<FontInfo> m_fonts = new List<FontInfo>();

        /// <summary>
        /// Each entry is an asset path with an extension: ".xml" is one of the engine's GameFonts,
        /// anything else (".spritefont") a MonoGame SpriteFont. The asset name is the path without extension.
        /// </summary>
        public void LoadFonts(string[] i_fonts)
        {
            m_fonts.Clear();

            foreach (string sFont in i_fonts)
            {
                string sAsset = sFont;
                string sExtension = "";
                int iDot = sFont.LastIndexOf('.');

                if (iDot > sFont.LastIndexOf('\\') && iDot > sFont.LastIndexOf('/'))
                {
                    sAsset = sFont.Substring(0, iDot);
                    sExtension = sFont.Substring(iDot).ToLowerInvariant();
                }

                FontInfo font;
                if (sExtension == FONTMANAGER_GAMEFONT_EXTENSION)
                    font = new GameFontInfo();
                else
                    font = new SpriteFontInfo();

                font.Load(sAsset);
                m_fonts.Add(font);
            }
        }

        public FontInfo GetFontInfo(int i_iFont)
        {
            if (i_iFont < 0 || i_iFont >= m_fonts.Count)
                return null;

            return m_fonts[i_iFont];
        }
    }
}
