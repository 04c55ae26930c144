/*
 * Rebuilds an animation set from compiled content, reading the fields in exactly the order of the
 * layout described below: texture paths, then nested loops over animations, their frames and each
 * frame's hit boxes. The read order must match what was written field for field, because reading
 * one value too many or too few shifts every later value. Only the texture paths are stored here;
 * the textures themselves load later, on first use of Texture.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Syriren.Engine.Graphics.Animations
{
    /// <summary>
    /// Layout: obj&lt;List&lt;string&gt;&gt; texture paths · int32 animation count · per animation:
    /// str name · bool cycleOnLastFrame · int32 frame count · per frame: Rectangle rect (4 x int32
    /// x,y,w,h) · float pos.x · float pos.y · float frameDuration (seconds) · int32 hit box count ·
    /// per hit box: int32 HitBoxType · Rectangle (4 x int32).
    /// </summary>
    public class AnimatedObject2dDataReader : ContentTypeReader<AnimatedObject2dData>
    {
        protected override AnimatedObject2dData Read(ContentReader input, AnimatedObject2dData existingInstance)
        {
            AnimatedObject2dData data = existingInstance;
            if (data == null)
            {
                data = new AnimatedObject2dData();
            }

            // Setting TexturePaths also drops any cached textures, so a reused instance reloads
            // them from the new paths; a null list becomes an empty one.
            data.TexturePaths = input.ReadObject<List<string>>();

            int animationCount = input.ReadInt32();
            // AnimationList is replaced rather than appended to, so a reused instance loses its
            // old animations; the count only presets the list capacity.
            data.AnimationList = new List<AnimatedObject2dData.Animation>(animationCount);
            for (int a = 0; a < animationCount; ++a)
            {
                AnimatedObject2dData.Animation animation = new AnimatedObject2dData.Animation();
                animation.name = input.ReadString();
                animation.cycleOnLastFrame = input.ReadBoolean();

                int frameCount = input.ReadInt32();
                for (int f = 0; f < frameCount; ++f)
                {
                    AnimatedObject2dData.Frame frame = new AnimatedObject2dData.Frame();
                    frame.rect = ReadRectangle(input);
                    // frame.pos is a field rather than a property, so its X and Y can be assigned
                    // in place.
                    frame.pos.X = input.ReadSingle();
                    frame.pos.Y = input.ReadSingle();
                    frame.frameDuration = input.ReadSingle();

                    int hitBoxCount = input.ReadInt32();
                    for (int h = 0; h < hitBoxCount; ++h)
                    {
                        AnimatedObject2dData.HitBox hitBox = new AnimatedObject2dData.HitBox();
                        // A hit box stores its type before its rectangle, the reverse of a frame;
                        // the int is cast as is, with no range check.
                        hitBox.boxtype = (AnimatedObject2dData.HitBoxType)input.ReadInt32();
                        hitBox.rect = ReadRectangle(input);
                        frame.hitboxes.Add(hitBox);
                    }

                    animation.frame.Add(frame);
                }

                data.AnimationList.Add(animation);
            }

            return data;
        }

        /// <summary>
        /// The values come in x, y, width, height order: 16, 32, 24, 8 gives a rectangle at (16,
        /// 32) that is 24 wide and 8 high.
        /// </summary>
        private static Rectangle ReadRectangle(ContentReader input)
        {
            int x = input.ReadInt32();
            int y = input.ReadInt32();
            int w = input.ReadInt32();
            int h = input.ReadInt32();
            return new Rectangle(x, y, w, h);
        }
    }
}
