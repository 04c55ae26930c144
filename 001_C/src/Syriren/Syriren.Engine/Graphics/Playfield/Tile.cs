namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// One cell of a TileLayer. tileId 0 is an empty cell; otherwise tileId - 1 is the index of
    /// the tile in the layer's tileset (row-major). On the collision layer any tileId above 0 blocks.
    /// </summary>
    public class Tile
    {
        public int tileId;

        public Tile()
        {
        }

        public Tile(int i_tileId)
        {
            tileId = i_tileId;
        }
    }
}
