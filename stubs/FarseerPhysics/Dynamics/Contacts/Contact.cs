// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A touching pair of fixtures. Manifold is a public field so that callers can edit its normal.

using FarseerPhysics.Collision;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        public Manifold Manifold;

        /// <summary>The last sub-step of the current step in which the pair touched.</summary>
        internal int LastTouch;

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            Enabled = true;
        }

        public Fixture FixtureA { get; private set; }

        public Fixture FixtureB { get; private set; }

        /// <summary>False when an OnCollision handler vetoed the contact this step: no response.</summary>
        public bool Enabled { get; set; }
    }
}
