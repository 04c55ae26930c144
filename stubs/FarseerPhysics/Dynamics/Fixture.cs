// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A shape attached to a body, with its collision filter, restitution and contact callback.

using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    public class Fixture
    {
        private static int s_nextId;

        internal readonly int Id;

        internal Fixture(Body body, Shape shape, object userData)
        {
            Id = ++s_nextId;
            Body = body;
            Shape = shape;
            UserData = userData;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
        }

        public Body Body { get; private set; }

        /// <summary>The live shape: changing it (PolygonShape.SetAsBox) changes the collider.</summary>
        public Shape Shape { get; private set; }

        public ShapeType ShapeType
        {
            get { return Shape.ShapeType; }
        }

        /// <summary>The bits this fixture is (default Cat1).</summary>
        public Category CollisionCategories { get; set; }

        /// <summary>The bits this fixture collides with (default All).</summary>
        public Category CollidesWith { get; set; }

        /// <summary>Kept for the callers; the stand-in does not model friction.</summary>
        public float Friction { get; set; }

        /// <summary>Bounciness, 0..1; a contact uses the larger of its two fixtures' values.</summary>
        public float Restitution { get; set; }

        public object UserData { get; set; }

        /// <summary>Called when a contact of this fixture begins (see OnCollisionEventHandler).</summary>
        public OnCollisionEventHandler OnCollision;

        /// <summary>Bounds in world pixels at the body's current position.</summary>
        internal AABB GetBounds()
        {
            return GetBoundsAt(Body.Position);
        }

        internal AABB GetBoundsAt(Vector2 bodyPosition)
        {
            Shape.GetLocalBounds(out Vector2 lower, out Vector2 upper);
            AABB box;
            // Only the body's position is added here. In Farseer, fixture bounds follow the body's
            // rotation, but this stub ignores rotation.
            box.LowerBound = bodyPosition + lower;
            box.UpperBound = bodyPosition + upper;
            return box;
        }

        internal bool ShouldCollide(Fixture other)
        {
            return (CollidesWith & other.CollisionCategories) != 0
                && (other.CollidesWith & CollisionCategories) != 0;
        }

        /// <summary>Runs every handler; false if any of them vetoes.</summary>
        internal bool RaiseOnCollision(Fixture other, Contact contact)
        {
            OnCollisionEventHandler handlers = OnCollision;
            if (handlers == null)
            {
                return true;
            }
            bool accept = true;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                accept &= ((OnCollisionEventHandler)handler)(this, other, contact);
            }
            return accept;
        }
    }
}
