using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Syriren.Engine.Context;

namespace Syriren.Engine.Graphics.Animations
{
    /// <summary>
    /// An animation set: textures, and animations made of frames (a rectangle of a texture, drawn at
    /// an offset from the object, for a duration, with hit boxes). Shared by every AnimatedObject2d
    /// that plays it.
    /// </summary>
    public class AnimatedObject2dData
    {
        public enum HitBoxType
        {
            HitBox_Attack = 0,
            HitBox_Defense = 1,
        }

        public class HitBox
        {
            /// <summary>Relative to the object position (Actor2d moves it to world space).</summary>
            public Rectangle rect;
            public HitBoxType boxtype;

            public HitBox()
            {
            }

            public HitBox(HitBox i_other)
            {
                rect = i_other.rect;
                boxtype = i_other.boxtype;
            }
        }

        public class Frame
        {
            /// <summary>Source rectangle in the texture.</summary>
            public Rectangle rect;
            /// <summary>Where the frame's top left corner is drawn, relative to the object position.</summary>
            public Vector2 pos;
            /// <summary>In seconds.</summary>
            public float frameDuration;
            public List<HitBox> hitboxes = new List<HitBox>();
        }

        public class Animation
        {
            public string name = "";
            /// <summary>Stop on the last frame instead of looping.</summary>
            public bool cycleOnLastFrame;
            public List<Frame> frame = new List<Frame>();
        }

        private List<string> m_texturePaths = new List<string>();
        private List<Texture2D> m_textures;

        public List<Animation> AnimationList = new List<Animation>();

        /// <summary>The texture asset paths, in index order.</summary>
        public List<string> TexturePaths
        {
            get { return m_texturePaths; }
            set
            {
                m_texturePaths = value ?? new List<string>();
                m_textures = null;
            }
        }

        /// <summary>The textures, loaded on first use (so animation data reads without a GraphicsDevice).</summary>
        public List<Texture2D> Texture
        {
            get
            {
                if (m_textures == null)
                {
                    List<Texture2D> textures = new List<Texture2D>(m_texturePaths.Count);
                    for (int i = 0; i < m_texturePaths.Count; ++i)
                    {
                        textures.Add(ContextManager.Singleton().LoadContent<Texture2D>(m_texturePaths[i]));
                    }
                    m_textures = textures;
                }
                return m_textures;
            }
        }

        /// <summary>
        /// Draws frame i_frame of animation i_anim from texture i_texture at i_pos + frame.pos.
        /// Flipped, the frame is mirrored around i_pos.X. i_fPriority is the sprite depth.
        /// </summary>
        public void Render(Vector2 i_pos, int i_anim, int i_frame, int i_texture, bool i_bFlipped, float i_fPriority)
        {
            if (i_anim < 0 || i_anim >= AnimationList.Count)
                return;

            List<Frame> frames = AnimationList[i_anim].frame;
            if (i_frame < 0 || i_frame >= frames.Count)
                return;

            Frame frame = frames[i_frame];
            Vector2 size = new Vector2(frame.rect.Width, frame.rect.Height);

            Vector2 pos = i_pos + frame.pos;
            if (i_bFlipped)
            {
                pos.X = i_pos.X - frame.pos.X - frame.rect.Width;
            }
            pos = new Vector2((float)Math.Round(pos.X), (float)Math.Round(pos.Y));

            Renderer renderer = Renderer.Singleton;
            List<Texture2D> textures = Texture;
            if (textures.Count == 0)
            {
                renderer.DrawBox(new Rectangle((int)pos.X, (int)pos.Y, frame.rect.Width, frame.rect.Height), Color.Purple);
                return;
            }

            Texture2D texture = textures[(i_texture >= 0 && i_texture < textures.Count) ? i_texture : 0];
            renderer.DrawTexture(texture, new Vector2(frame.rect.X, frame.rect.Y), size, pos, size,
                0.0f, Vector2.Zero, i_bFlipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.White, i_fPriority);
        }
    }
}
