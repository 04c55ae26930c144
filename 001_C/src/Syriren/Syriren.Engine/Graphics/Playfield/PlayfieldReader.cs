using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// Layout: obj&lt;List&lt;Layer&gt;&gt;; each element is written with a byte reader index naming
    /// TileLayerReader or GameObjectLayer+GameObjectLayerReader. The file's reader table also holds
    /// LayerReader and the ListReader of Layer.
    /// </summary>
    public class PlayfieldReader : ContentTypeReader<Playfield>
    {
        protected override Playfield Read(ContentReader input, Playfield existingInstance)
        {
            Playfield playfield = existingInstance;
            if (playfield == null)
            {
                playfield = new Playfield();
            }

            playfield.LayerList = input.ReadObject<List<Layer>>();
            playfield.InitLayers();

            return playfield;
        }
    }
}
