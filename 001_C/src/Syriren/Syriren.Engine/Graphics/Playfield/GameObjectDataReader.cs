/*
 * Reads one placed game object from compiled content. If the stored code resolves to a type, the
 * object is created straight from that type; otherwise the code is used as the name of a template
 * to load. Each case is followed by applying the serialized property list to the new object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Syriren.Engine.System.Helper;

namespace Syriren.Engine.Graphics.Playfield
{
    public class GameObjectDataReader : ContentTypeReader<GameObjectLayer.GameObjectData>
    {
        protected override GameObjectLayer.GameObjectData Read(ContentReader input, GameObjectLayer.GameObjectData existingInstance)
        {
            string sTemplateCode = input.ReadString();

            GameObjectLayer.GameObjectData newData = null; ;

            // This is actually a class name.. we can try to spawn it ourself...
            Type type = Helpers.GetType(sTemplateCode);

            if (type != null)
                newData = new GameObjectLayer.GameObjectData(type);
            else
                newData = new GameObjectLayer.GameObjectData(sTemplateCode);

            List<PropertyData> properties = input.ReadObject<List<PropertyData>>();
            newData.m_gameObject.InitProperties(properties);

            return newData;
        }
    }
}
