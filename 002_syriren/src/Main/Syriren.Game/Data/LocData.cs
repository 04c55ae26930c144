namespace Syriren.Game.Data
{
    /// <summary>
    /// The string tables the game ships with. LocManager loads "Global\Loc\<name>"; the order is the
    /// order of the language choices on the settings page (English, Français).
    /// </summary>
    public class LocData
    {
        public static readonly string[] LANGUAGES = new string[] { "English", "French" };
    }
}
