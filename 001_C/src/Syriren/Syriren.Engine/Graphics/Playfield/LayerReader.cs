using Microsoft.Xna.Framework.Content;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// Reads the fields every layer has: str Name, bool Hidden.
    /// The derived readers call it through ReadRawObject&lt;Layer&gt;(existingInstance).
    /// </summary>
    public class LayerReader : ContentTypeReader<Layer>
    {
        protected override Layer Read(ContentReader input, Layer existingInstance)
        {
            Layer layer = existingInstance;
            if (layer == null)
            {
                layer = new Layer();
            }

            layer.Name = input.ReadString();
            layer.Hidden = input.ReadBoolean();

            return layer;
        }
    }
}
