/*
 * Shows a glue effect on a linked object. It scrubs through the frames of animation 0 according to
 * which way the link moves horizontally, and falls back to animation 1 once it has settled in the
 * middle. The scrub position m_fCurrentFramePos runs from 0 to 1, starts at 0.5 in Init and moves
 * at a rate set by animation 0's duration.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine.Effects;
using Syriren.Engine;

namespace Syriren.Game.Actor.Objects
{
    public class GlueFX : FX
    {
        private const string GLUEFX_ANIMATION_PATH = "2d\\Animations\\FX\\PaddleGlue\\Paddleglue";

        public GlueFX(GameObject2d i_owner)
            : base(i_owner, GLUEFX_ANIMATION_PATH, Vector3.Zero, true, false, false)
        {
        }

        public override bool Visible
        {
            set
            {
                // Every visibility change also selects animation 1.
                Animator.CurrentAnimation = 1;
                base.Visible = value;
            }
        }

        public override void Init()
        {
            base.Init();

            // The animator is paused so that only Tick sets frames. The frame starts at the
            // rounded middle; for example, 7 frames gives 3.5, which rounds to frame 4.
            Animator.Paused = true;
            m_fCurrentFramePos = 0.5f;
            Animator.CurrentFrameID = (int)(global::System.Math.Round(Animator.CurrentAnimationFrameCount * 0.5f));
            // Seconds needed to sweep the whole 0..1 range, taken from animation 0's length.
            m_fMoveSpeed = Animator.GetAnimationDuration(0);

            if (Link != null)
            {
                m_fPreviousPosX = Link.Position.X;
            }
        }

        public override void Tick(GameTime i_gameTime)
        {
            base.Tick(i_gameTime);

            if (Visible && Link != null)
            {
                // The target is 0 when the link moved toward positive X since the last tick, 1
                // when it moved toward negative X, and 0.5 when it stayed still.
                float l_fFinalFramePos = 0.5f;
                float l_deltaPosX = (Link.Position.X - m_fPreviousPosX);
                if (l_deltaPosX > 0.0f)
                {
                    l_fFinalFramePos = 0.0f;
                }
                else if (l_deltaPosX < 0.0f)
                {
                    l_fFinalFramePos = 1.0f;
                }
                

                float l_fDeltaFramePos = l_fFinalFramePos - m_fCurrentFramePos;
                // Steps one frame's worth toward the target, and the clamp keeps it from
                // overshooting. With a 0.5 s duration and a 0.02 s frame the step is 0.04, so from
                // 0.48 toward 0.5 it lands exactly on 0.5, which lets the equality checks below
                // succeed.
                m_fCurrentFramePos = SyrirenMath.ClampValue(m_fCurrentFramePos + global::System.Math.Sign(l_fDeltaFramePos) * (float)i_gameTime.ElapsedGameTime.TotalSeconds / m_fMoveSpeed,
                                                                                 m_fCurrentFramePos - global::System.Math.Abs(l_fDeltaFramePos),
                                                                                 m_fCurrentFramePos + global::System.Math.Abs(l_fDeltaFramePos));

                if (Animator.CurrentAnimation == 0)
                {
                    Animator.CurrentFrameID = (int)(Animator.CurrentAnimationFrameCount * m_fCurrentFramePos);

                    // Back at the centre with a centre target, control passes to animation 1; any
                    // later change of target switches back to scrubbing animation 0.
                    if ((m_fCurrentFramePos == 0.5f) && (m_fCurrentFramePos == l_fFinalFramePos))
                    {
                        Animator.CurrentAnimation = 1;
                    }
                }
                else if ((Animator.CurrentAnimation == 1) && (m_fCurrentFramePos != l_fFinalFramePos))
                {
                    Animator.CurrentAnimation = 0;
                }
                
                m_fPreviousPosX = Link.Position.X;
            }
        }

        private float            m_fCurrentFramePos;
        private float            m_fMoveSpeed;
        private float            m_fPreviousPosX;
    }   
 }
