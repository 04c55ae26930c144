using System;

namespace Syriren.Engine
{
    /// <summary>
    /// Marks a GameObject2d property as data: class scope (kept in the template, copied to every object
    /// made from it) or instance scope (set per object by the scene).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GameObjectAttributes : Attribute
    {
        /// <summary>
        /// Flags with distinct bits, so one property can carry both scopes as PS_Class |
        /// PS_Instance (value 3).
        /// </summary>
        [Flags]
        public enum PropertyScope
        {
            PS_Class = 1,
            PS_Instance = 2,
        }

        private PropertyScope m_scope;

        public GameObjectAttributes(PropertyScope i_scope)
        {
            m_scope = i_scope;
        }

        public PropertyScope Scope
        {
            get { return m_scope; }
        }
    }
}
