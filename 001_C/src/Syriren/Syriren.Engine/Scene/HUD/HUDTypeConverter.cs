using System.ComponentModel;

namespace Syriren.Engine.Scene.HUD
{
    /// <summary>
    /// [TypeConverter(typeof(HUDTypeConverter))] on Scene2d.HUDType: used by the level editor's property
    /// grid only.
    /// </summary>
    public class HUDTypeConverter : TypeConverter
    {
    }
}
