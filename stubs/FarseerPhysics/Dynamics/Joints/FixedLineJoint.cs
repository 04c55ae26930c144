// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Keeps a body on the line through a world anchor along an axis (the paddle slides horizontally on
// one): after every sub-step the body's position is projected onto the line and the part of its
// velocity across the line is removed.

using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    public class FixedLineJoint : Joint
    {
        public FixedLineJoint(Body body, Vector2 worldAnchor, Vector2 axis)
        {
            Body = body;
            WorldAnchor = worldAnchor;
            Axis = axis == Vector2.Zero ? Vector2.UnitX : Vector2.Normalize(axis);
        }

        public Body Body { get; private set; }

        public Vector2 WorldAnchor { get; set; }

        /// <summary>Unit direction of the line.</summary>
        public Vector2 Axis { get; private set; }

        internal override void Enforce()
        {
            if (Body == null || !Body.Enabled)
            {
                return;
            }
            // Set outright here. Farseer's joint is solved with impulses instead.
            Body.Position = WorldAnchor + Axis * Vector2.Dot(Body.Position - WorldAnchor, Axis);
            Body.LinearVelocity = Axis * Vector2.Dot(Body.LinearVelocity, Axis);
        }
    }
}
