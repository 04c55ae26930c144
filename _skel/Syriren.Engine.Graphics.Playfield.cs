using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Graphics.Playfield
{
    public class Layer
    {
        public bool Hidden { get; set; }
        public virtual void Init() { }
        public virtual void Load() { }
        public virtual void Uninit() { }
        public virtual void Tick(GameTime i_gameTime) { }
        public virtual void PostTick() { }
        public virtual void Render() { }
        public virtual void RenderDebug() { }
        public virtual void RenderEditor() { }
        public virtual void Reset() { }
    }

    public class Tile
    {
        public int tileId;
    }

    public class TileLayer : Layer
    {
        public Vector2 Size { get { return Vector2.Zero; } }
        public int TileScale { get { return 16; } }
        public Tile[][] TileMap { get { return null; } }
        public Vector2 ConvertTileToCoord(Vector2 i_vTile) { return Vector2.Zero; }
        public Vector2 ConvertCoordToTile(Vector2 i_vCoord) { return Vector2.Zero; }
        public Vector2 ClampTilePosition(Vector2 i_vTile) { return Vector2.Zero; }
        public Tile GetTileAtPosition(Vector2 i_vCoord) { return null; }
    }

    public class Playfield
    {
        public GameObjectLayer GOLayer { get { return null; } }
        public TileLayer CollisionLayer { get { return null; } }
        public List<Layer> LayerList { get { return null; } }
        public TileLayer GetTileLayer(int i_layer) { return null; }
        public void InitLayers() { }
        public void Init() { }
        public void Load() { }
        public void Reset() { }
        public void Tick(GameTime i_gameTime) { }
        public void PostTick() { }
        public void Uninit() { }
        public void Render() { }
        public void Render(int i_transparencyLayer) { }
        public void RenderDebug() { }
    }
}
