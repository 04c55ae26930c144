using System;

namespace Syriren.Engine
{
    /// <summary>
    /// [EnumType(typeof(X))]: the enum an int property holds (shown by name in the level editor).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class EnumTypeAttribute : Attribute
    {
        private Type m_enumType;

        public EnumTypeAttribute(Type i_enumType)
        {
            m_enumType = i_enumType;
        }

        public Type EnumType
        {
            get { return m_enumType; }
        }
    }
}
