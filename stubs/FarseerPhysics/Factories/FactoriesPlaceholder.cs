// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// The game names this namespace only in 'using' lines; this class only makes the namespace exist.

namespace FarseerPhysics.Factories
{
    internal static class FactoriesPlaceholder
    {
    }
}
