/*
 * Adds an animation driver to a 2D game object and keeps it in step with the object. Position
 * writes are forwarded to the animator with AnimationOffset added. Init, Tick, Reset, Uninit and
 * Render also call into the animator, and Tick advances the animation before the base tick. The
 * current frame's rectangle serves as both the selection zone and the visibility zone.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Syriren.Engine.Graphics.Animations;
using System.ComponentModel;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics.Playfield;

namespace Syriren.Engine.GameObject
{
    public class AnimatedGameObject : GameObject2d
    {
        AnimatedObject2d m_animatedObject = new AnimatedObject2d();

        protected AnimatedObject2d Animator
        {
            get { return m_animatedObject; }
        }

        /// <summary>
        /// Zero here; subclasses can shift the sprite away from the logical position by overriding
        /// it.
        /// </summary>
        public virtual Vector3 AnimationOffset
        {
            get { return Vector3.Zero; }
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                Animator.SetPosition(value + AnimationOffset);                
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Description("Animation Set")]
        [Category("Class")]
        public string AnimationSet
        {
            get { return m_animatedObject.AnimationSetPath; }
            set { m_animatedObject.AnimationSetPath = value; }
        }

        public override void Init()
        {
            base.Init();
            Animator.Init();
        }


        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Tick(GameTime i_gameTime)
        {
            // Advancing the animation first means the base tick and subclass logic see this
            // frame's animation state.
            Animator.Tick(i_gameTime);

            base.Tick(i_gameTime);
        }

        #region General functions
        /// <summary>
        /// The animator is shut down before the base object, the reverse of the order Init uses.
        /// </summary>
        public override void Uninit()
        {
            Animator.Uninit();
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            Animator.Reset();
            // After the animator resets, it is given the object's current position plus offset
            // again.
            Animator.SetPosition(Position + AnimationOffset);
        }
        #endregion

        public override void Render()
        {
            // The object's render priority is passed through to the animator's draw call.
            Animator.Render(GetRenderPriority());
            base.Render();
        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle zone = Animator.GetCurrentFrameRect();

            // A frame 2 pixels wide or narrower is widened to 10x10, keeping its corner, so the
            // selection zone is never near-empty.
            if (zone.Width <= 2)
            {
                zone.Width = 10;
                zone.Height = 10;
            }

            return zone;
        }

        public override Rectangle GetVisibilityZone()
        {
            Rectangle zone = Animator.GetCurrentFrameRect();

            return zone;
        }
    }
}
