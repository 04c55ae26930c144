/*
 * Static math helpers for the game. A shared seeded random generator feeds the GetRandom
 * overloads. Angle and vector conversions treat 0 radians as pointing along +Y. Clamping,
 * mirroring, bit toggling and scaling cover ints, floats, vectors and rectangles. Randomize must
 * be called before any GetRandom, since the generator is created only there.
 */
using System;
using Microsoft.Xna.Framework;

namespace Syriren
{
    public class SyrirenMath
    {
        static Random m_random;

        public static void Randomize(int i_iRandomSeed)
        {
            m_random = new Random(i_iRandomSeed);
        }

        public static int GetRandom(int i_iStart, int i_iEnd)
        {
            // Inclusive on both ends: Random.Next excludes its upper bound, so 1 is added, and
            // GetRandom(1, 6) yields 1 through 6.
            return (m_random.Next(i_iStart, i_iEnd +1));
        }

        public static Vector2 GetRandom(Microsoft.Xna.Framework.Rectangle i_range)
        {
            Vector2 vRandomPos = Vector2.Zero;
            // Because the end is inclusive, a point exactly on the right or bottom edge (X +
            // Width, Y + Height) can be returned.
            vRandomPos.X = GetRandom(i_range.X, i_range.X + i_range.Width);
            vRandomPos.Y = GetRandom(i_range.Y, i_range.Y + i_range.Height);

            return (vRandomPos);
        }

        public static float DegreeToRadian(float i_degree)
        {
            return (MathHelper.Pi / 180.0f * i_degree);
        }

        public static float RadianToDegree(float i_radian)
        {
            return (i_radian / (MathHelper.Pi / 180.0f));
        }

        /// <summary>
        /// Sin for X and Cos for Y put angle 0 at (0, 1) and pi/2 at (1, 0), the convention
        /// AngleFromVector2 reverses.
        /// </summary>
        public static Vector2 Vector2FromAngle(float i_radian)
        {
            Vector2 vOut = Vector2.Zero;
            vOut.X = (float)Math.Sin(i_radian);
            vOut.Y = (float)Math.Cos(i_radian);
            return(vOut);
        }

        public static float AngleFromVector2(Vector2 i_vector)
        {
            // Normalizes the local copy only. The result is the angle from (0, 1), signed by X, so
            // (1, 0) gives pi/2 and (-1, 0) gives -pi/2.
            i_vector.Normalize();
            float fAngle = 0.0f;
            Vector2 origin = new Vector2(0.0f, 1.0f);

            float fDotProduct = Dot(i_vector, origin);
            // Straight down has X = 0, so Math.Sign would give 0 and the angle would come out as
            // 0; the explicit pi case covers it.
            if (fDotProduct == -1)
                fAngle = (float)Math.PI;
            else
                fAngle = (float)(Math.Acos(fDotProduct) * Math.Sign(i_vector.X));

            return fAngle;
        }

        public static float Dot(Vector2 i_v1, Vector2 i_v2)
        {
            float fDot = 0.0f;
            fDot += i_v1.X * i_v2.X;
            fDot += i_v1.Y * i_v2.Y;
            return fDot;
        }

        public static int ClampValue(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float ClampValue(float value, float min, float max)
        {
            if (value < min)
                return(min);
            if (value > max)
                return (max);
            return(value);
        }

        public static Vector2 ClampValue(Vector2 value, Rectangle rect)
        {
            // Bounds are inclusive, so a point may sit at X + Width or Y + Height.
            if (value.X < rect.X)
            {
                value.X = rect.X;
            }
            else if (value.X > (rect.X + rect.Width))
            {
                value.X = (rect.X + rect.Width);
            }
            if (value.Y < rect.Y)
            {
                value.Y = rect.Y;
            }
            else if (value.Y > (rect.Y + rect.Height))
            {
                value.Y = (rect.Y + rect.Height);
            }
            return value;
        }

        // mirrors the given rect against a base position
        public static Rectangle MirrorRect(Rectangle i_rect, int i_iPosX)
        {
            // Reflects the right edge about i_iPosX to get the new left edge. For example, X=10
            // and Width=20 mirrored about 50 give X=70, spanning 70 to 90.
            int iOriginalPosX = i_rect.X + i_rect.Width - i_iPosX;
            i_rect.X = i_iPosX - iOriginalPosX;
            return (i_rect);
        }

        public static int FlipBit(int value, int bit)
        {
            // Clears the bits only when every bit of the mask is set; otherwise it sets them all.
            // With a multi-bit mask, FlipBit(0b01, 0b11) gives 0b11.
            if ((value & bit) == bit)
            {
                return value &= ~bit;
            }
            else
            {
                return value |= bit;
            }
        }
        
        public static Rectangle ScaleRect(Rectangle i_rect, float i_scale)
        {
            // Each component is truncated toward zero after scaling, so a width of 15 at scale 0.5
            // becomes 7.
            i_rect.X = (int)((float)i_rect.X * i_scale);
            i_rect.Y = (int)((float)i_rect.Y * i_scale);    
            i_rect.Width = (int)((float)i_rect.Width * i_scale);
            i_rect.Height = (int)((float)i_rect.Height * i_scale);

            return(i_rect);
        }
    }
}
