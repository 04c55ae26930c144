// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Base of the two shapes the game uses. Shapes are in body-local pixels; bodies never rotate.

using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Circle = 0,
        Polygon = 2,
    }

    public abstract class Shape
    {
        protected Shape(float density)
        {
            Density = density;
        }

        public abstract ShapeType ShapeType { get; }

        public float Density { get; set; }

        /// <summary>Area in square pixels (mass = Density * Area).</summary>
        internal abstract float Area { get; }

        /// <summary>Bounds in body-local pixels.</summary>
        internal abstract void GetLocalBounds(out Vector2 lower, out Vector2 upper);
    }
}
