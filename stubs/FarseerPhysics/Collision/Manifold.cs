// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Where a contact touches. Bodies never rotate here, so "local" values are world values:
// LocalNormal is the unit normal pointing from the contact's FixtureA towards FixtureB,
// LocalPoint is a world point of the touching region. FixtureA is the less mobile fixture (static,
// then kinematic, then dynamic, then bullet), else the older one; so the normal of a wall or brick
// contact points from the wall towards what hit it. Plain fields: the ball code edits LocalNormal
// inside OnCollision and the world then responds along the edited normal.

using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public struct Manifold
    {
        public Vector2 LocalNormal;
        public Vector2 LocalPoint;
    }
}
