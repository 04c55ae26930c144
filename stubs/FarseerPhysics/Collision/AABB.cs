// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Axis-aligned box in world pixels (QueryAABB's region). Plain fields: callers assign them one by one.

using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        internal bool Overlaps(AABB other)
        {
            return LowerBound.X <= other.UpperBound.X && other.LowerBound.X <= UpperBound.X
                && LowerBound.Y <= other.UpperBound.Y && other.LowerBound.Y <= UpperBound.Y;
        }
    }
}
