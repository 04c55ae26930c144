/*
 * Provides menu entries that can be hidden, disabled, drawn and hit-tested against the mouse.
 * SelectionItem keeps the shared state and the mouse test, which asks GetSelectionZone for the
 * item's rectangle. The base zone is empty, so a plain SelectionItem is never under the mouse.
 * TextureSelectionItem loads up to three textures, one per state, and draws the one that fits the
 * selected and disabled flags, with its hit rectangle sized from the unselected texture. Both
 * drawing and hit testing place the item at the caller's position plus its own Position2D offset.
 */
using Microsoft.Xna.Framework;
using Syriren.System.Input;

namespace Syriren.Game.Menu.Control
{
    public class SelectionItem
    {
        /// <summary>
        /// Groups three integers, one for each visual state: selected, unselected and disabled.
        /// </summary>
        public struct SelectionInfo
        {
            public int m_iSelected;
            public int m_iUnselected;
            public int m_iDisabled;

            public SelectionInfo(int i_iSelected, int i_iUnselected, int i_iDisabled)
            {
                m_iSelected = i_iSelected;
                m_iUnselected = i_iUnselected;
                m_iDisabled = i_iDisabled;
            }
        };

        /// <summary>
        /// Offset added to the position passed to Render and GetSelectionZone.
        /// </summary>
        private Vector2 m_vPosition = Vector2.Zero;

        private bool m_bHidden;
        private bool m_bDisabled;

        public bool Disabled
        {
            set { m_bDisabled = value; }
            get { return m_bDisabled; }
        }

        public bool Hidden
        {
            set { m_bHidden = value; }
            get { return m_bHidden; }
        }

        public Vector2 Position2D
        {
            set { m_vPosition = value; }
            get { return m_vPosition; }
        }

        public virtual void Tick(bool i_bSelected, GameTime i_gameTime)
        {
        }

        public virtual void Render(Vector2 i_vPos, bool i_bSelected, bool i_bCentered)
        {
        }

        public virtual Rectangle GetSelectionZone(Vector2 i_vPos, bool i_bCentered)
        {
            return Rectangle.Empty;
        }

        /// <summary>
        /// Hidden or disabled items never count as hovered, and the mouse position is truncated to
        /// whole pixels before the containment test.
        /// </summary>
        public bool IsMouseOver(Vector2 i_vPos, bool i_bCentered)
        {
            if (!Hidden && !Disabled)
            {
                Vector2 cPos = InputManager.Singleton.GetMousePosition();

                Rectangle rect = GetSelectionZone(i_vPos, i_bCentered);
                if (rect.Contains((int)cPos.X, (int)cPos.Y))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class TextureSelectionItem : SelectionItem
    {
        private Microsoft.Xna.Framework.Graphics.Texture2D m_selected = null;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_unselected = null;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_disabled = null;

        /// <summary>
        /// Each id is resolved to a content path through LocManager before loading, and -1 leaves
        /// that state without a texture.
        /// </summary>
        public TextureSelectionItem(int i_iPathSelected, int i_iPathUnselected, int i_iPathDisabled)
        {
            if (i_iPathSelected != -1)
                m_selected = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(Engine.System.Localisation.LocManager.Singleton.GetString(i_iPathSelected));

            if (i_iPathUnselected != -1)
                m_unselected = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(Engine.System.Localisation.LocManager.Singleton.GetString(i_iPathUnselected));

            if (i_iPathDisabled != -1)
                m_disabled = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(Engine.System.Localisation.LocManager.Singleton.GetString(i_iPathDisabled));
        }

        /// <summary>
        /// An empty path leaves that state without a texture.
        /// </summary>
        public TextureSelectionItem(string i_sPathSelected, string i_sPathUnselected, string i_sPathDisabled)
        {
            if (i_sPathSelected != "")
                m_selected = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(i_sPathSelected);

            if (i_sPathUnselected != "")
                m_unselected = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(i_sPathUnselected);

            if (i_sPathDisabled != "")
                m_disabled = Engine.Context.ContextManager.Singleton().LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(i_sPathDisabled);
        }

        /// <summary>
        /// A disabled item shows the disabled texture even when selected, and if the texture for
        /// the current state is null nothing is drawn.
        /// </summary>
        public override void Render(Vector2 i_vPos, bool i_bSelected, bool i_bCentered)
        {
            base.Render(i_vPos, i_bSelected, i_bCentered);
            if (!Hidden)
            {
                Vector2 pos = i_vPos + Position2D;

                Syriren.Engine.Graphics.Renderer renderer = Syriren.Engine.Graphics.Renderer.Singleton;

                Microsoft.Xna.Framework.Graphics.Texture2D texture = null;

                if (Disabled)
                {
                    texture = m_disabled;
                }
                else
                {
                    texture = i_bSelected ? m_selected : m_unselected;
                }

                if (texture != null)
                {
                    Vector2 center = Vector2.Zero;

                    // The centre comes from the selected texture's bounds whichever texture is
                    // drawn, so centred rendering needs m_selected loaded. Example: a 64×32
                    // selected texture gives a centre of (32, 16).
                    if (i_bCentered)
                    {
                        Rectangle rect = m_selected.Bounds;
                        center = new Vector2(rect.Center.X, m_selected.Bounds.Center.Y);
                    }

                    renderer.DrawTexture(texture,
                                         Vector2.Zero,
                                         Vector2.Zero,
                                         pos,
                                         Vector2.Zero,
                                         0.0f,
                                         center,
                                         Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                                         Color.White,
                                         1.0f);
                }
            }
        }

        /// <summary>
        /// Without an unselected texture the zone stays Rectangle.Empty and the item cannot be
        /// hovered. The size comes from the unselected texture, while centring shifts the rectangle
        /// by the selected texture's centre. For example, position (100, 50), Position2D (10, 0)
        /// and a 64×32 selected texture give a top-left corner of (78, 34).
        /// </summary>
        public override Rectangle GetSelectionZone(Vector2 i_vPos, bool i_bCentered)
        {
            Rectangle rect = Rectangle.Empty;

            if (m_unselected != null)
            {
                Vector2 center = Vector2.Zero;

                if (i_bCentered)
                {
                    Rectangle r = m_selected.Bounds;
                    center = new Vector2(r.Center.X, m_selected.Bounds.Center.Y);
                }

                rect = new Rectangle((int)(i_vPos.X + Position2D.X - center.X),
                                     (int)(i_vPos.Y + Position2D.Y - center.Y),
                                     m_unselected.Width,
                                     m_unselected.Height);
            }

            return rect;
        }
    }
}
