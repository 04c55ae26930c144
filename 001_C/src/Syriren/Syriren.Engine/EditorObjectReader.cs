/*
 * Content pipeline readers that rebuild editor-placed game objects from compiled content. The
 * object's type name is read first and resolved to a type, and an instance is created by
 * reflection. Then a list of name/value property pairs is read and handed to the instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Syriren.Engine;
using Syriren.Engine.System.Helper;



namespace Syriren.Engine
{
    /// <summary>
    /// One named property value as read from content; PropertyValue holds whatever object the
    /// content reader produced for it.
    /// </summary>
    public struct PropertyData
    {
        public string Name;
        public object PropertyValue;

        public PropertyData(string _name, object _value)
        {
            Name        = _name;
            PropertyValue       = _value;
        }
    }

    public class EditorObjectReader : ContentTypeReader<GameObject2d>
    {
        protected override GameObject2d Read(ContentReader input, GameObject2d existingInstance)
        {
            string type = input.ReadString();
            global::System.Type classtype = Helpers.GetType(type);
            // Activator needs a public parameterless constructor on the resolved type, and the
            // cast requires that type to be a GameObject2d.
            GameObject2d instance = (GameObject2d)global::System.Activator.CreateInstance(classtype);

            instance.ClassName = type;
            List<PropertyData> properties = input.ReadObject<List<PropertyData>>();
            
            // Properties are applied before Filename and ObjectType are set, so InitProperties
            // cannot rely on those two.
            instance.InitProperties(properties);
            instance.Filename = input.AssetName;

            instance.ObjectType = type;
           
            return (instance);
        }
    }
}
