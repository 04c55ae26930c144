/*
 * Holds the font asset paths and the enum of font slots. MenuBase casts FontType_Menu to int when
 * it calls Renderer.DrawText.
 */
namespace Syriren
{
    public class FontData
    {
        #region Constants

        // FONT FILE
        public static readonly string[] RENDERER_FONT_LIST = new string[]{ "Fonts\\GameFont.spritefont",
                                                                           "Fonts\\OutlineWhiteSettings.xml", 
                                                                           "Fonts\\OutlineBeigeSettings.xml",
                                                                           "Fonts\\DebugFont.spritefont" };

        // Enums
        public enum FontType
        {
            FontType_Game = 0,
            FontType_Menu,
            FontType_Options,
            FontType_Debug,
            /// <summary>
            /// FontType_Count evaluates to 4, which matches the four paths in RENDERER_FONT_LIST,
            /// so new slots must go above it to keep that count right.
            /// </summary>
            FontType_Count,
            /// <summary>
            /// FontType_Default is only an alias for value 0, so it adds no slot and does not
            /// change Count.
            /// </summary>
            FontType_Default = FontType_Game
        }
        #endregion
    }
}
