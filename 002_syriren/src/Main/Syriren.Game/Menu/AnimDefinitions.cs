namespace Syriren.Game.Menu
{
    /// <summary>
    /// Animation indexes of the main menu animation sets (title, menu items, difficulty):
    /// the same layout as the settings controls (0 appear, 1 disappear, 2 idle, 3 selected).
    /// </summary>
    public enum AnimDefinitions
    {
        BEGIN = 0,
        END = 1,
        IDLE = 2
    }
}
