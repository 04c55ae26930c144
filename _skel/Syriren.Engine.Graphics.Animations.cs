using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Graphics.Animations
{
    public class AnimatedObject2dData
    {
        public enum HitBoxType { HitBox_Attack, HitBox_Defense }
        public class HitBox
        {
            public HitBox(HitBox i_other) { }
            public Rectangle rect;
            public HitBoxType boxtype;
        }
        public class Frame
        {
            public List<HitBox> hitboxes;
            public float frameDuration;
            public Rectangle rect;
            public Vector2 pos;
        }
        public class Animation
        {
            public List<Frame> frame;
            public bool cycleOnLastFrame;
        }
        public List<Animation> AnimationList;
        public List<Texture2D> Texture;
        public void Render(Vector2 i_pos, int i_anim, int i_frame, int i_texture, bool i_bFlipped, float i_fPriority) { }
    }
}
