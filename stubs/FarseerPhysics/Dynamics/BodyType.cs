// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Static bodies never move; kinematic bodies move by their LinearVelocity and are never pushed;
// dynamic bodies move and are pushed out of what they hit.

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }
}
