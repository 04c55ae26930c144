/*
 * Content reader for one property pair: a name string followed by a value whose type is resolved
 * by the content reader's registered type readers.
 */
using Microsoft.Xna.Framework.Content;
using Syriren.Engine;


namespace Syriren.Engine
{
    public class PropertyDataReader : ContentTypeReader<PropertyData>
    {
        protected override PropertyData Read(ContentReader input, PropertyData existingInstance)
        {
            PropertyData data = new PropertyData();
            data.Name           = input.ReadString();
            data.PropertyValue  = input.ReadObject<object>();

            return (data);
        }
    }
}
