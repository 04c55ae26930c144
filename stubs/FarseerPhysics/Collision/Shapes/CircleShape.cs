// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A circle centred on its body's position.

using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// Farseer's CircleShape also has a local Position offset.
    /// </summary>
    public class CircleShape : Shape
    {
        public CircleShape(float radius, float density)
            : base(density)
        {
            Radius = radius;
        }

        public float Radius { get; set; }

        public override ShapeType ShapeType
        {
            get { return ShapeType.Circle; }
        }

        internal override float Area
        {
            get { return MathF.PI * Radius * Radius; }
        }

        internal override void GetLocalBounds(out Vector2 lower, out Vector2 upper)
        {
            lower = new Vector2(-Radius, -Radius);
            upper = new Vector2(Radius, Radius);
        }
    }
}
