// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A box. Collision uses the axis-aligned bounds of Vertices (the game only makes boxes with
// angle 0). SetAsBox may be called again on a live fixture (the paddle resizes itself that way).

using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision.Shapes
{
    public class PolygonShape : Shape
    {
        private readonly Vertices m_vertices = new Vertices();

        public PolygonShape(float density)
            : base(density)
        {
        }

        public override ShapeType ShapeType
        {
            get { return ShapeType.Polygon; }
        }

        /// <summary>The four corners in body-local pixels.</summary>
        public Vertices Vertices
        {
            get { return m_vertices; }
        }

        /// <summary>A box of half-extents (halfWidth, halfHeight) centred on the body-local point
        /// center, turned by angle radians.</summary>
        public void SetAsBox(float halfWidth, float halfHeight, Vector2 center, float angle)
        {
            float cos = MathF.Cos(angle);
            float sin = MathF.Sin(angle);
            Vector2[] corners =
            {
                new Vector2(-halfWidth, -halfHeight),
                new Vector2(-halfWidth, halfHeight),
                new Vector2(halfWidth, halfHeight),
                new Vector2(halfWidth, -halfHeight),
            };
            m_vertices.Clear();
            foreach (Vector2 c in corners)
            {
                m_vertices.Add(center + new Vector2(c.X * cos - c.Y * sin, c.X * sin + c.Y * cos));
            }
        }

        internal override float Area
        {
            get
            {
                GetLocalBounds(out Vector2 lower, out Vector2 upper);
                return (upper.X - lower.X) * (upper.Y - lower.Y);
            }
        }

        internal override void GetLocalBounds(out Vector2 lower, out Vector2 upper)
        {
            if (m_vertices.Count == 0)
            {
                lower = upper = Vector2.Zero;
                return;
            }
            lower = upper = m_vertices[0];
            for (int i = 1; i < m_vertices.Count; ++i)
            {
                lower = Vector2.Min(lower, m_vertices[i]);
                upper = Vector2.Max(upper, m_vertices[i]);
            }
        }
    }
}
