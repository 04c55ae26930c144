using Microsoft.Xna.Framework.Content;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// Layout: Layer fields (ReadRawObject&lt;Layer&gt;) · str tileset texture path · int32 TileScale ·
    /// int32 width · int32 height · bool IsCollision · int32[width*height] tile ids, x-major
    /// (x outer loop, y inner). A tile id is the index of the tile in the tileset; below 0 the cell is empty.
    /// In memory Tile.tileId = file id + 1 (0 = empty).
    /// </summary>
    public class TileLayerReader : ContentTypeReader<TileLayer>
    {
        protected override TileLayer Read(ContentReader input, TileLayer existingInstance)
        {
            TileLayer tileLayer = existingInstance;
            if (tileLayer == null)
            {
                tileLayer = new TileLayer();
            }
            input.ReadRawObject<Layer>(tileLayer);

            tileLayer.TilesetPath = input.ReadString();
            tileLayer.TileScale = input.ReadInt32();
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            tileLayer.IsCollision = input.ReadBoolean();

            int[] tileIds = new int[width * height];
            for (int i = 0; i < tileIds.Length; ++i)
            {
                int id = input.ReadInt32();
                tileIds[i] = id < 0 ? 0 : id + 1;
            }
            tileLayer.SetTiles(width, height, tileIds);

            return tileLayer;
        }
    }
}
