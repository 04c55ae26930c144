// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A rigid body in pixel units. It never rotates. Make one with World.CreateBody.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;

namespace FarseerPhysics.Dynamics
{
    public class Body
    {
        private readonly List<Fixture> m_fixtures = new List<Fixture>();

        /// <summary>The world holding the body; null once removed.</summary>
        internal World World;

        /// <summary>Position at the start of the current sub-step.</summary>
        internal Vector2 PreviousPosition;

        internal Body(World world, Vector2 position, BodyType bodyType, object userData)
        {
            World = world;
            Position = position;
            PreviousPosition = position;
            BodyType = bodyType;
            UserData = userData;
            Enabled = true;
            Awake = true;
        }

        /// <summary>World position in pixels. Setting it teleports the body.</summary>
        public Vector2 Position { get; set; }

        /// <summary>Pixels per second.</summary>
        public Vector2 LinearVelocity { get; set; }

        public BodyType BodyType { get; set; }

        /// <summary>A disabled body neither moves nor collides, and raycasts and queries skip it.</summary>
        public bool Enabled { get; set; }

        /// <summary>A bullet bounces off non-bullet dynamic bodies as if they could not move (the ball
        /// must not push the paddle, bricks or enemies). Every body is swept by sub-stepping anyway.</summary>
        public bool IsBullet { get; set; }

        /// <summary>Kept for the callers; bodies never sleep in the stand-in.</summary>
        public bool Awake { get; set; }

        public object UserData { get; set; }

        public List<Fixture> FixtureList
        {
            get { return m_fixtures; }
        }

        public Fixture CreateFixture(Shape shape, object userData)
        {
            Fixture fixture = new Fixture(this, shape, userData);
            m_fixtures.Add(fixture);
            return fixture;
        }

        /// <summary>Stops the body.</summary>
        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
        }

        /// <summary>True while the body is in a world, enabled.</summary>
        internal bool IsActive
        {
            get { return World != null && Enabled; }
        }

        /// <summary>Density times area of the fixtures (1 if there are none).</summary>
        internal float Mass
        {
            get
            {
                float mass = 0f;
                foreach (Fixture fixture in m_fixtures)
                {
                    mass += fixture.Shape.Density * fixture.Shape.Area;
                }
                return mass > 0f ? mass : 1f;
            }
        }
    }
}
