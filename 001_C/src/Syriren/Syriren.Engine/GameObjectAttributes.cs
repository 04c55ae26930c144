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
        /// Each file spells the two scopes its own way: all the spellings are aliases of PS_Class and
        /// PS_Instance (Editor and SaveFile are class scope; Pickup writes Editor | SaveFile).
        /// </summary>
        [Flags]
        public enum PropertyScope
        {
            PS_Class = 1,
            PS_Instance = 2,

            // class scope
            Class = PS_Class, CLASS = PS_Class, CLASS_ONLY = PS_Class, ClassBased = PS_Class, TEMPLATE = PS_Class,
            GLOBAL = PS_Class, ObjectProperty = PS_Class, Editor = PS_Class, SaveFile = PS_Class,

            // instance scope
            Instance = PS_Instance, INSTANCE = PS_Instance, INSTANCE_ONLY = PS_Instance, InstanceBased = PS_Instance,
            OBJECT_SPECIFIC = PS_Instance,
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
