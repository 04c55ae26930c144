using Microsoft.Xna.Framework;
using Syriren.Engine.Graphics.Animations;

namespace Syriren.Game.Menu.Control
{
    /// <summary>
    /// A menu item drawn by an animation set: one animation while selected, one while unselected and one
    /// while disabled. While StayOnAnim is set the item plays whatever animation its menu put on the
    /// Animator (appear / disappear transitions) instead.
    /// </summary>
    public class AnimatedSelectionItem : SelectionItem
    {
        private AnimatedObject2d m_animator = new AnimatedObject2d();
        private SelectionInfo m_animations;
        private bool m_bStayOnAnim;
        private int m_iShownAnimation = -1;

        public AnimatedSelectionItem(string i_sAnimationSetPath, int i_iSelectedAnimation, int i_iUnselectedAnimation, int i_iDisabledAnimation)
        {
            m_animations = new SelectionInfo(i_iSelectedAnimation, i_iUnselectedAnimation, i_iDisabledAnimation);

            m_animator.Init();
            m_animator.AnimationSetPath = i_sAnimationSetPath;
        }

        #region Accessors
        /// <summary>
        /// Keep the animation the menu chose instead of the selected/unselected/disabled ones
        /// </summary>
        public bool StayOnAnim
        {
            get { return m_bStayOnAnim; }
            set
            {
                m_bStayOnAnim = value;
                m_iShownAnimation = -1;
            }
        }

        public AnimatedObject2d Animator
        {
            get { return m_animator; }
        }
        #endregion

        public override void Tick(bool i_bSelected, GameTime i_gameTime)
        {
            base.Tick(i_bSelected, i_gameTime);

            if (!m_bStayOnAnim)
            {
                int l_iAnimation;
                if (Disabled)
                {
                    l_iAnimation = m_animations.m_iDisabled;
                }
                else
                {
                    l_iAnimation = i_bSelected ? m_animations.m_iSelected : m_animations.m_iUnselected;
                }

                if (l_iAnimation != m_iShownAnimation)
                {
                    m_iShownAnimation = l_iAnimation;
                    m_animator.CurrentAnimation = l_iAnimation;
                }
            }

            m_animator.Tick(i_gameTime);
        }

        public override void Render(Vector2 i_vPos, bool i_bSelected, bool i_bCentered)
        {
            base.Render(i_vPos, i_bSelected, i_bCentered);

            if (!Hidden && m_animator.Ready)
            {
                m_animator.SetPosition(GetAnimatorPosition(i_vPos, i_bCentered));
                m_animator.Render();
            }
        }

        public override Rectangle GetSelectionZone(Vector2 i_vPos, bool i_bCentered)
        {
            if (!m_animator.Ready)
            {
                return Rectangle.Empty;
            }

            AnimatedObject2dData.Frame l_frame = m_animator.CurrentFrame;
            Vector2 l_pos = GetAnimatorPosition(i_vPos, i_bCentered) + l_frame.pos;

            return new Rectangle((int)l_pos.X, (int)l_pos.Y, l_frame.rect.Width, l_frame.rect.Height);
        }

        /// <summary>
        /// Where the animation is drawn so that its current frame starts at (or is centred on) the item position
        /// </summary>
        private Vector2 GetAnimatorPosition(Vector2 i_vPos, bool i_bCentered)
        {
            Vector2 l_pos = i_vPos + Position2D;

            if (i_bCentered)
            {
                AnimatedObject2dData.Frame l_frame = m_animator.CurrentFrame;
                l_pos -= l_frame.pos + new Vector2(l_frame.rect.Width / 2, l_frame.rect.Height / 2);
            }

            return l_pos;
        }
    }
}
