namespace Syriren.Game
{
    /// <summary>
    /// Texts of the title screen (MainMenu).
    /// </summary>
    public class BackgroundChat
    {
        /// <summary>
        /// String table ids.
        /// </summary>
        public enum BkgChatStringDef
        {
            BKGCHAT_MAINMENU_OVERWRITE = 323,
            BKGCHAT_MAINMENU_PRESSSTART,
            BKGCHAT_MAINMENU_STARTKEYBOARD,
            BKGCHAT_MAINMENU_DONTSAVE
        }
    }
}
