using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// The map of a scene: its layers in drawing order (tile layers and the one GameObjectLayer).
    /// </summary>
    public class Playfield
    {
        private const string PLAYFIELD_COLLISION_LAYER_NAME = "Collision";
        private static readonly Color PLAYFIELD_TRANSPARENT_LAYER_COLOR = new Color(128, 128, 128, 128);

        private List<Layer> m_layers = new List<Layer>();
        private GameObjectLayer m_gameObjectLayer;
        private TileLayer m_collisionLayer;

        #region Accessors
        public List<Layer> LayerList
        {
            get { return m_layers; }
            set { m_layers = value ?? new List<Layer>(); }
        }

        /// <summary>The layer that holds the scene's game objects.</summary>
        public GameObjectLayer GOLayer
        {
            get { return m_gameObjectLayer; }
        }

        /// <summary>The tile layer whose non-empty tiles are walls.</summary>
        public TileLayer CollisionLayer
        {
            get { return m_collisionLayer; }
        }
        #endregion

        /// <summary>The layer at i_layer in LayerList if it is a TileLayer, else null.</summary>
        public TileLayer GetTileLayer(int i_layer)
        {
            if (i_layer < 0 || i_layer >= m_layers.Count)
            {
                return null;
            }
            return m_layers[i_layer] as TileLayer;
        }

        /// <summary>
        /// Finds GOLayer (the first GameObjectLayer, added when there is none) and CollisionLayer
        /// (the TileLayer flagged IsCollision, else the one named "Collision", else an empty one the
        /// size of the playfield area, so that there always is one).
        /// </summary>
        public void InitLayers()
        {
            m_gameObjectLayer = null;
            m_collisionLayer = null;
            TileLayer namedCollisionLayer = null;

            for (int i = 0; i < m_layers.Count; ++i)
            {
                Layer layer = m_layers[i];

                if (m_gameObjectLayer == null && layer is GameObjectLayer)
                {
                    m_gameObjectLayer = (GameObjectLayer)layer;
                }

                TileLayer tileLayer = layer as TileLayer;
                if (tileLayer != null)
                {
                    if (m_collisionLayer == null && tileLayer.IsCollision)
                    {
                        m_collisionLayer = tileLayer;
                    }
                    if (namedCollisionLayer == null && tileLayer.Name == PLAYFIELD_COLLISION_LAYER_NAME)
                    {
                        namedCollisionLayer = tileLayer;
                    }
                }
            }

            if (m_gameObjectLayer == null)
            {
                m_gameObjectLayer = new GameObjectLayer();
                m_layers.Add(m_gameObjectLayer);
            }

            if (m_collisionLayer == null)
            {
                m_collisionLayer = namedCollisionLayer;
            }

            if (m_collisionLayer == null)
            {
                int tileScale = TileLayer.DEFAULT_TILE_SCALE;
                Vector2 area = Constants.GAME_SCREENSIZE - new Vector2(2 * tileScale, 0);
                area.X -= 4 * tileScale;   // the HUD strip
                m_collisionLayer = new TileLayer((int)(area.X / tileScale), (int)(area.Y / tileScale), tileScale);
                m_collisionLayer.Name = PLAYFIELD_COLLISION_LAYER_NAME;
                m_collisionLayer.IsCollision = true;
                m_collisionLayer.Hidden = true;
            }
        }

        #region Lifecycle
        public void Init()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].Init();
            }
        }

        public void Load()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].Load();
            }
        }

        public void Reset()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].Reset();
            }
        }

        public void Tick(GameTime i_gameTime)
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].Tick(i_gameTime);
            }
        }

        public void PostTick()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].PostTick();
            }
        }

        public void Uninit()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].Uninit();
            }
        }
        #endregion

        #region Render
        /// <summary>
        /// Objects under the playfield, then every layer in order (the GameObjectLayer draws the
        /// objects between BottomMost and TopMost), then the objects over the playfield.
        /// </summary>
        public void Render()
        {
            Render(-1);
        }

        /// <summary>Same as Render(), with every tile layer but i_transparencyLayer drawn half transparent.</summary>
        public void Render(int i_transparencyLayer)
        {
            if (m_gameObjectLayer != null)
            {
                m_gameObjectLayer.Render(PrioritySettings.Priority.UnderPlayfield);
            }

            for (int i = 0; i < m_layers.Count; ++i)
            {
                TileLayer tileLayer = m_layers[i] as TileLayer;
                if (tileLayer != null && i_transparencyLayer >= 0 && i != i_transparencyLayer)
                {
                    tileLayer.Render(PLAYFIELD_TRANSPARENT_LAYER_COLOR);
                }
                else
                {
                    m_layers[i].Render();
                }
            }

            if (m_gameObjectLayer != null)
            {
                m_gameObjectLayer.Render(PrioritySettings.Priority.OverPlayfield);
            }
        }

        public void RenderDebug()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                m_layers[i].RenderDebug();
            }

            if (m_collisionLayer != null && !m_layers.Contains(m_collisionLayer))
            {
                m_collisionLayer.RenderDebug();
            }
        }
        #endregion
    }
}
