using Microsoft.Xna.Framework;

namespace Syriren.Engine.Context
{
    /// <summary>
    /// A screen run by the ContextManager (menus, levels). On entry the manager calls Init then Load;
    /// Tick and Render every frame while it is on top; LoseFocus / RegainFocus when another context is
    /// pushed over it and popped; Uninit when it is closed.
    /// </summary>
    public class Context
    {
        public Context()
        {
        }

        /// <summary>
        /// Colour the screen is cleared to before the context draws.
        /// </summary>
        public virtual Color ClearColor
        {
            get { return Color.Black; }
        }

        public virtual void Init()
        {
        }

        public virtual void Load()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void Tick(GameTime i_gameTime)
        {
        }

        public virtual void Uninit()
        {
        }

        public virtual void RegainFocus()
        {
        }

        public virtual void LoseFocus()
        {
        }

        public virtual void Render()
        {
        }

        /// <summary>
        /// Drawn after the drapes (over them).
        /// </summary>
        public virtual void RenderOverDrapes()
        {
        }
    }
}
