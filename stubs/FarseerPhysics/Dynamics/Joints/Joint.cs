// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Base of the joints a World enforces after each sub-step (World.AddJoint).

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        internal abstract void Enforce();
    }
}
