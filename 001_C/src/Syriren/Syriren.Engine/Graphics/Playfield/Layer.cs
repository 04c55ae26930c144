/*
 * Holds the name and hidden flag that every playfield layer shares, plus empty virtual lifecycle
 * hooks that Playfield calls on each layer in list order; derived layers override only the hooks
 * they need.
 */
using Microsoft.Xna.Framework;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// One layer of a Playfield (tiles, game objects). Base of TileLayer and GameObjectLayer.
    /// </summary>
    public class Layer
    {
        private string m_sName = "";
        private bool m_bHidden;

        public string Name
        {
            get { return m_sName; }
            // A null name is stored as "", so name checks such as the "Collision" lookup never see
            // null.
            set { m_sName = value ?? ""; }
        }

        public bool Hidden
        {
            get { return m_bHidden; }
            set { m_bHidden = value; }
        }

        public virtual void Init() { }
        public virtual void Load() { }
        public virtual void Reset() { }
        public virtual void Tick(GameTime i_gameTime) { }
        public virtual void PostTick() { }
        public virtual void Render() { }
        public virtual void RenderDebug() { }
        public virtual void RenderEditor() { }
        public virtual void Uninit() { }
    }
}
