// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// The two callback types the game hands to the world.

using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    /// <summary>Called when a contact begins: fixtureA is the fixture the handler was added to,
    /// fixtureB the other one. Returning false vetoes the contact for this step (no response; it is
    /// reported again next step if the shapes still overlap).</summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>Called for a fixture that a ray hits. Return -1 to ignore this hit, 0 to stop the ray,
    /// the given fraction to clip the ray there, 1 to go on.</summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);
}
