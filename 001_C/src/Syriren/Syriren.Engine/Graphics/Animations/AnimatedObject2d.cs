/*
 * Plays sprite-sheet animations. A loaded set holds a list of animations, each a list of frames
 * with a rectangle, an offset and a duration, and this object tracks which animation, frame and
 * texture are showing. Setting AnimationSetPath loads the set through the context manager; until
 * then Ready is false, Tick does nothing and Render draws a purple placeholder box. Tick counts
 * down the current frame's duration, then advances, holds or wraps the frame, and raises
 * JustChangedFrames for that tick only. The position set from outside is used by both Render and
 * GetCurrentFrameRect.
 */
using System;
using System.Linq;
using Syriren.Engine.Context;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Syriren.Engine.Graphics.Animations
{
	public class AnimatedObject2d
	{
        private int m_currentFrame;
		private int m_currentAnimation  = 0;
        private int m_currentAnimationTexture  = 0;
        private double m_delay;
        private bool m_bVisible = true;
        private Vector2 m_position = Vector2.Zero;
        private bool m_bPaused;
        private bool m_bCycleOnLastFrame;
        private bool m_bFinished;
        private bool m_bHorizontalFlipped;
        private bool m_bChangedFrames;
        private bool m_bAlignScreen;
        
        // animation infos
        private string m_sAnimationSetPath="";
        /// <summary>
        /// Ready reports whether this is set. CurrentFrame, CurrentAnimationFrameCount and the
        /// duration getters index into it directly.
        /// </summary>
        private AnimatedObject2dData m_animationData;

        #region Accessors

        public bool AlignScreen
        {
            get {return(m_bAlignScreen);}
            set{m_bAlignScreen = value;}
        }

        public bool Ready
        {
            get { return m_animationData != null; }
        }

        public string AnimationSetPath
        {
            get { return (m_sAnimationSetPath); }
            set
            {
                // An empty string is ignored, so the previous set and playback state stay as they
                // were.
                if (value != "")
                {
                    m_sAnimationSetPath = value;
                    m_animationData = ContextManager.Singleton().LoadContent<AnimatedObject2dData>(m_sAnimationSetPath);
                    m_currentFrame = 0;
                    // Keeps the selected animation index if the new set has enough animations;
                    // otherwise it falls back to the first one.
                    if (m_currentAnimation >= m_animationData.AnimationList.Count)
                        m_currentAnimation = 0;
                    // With the delay at zero, the next unpaused Tick drops it below zero and moves
                    // on from frame 0 at once.
                    m_delay = 0;
                    m_bFinished = false;
                }
            }
        }
        public bool Paused
        {
            get { return (m_bPaused); }
            set
            {
                m_bPaused = value;
            }
        }

        public bool Finished
        {
            get { return (m_bFinished); }
        }

        public int CurrentFrameID
        {
            get { return (m_currentFrame); }
            set
            {
                // Clamped to 0 through frame count - 1. For example, with 5 frames, 7 becomes 4
                // and -2 becomes 0. Unlike CurrentAnimation, this does not reset the delay.
                m_currentFrame = value;
                if (m_currentFrame < 0)
                    m_currentFrame = 0;
                else if (m_currentFrame >= this.CurrentAnimationFrameCount)
                    m_currentFrame = this.CurrentAnimationFrameCount - 1;
            }
        }

        public AnimatedObject2dData.Frame CurrentFrame
        {
            get
            {
                return m_animationData.AnimationList[this.CurrentAnimation].frame[this.CurrentFrameID];
            }
        }

        public int CurrentAnimation
        {
            get { return (m_currentAnimation); }
            set
            {
                // Without loaded data the assignment is dropped and the index keeps its old value.
                if (m_animationData != null)
                {
                    // Safety to avoid change issue with animation manager
                    if (m_animationData.AnimationList.Count <= value)
                        m_currentAnimation = 0;
                    else
                        m_currentAnimation = value;
                    // Any assignment, even of the current index, restarts from frame 0, unpauses,
                    // clears Finished and makes the object visible again. An out-of-range index
                    // selects animation 0.
                    m_bChangedFrames = true;
                    m_currentFrame = 0;
                    m_bPaused = false;
                    m_bFinished = false;
                    m_bVisible = true;
                    
                    #region CycleOnLastFrame
                    // The animation's own cycleOnLastFrame flag replaces whatever CycleOnLastFrame
                    // was set to by hand.
                    m_bCycleOnLastFrame = m_animationData.AnimationList[m_currentAnimation].cycleOnLastFrame;
                    #endregion

                    // Unlike loading a set, this arms the delay with the first frame's full
                    // duration, so frame 0 is shown for its whole time.
                    m_delay = this.CurrentFrame.frameDuration;
                }
            }
        }
        public int CurrentAnimationTexture
        {
            get { return (m_currentAnimationTexture); }
            set
            {
                if (m_animationData != null)
                {
                    // An out-of-range texture index falls back to 0. The index is passed to the
                    // data's Render as the texture to draw with.
                    if (m_animationData.Texture.Count <= value)
                        m_currentAnimationTexture = 0;
                    else
                        m_currentAnimationTexture = value;
                }
            }
        }

        public float CurrentAnimationDuration
        {
            get
            {
                // Sums the frame durations in seconds. For example, frames of 0.1, 0.1 and 0.2
                // give 0.4.
                float fDuration = 0.0f;
                for (int i = 0; i < this.CurrentAnimationFrameCount; ++i)
                {
                    fDuration += m_animationData.AnimationList[this.CurrentAnimation].frame[i].frameDuration;
                }

                return (fDuration);
            }
        }

        public int CurrentAnimationFrameCount
        {
            get
            {
                return m_animationData.AnimationList[m_currentAnimation].frame.Count;
            }
        }

		public bool CycleOnLastFrame
        {
            get { return (m_bCycleOnLastFrame); }
            set
            {
                m_bCycleOnLastFrame = value;
            }
        }

        public bool HorizontalFlipped
        {
            get { return (m_bHorizontalFlipped); }
            set { m_bHorizontalFlipped = value; }
        }

        // Clean positive vector of the flip
        public int HorizontalValue
        {
            get {
                // Sign for facing: -1 when flipped, 1 otherwise, so an x value multiplied by it
                // points the way the sprite faces.
                if (m_bHorizontalFlipped == true)
                    return -1;
                else
                    return 1;
            }
        }

        public bool JustChangedFrames
        {
            get { return(m_bChangedFrames);}
        }

        public bool Visible
        {
            get { return (m_bVisible); }
            set { m_bVisible = value; }
        }
        #endregion

        public void Init()
        {
            m_bVisible = true;
        }
            

        public void Uninit()
        {
        }

        /// <summary>
        /// Clears Finished, flip and pause, but leaves the current animation, frame and delay as
        /// they are.
        /// </summary>
        public void Reset()
        {
            m_bFinished = false;
            this.HorizontalFlipped = false;
            m_bPaused = false;
        }

        public void SetPosition(Vector2 i_vNewPos)
        {
            m_position = i_vNewPos;
        }        

        public void SetPosition(Vector3 i_vNewPos)
        {
            // Z is treated as height and subtracted from Y, so (10, 50, 5) lands at screen
            // position (10, 45).
            m_position = new Vector2(i_vNewPos.X, i_vNewPos.Y - i_vNewPos.Z);
        }

        public Vector2 Position2D
        {
            get { return (m_position); }
        }

        //---------------------------------------------------------------------------
        public void Tick(GameTime gameTime)
        {
            // Cleared first so that JustChangedFrames is true only during the tick in which the
            // frame moved.
            m_bChangedFrames = false;

            if ((m_bPaused == false) && (m_animationData != null))
            {
                bool bFinishedPreviously = m_bFinished;
                m_bFinished = false;

                // ElapsedGameTime is taken in seconds, so frameDuration values are seconds too.
                m_delay -= gameTime.ElapsedGameTime.TotalSeconds;
                // Animation
                if (m_delay < 0)
                {
                    // Switch frames
                    AnimatedObject2dData.Animation currentAnimation = m_animationData.AnimationList[m_currentAnimation];
                    // On the last frame, a cycle-on-last-frame animation pauses there; any other
                    // animation loops back to the start.
                    if (m_currentFrame + 1 >= currentAnimation.frame.Count)
                    {
                        if (this.CycleOnLastFrame == true)
                        {
                            // While paused, later ticks skip this whole block, so Finished is
                            // never cleared and stays true until Reset, CurrentAnimation or a new
                            // set.
                            m_bPaused = true;
                            m_bFinished = true;
                        }
                        else
                        {
                            // A looping animation reaching its end first reports Finished for one
                            // tick without moving. On the next tick bFinishedPreviously is true,
                            // so it wraps to frame 0.
                            if (bFinishedPreviously == true)
                            {
                                m_bChangedFrames = true;
                                m_currentFrame = 0;
                            }
                            else
                            {
                                m_bFinished = true;
                            }
                        }
                    }
                    else
                    {
                        ++m_currentFrame;
                        m_bChangedFrames = true;
                    }
                    // The delay is re-armed only when the frame actually moved. On the holding
                    // tick it stays negative, so the very next tick wraps.
                    if (m_bChangedFrames == true)
                        m_delay = this.CurrentFrame.frameDuration;
                }
            }
        }

        private string PathChanged(string value)
        {
            this.AnimationSetPath = value;
            return (value);
        }

        /// <summary>
        /// Keeps the frame's source width and height but places the rect at position plus the frame
        /// offset, truncated to ints. For example, position (100, 50), offset (-8, 4) and a 16x24
        /// frame give (92, 54, 16, 24). With no data, a 20x20 box at the position is returned.
        /// </summary>
        public Rectangle GetCurrentFrameRect()
        {
            Vector2 vPos = m_position;
            if (m_animationData != null)
            {
                AnimatedObject2dData.Animation currentAnimation = m_animationData.AnimationList[m_currentAnimation];
                Rectangle frameRect = currentAnimation.frame[m_currentFrame].rect;
                Vector2 vTempPos = vPos + currentAnimation.frame[m_currentFrame].pos;
                frameRect.X = (int)vTempPos.X;
                frameRect.Y = (int)vTempPos.Y;
                return frameRect;
            }
            else
            {
                return (new Rectangle((int)vPos.X, (int)vPos.Y, 20, 20));
            }
        }
        public void Render()
        {
            Render(0.0f);
        }

        //-----------------------Render Functions----------------------------------
        public void Render(float i_fPriority)
        {
            if (Visible == true)
            {
                Vector2 vPos = m_position;
                if (m_animationData != null)
                {
                    // Drawing is left to the data, which gets the animation, frame, texture index,
                    // flip and priority; the parameterless Render passes priority 0.
                    m_animationData.Render(vPos, m_currentAnimation, m_currentFrame, this.CurrentAnimationTexture, m_bHorizontalFlipped, i_fPriority);
                }
                else
                {
                    // The -10 offsets are overwritten straight after, so the 20x20 box has its
                    // top-left corner at the position.
                    Rectangle rect = new Rectangle(-10, -10, 20, 20);
                    rect.X = (int)vPos.X;
                    rect.Y = (int)vPos.Y;
                    Renderer.Singleton.DrawBox(rect, Color.Purple);
                }
            }
        }
        #region Tools
        //---------------------------------------------------------------------------
        public float GetAnimationDuration(int i_animID)
        {
            // Same sum as CurrentAnimationDuration, but for the given animation index instead of
            // the current one.
            float fReturn = 0.0f;
            for (int i = 0; i < m_animationData.AnimationList[i_animID].frame.Count; ++i)
                fReturn += m_animationData.AnimationList[i_animID].frame[i].frameDuration;
            return fReturn;
        }
        #endregion
    }
}
