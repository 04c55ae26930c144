using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Syriren.Engine.Context;
using Syriren.Engine.Scene;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// A grid of tiles drawn from a tileset texture. TileMap is indexed [x][y]; tile coordinates
    /// convert to pixels with TileScale (pixels per tile). The layer flagged IsCollision is the
    /// playfield's CollisionLayer: its non-empty tiles are walls.
    /// </summary>
    public class TileLayer : Layer
    {
        public const int DEFAULT_TILE_SCALE = 16;

        private static readonly Color TILELAYER_DEBUG_COLOR = new Color(128, 0, 0, 128);

        private string m_sTilesetPath = "";
        private Texture2D m_tileset;
        private int m_iTileScale = DEFAULT_TILE_SCALE;
        private int m_iWidth;
        private int m_iHeight;
        private bool m_bIsCollision;
        private Tile[][] m_tileMap = new Tile[0][];

        public TileLayer()
        {
        }

        public TileLayer(int i_iWidth, int i_iHeight, int i_iTileScale)
        {
            m_iTileScale = i_iTileScale;
            SetTiles(i_iWidth, i_iHeight, null);
        }

        #region Accessors
        /// <summary>Size of the layer in tiles.</summary>
        public Vector2 Size
        {
            get { return new Vector2(m_iWidth, m_iHeight); }
        }

        /// <summary>Pixels per tile.</summary>
        public int TileScale
        {
            get { return m_iTileScale; }
            set { m_iTileScale = Math.Max(1, value); }
        }

        public bool IsCollision
        {
            get { return m_bIsCollision; }
            set { m_bIsCollision = value; }
        }

        public Tile[][] TileMap
        {
            get { return m_tileMap; }
        }

        public string TilesetPath
        {
            get { return m_sTilesetPath; }
            set
            {
                m_sTilesetPath = value ?? "";
                m_tileset = null;
            }
        }

        /// <summary>The tileset texture, loaded on first use (so a playfield reads without a GraphicsDevice).</summary>
        public Texture2D Tileset
        {
            get
            {
                if (m_tileset == null && m_sTilesetPath != "")
                {
                    m_tileset = ContextManager.Singleton().LoadContent<Texture2D>(m_sTilesetPath);
                }
                return m_tileset;
            }
        }
        #endregion

        /// <summary>
        /// Fills the map. i_tileIds holds tileIds (0 = empty), x-major: index = x * height + y.
        /// A null array gives an empty map.
        /// </summary>
        public void SetTiles(int i_iWidth, int i_iHeight, int[] i_tileIds)
        {
            m_iWidth = Math.Max(0, i_iWidth);
            m_iHeight = Math.Max(0, i_iHeight);

            m_tileMap = new Tile[m_iWidth][];
            for (int x = 0; x < m_iWidth; ++x)
            {
                m_tileMap[x] = new Tile[m_iHeight];
                for (int y = 0; y < m_iHeight; ++y)
                {
                    int id = i_tileIds != null ? i_tileIds[x * m_iHeight + y] : 0;
                    m_tileMap[x][y] = new Tile(id);
                }
            }
        }

        #region Coordinates
        /// <summary>Pixel position to the tile that contains it (not clamped).</summary>
        public Vector2 ConvertCoordToTile(Vector2 i_vCoord)
        {
            return new Vector2((float)Math.Floor(i_vCoord.X / m_iTileScale), (float)Math.Floor(i_vCoord.Y / m_iTileScale));
        }

        /// <summary>Tile to the pixel position of its centre.</summary>
        public Vector2 ConvertTileToCoord(Vector2 i_vTile)
        {
            return i_vTile * m_iTileScale + new Vector2(m_iTileScale * 0.5f);
        }

        /// <summary>Clamps a tile position into the map.</summary>
        public Vector2 ClampTilePosition(Vector2 i_vTile)
        {
            return new Vector2(MathHelper.Clamp(i_vTile.X, 0, Math.Max(0, m_iWidth - 1)),
                               MathHelper.Clamp(i_vTile.Y, 0, Math.Max(0, m_iHeight - 1)));
        }

        /// <summary>The tile under a pixel position, or null outside the map.</summary>
        public Tile GetTileAtPosition(Vector2 i_vCoord)
        {
            Vector2 tile = ConvertCoordToTile(i_vCoord);
            int x = (int)tile.X;
            int y = (int)tile.Y;

            if (x < 0 || y < 0 || x >= m_iWidth || y >= m_iHeight)
            {
                return null;
            }
            return m_tileMap[x][y];
        }
        #endregion

        #region Render
        public override void Render()
        {
            base.Render();
            Render(Color.White);
        }

        /// <summary>Draws the visible tiles tinted with i_color (Playfield dims the other layers with it).</summary>
        public void Render(Color i_color)
        {
            if (Hidden)
                return;

            Texture2D tileset = Tileset;
            if (tileset == null)
                return;

            int columns = tileset.Width / m_iTileScale;
            if (columns <= 0)
                return;

            int x0, y0, x1, y1;
            GetVisibleTiles(out x0, out y0, out x1, out y1);

            Renderer renderer = Renderer.Singleton;
            Vector2 tileSize = new Vector2(m_iTileScale, m_iTileScale);

            for (int x = x0; x <= x1; ++x)
            {
                for (int y = y0; y <= y1; ++y)
                {
                    int index = m_tileMap[x][y].tileId - 1;
                    if (index < 0)
                        continue;

                    Vector2 src = new Vector2((index % columns) * m_iTileScale, (index / columns) * m_iTileScale);
                    renderer.DrawTexture(tileset, src, tileSize, new Vector2(x * m_iTileScale, y * m_iTileScale), tileSize, i_color);
                }
            }
        }

        public override void RenderDebug()
        {
            base.RenderDebug();

            if (!m_bIsCollision)
                return;

            Vector2 camera = Vector2.Zero;
            if (Scene2d.Active != null && Scene2d.Active.GameCamera != null)
            {
                camera = Scene2d.Active.GameCamera.Position2D;
            }

            int x0, y0, x1, y1;
            GetVisibleTiles(out x0, out y0, out x1, out y1);

            Renderer renderer = Renderer.Singleton;
            for (int x = x0; x <= x1; ++x)
            {
                for (int y = y0; y <= y1; ++y)
                {
                    if (m_tileMap[x][y].tileId > 0)
                    {
                        renderer.DrawBox(new Rectangle((int)(x * m_iTileScale - camera.X), (int)(y * m_iTileScale - camera.Y), m_iTileScale, m_iTileScale), TILELAYER_DEBUG_COLOR);
                    }
                }
            }
        }

        /// <summary>The range of tiles the camera shows (the whole map without a camera).</summary>
        private void GetVisibleTiles(out int o_x0, out int o_y0, out int o_x1, out int o_y1)
        {
            o_x0 = 0;
            o_y0 = 0;
            o_x1 = m_iWidth - 1;
            o_y1 = m_iHeight - 1;

            Scene2d scene = Scene2d.Active;
            if (scene != null && scene.GameCamera != null)
            {
                Vector2 camera = scene.GameCamera.Position2D;
                o_x0 = Math.Max(o_x0, (int)Math.Floor(camera.X / m_iTileScale));
                o_y0 = Math.Max(o_y0, (int)Math.Floor(camera.Y / m_iTileScale));
                o_x1 = Math.Min(o_x1, (int)Math.Ceiling((camera.X + Constants.GAME_SCREENSIZE.X) / m_iTileScale));
                o_y1 = Math.Min(o_y1, (int)Math.Ceiling((camera.Y + Constants.GAME_SCREENSIZE.Y) / m_iTileScale));
            }
        }
        #endregion
    }
}
