using Microsoft.Xna.Framework;

using Syriren.Engine.GameObject;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Scene;

namespace Syriren.Engine.Effects
{
    /// <summary>
    /// A visual effect: an animation played by a non-saveable object of the active scene, so it ticks
    /// and draws with the scene's objects (and goes away when the scene resets: Disposed then tells
    /// its owner to make a new one).
    /// - linked: the FX follows its owner (Link), at FXOffset from it;
    /// - stopOnLastFrame: the animation holds its last frame instead of looping (Animator.Finished stays true);
    /// - autoDispose: the FX deactivates itself when its animation ends; setting Active (or Reset)
    ///   plays it again, so FX can be pooled.
    /// </summary>
    public class FX : AnimatedGameObject
    {
        private static int ms_iCreated;

        private GameObject2d m_owner;
        private Vector3 m_vOffset;
        private bool m_bStopOnLastFrame;
        private bool m_bAutoDispose;
        private bool m_bDisposed;
        private bool m_bFollowing;

        /// <summary>
        /// A one-shot effect where its owner stands: plays once, then disposes itself.
        /// </summary>
        public FX(GameObject2d i_owner, string i_sAnimation)
            : this(i_owner, i_sAnimation, Vector3.Zero, false, true, true)
        {
        }

        public FX(GameObject2d i_owner, string i_sAnimation, Vector3 i_vOffset, bool i_bLinked, bool i_bStopOnLastFrame, bool i_bAutoDispose)
        {
            m_owner = i_owner;
            m_vOffset = i_vOffset;
            m_bStopOnLastFrame = i_bStopOnLastFrame;
            m_bAutoDispose = i_bAutoDispose;

            Name = "FX_" + (++ms_iCreated);
            ClassName = GetType().FullName;

            AnimationSet = i_sAnimation;
            Animator.CurrentAnimation = 0;

            base.Position = (i_owner != null ? i_owner.Position : Vector3.Zero) + i_vOffset;
            base.Active = true;

            if (i_bLinked && i_owner != null)
            {
                Link = i_owner;
                if (i_owner.Child != null && !i_owner.Child.Contains(this))
                {
                    i_owner.Child.Add(this);
                }
            }

            Scene2d scene = Scene2d.Active;
            if (scene != null && scene.Playfield != null && scene.Playfield.GOLayer != null)
            {
                scene.Playfield.GOLayer.AddGameObject(this);
            }
        }

        #region Accessors
        /// <summary>The animation player (public here: owners drive their FX's animations).</summary>
        public new AnimatedObject2d Animator
        {
            get { return base.Animator; }
        }

        public virtual bool Visible
        {
            get { return Animator.Visible; }
            set { Animator.Visible = value; }
        }

        /// <summary>The FX was stopped or removed from its scene; it will not show again.</summary>
        public bool Disposed
        {
            get { return m_bDisposed; }
        }

        /// <summary>Offset from the linked owner.</summary>
        public Vector3 FXOffset
        {
            get { return m_vOffset; }
            set { m_vOffset = value; }
        }

        /// <summary>Setting the position of a linked FX moves its offset from the owner.</summary>
        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                if (Link != null && !m_bFollowing)
                {
                    m_vOffset = value - Link.Position;
                }
                base.Position = value;
            }
        }

        /// <summary>Activating an inactive FX plays its animation from the start.</summary>
        public override bool Active
        {
            get { return base.Active; }
            set
            {
                if (value && !base.Active)
                {
                    Restart();
                }
                base.Active = value;
            }
        }
        #endregion

        /// <summary>Removes the FX from the scene.</summary>
        public void Stop()
        {
            Active = false;
            MarkForRemove = true;
            m_bDisposed = true;
        }

        #region Lifecycle
        public override void Init()
        {
            bool bVisible = Visible;
            base.Init();
            Animator.Visible = bVisible;
        }

        /// <summary>Plays the animation from the start and activates the FX.</summary>
        public override void Reset()
        {
            bool bVisible = Visible;
            base.Reset();
            Animator.Visible = bVisible;
            Restart();
            Active = true;
        }

        public override void Tick(GameTime i_gameTime)
        {
            Follow();

            if (m_bStopOnLastFrame)
            {
                Animator.CycleOnLastFrame = true;
            }

            base.Tick(i_gameTime);

            if (m_bAutoDispose && Animator.Finished)
            {
                Active = false;
            }
        }

        public override void PostTick()
        {
            base.PostTick();

            if (m_owner != null && m_owner.MarkForRemove)
            {
                Stop();
                return;
            }

            Follow();
        }

        public override bool UpdateLink()
        {
            // the offset from the owner is kept, so the owner's move is not added again
            Follow();
            return Dirty;
        }

        public override void Uninit()
        {
            m_bDisposed = true;
            if (Link != null && Link.Child != null)
            {
                Link.Child.RemoveAll(child => child == this);
            }
            base.Uninit();
        }
        #endregion

        private void Restart()
        {
            Animator.CurrentAnimation = Animator.CurrentAnimation;
            Animator.SetPosition(Position + AnimationOffset);
        }

        private void Follow()
        {
            if (Link != null)
            {
                m_bFollowing = true;
                Position = Link.Position + m_vOffset;
                m_bFollowing = false;
            }
        }
    }
}
