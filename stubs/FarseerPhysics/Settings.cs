// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Tuning values of the stand-in world. Units are pixels and seconds.

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>No body moves further than this in one sub-step, so a fast ball cannot skip
        /// through a thin wall or brick (the game's smallest collider is a few pixels thick).</summary>
        public static float MaxSubStepDistance = 2f;

        /// <summary>Upper bound on the sub-steps of one World.Step.</summary>
        public static int MaxSubSteps = 64;

        /// <summary>Two shapes this close (or overlapping) keep an existing contact alive.</summary>
        public static float ContactSlop = 0.05f;
    }
}
