using System.ComponentModel;

namespace Syriren.Engine
{
    /// <summary>
    /// [TypeConverter(typeof(EnumTypeConverter))] on int properties that hold an [EnumType] value:
    /// used by the level editor's property grid only.
    /// </summary>
    public class EnumTypeConverter : TypeConverter
    {
    }
}
