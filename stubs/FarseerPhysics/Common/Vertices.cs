// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// A polygon's points, in body-local pixels.

using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// Farseer's Vertices adds helpers such as GetArea; none here.
    /// </summary>
    public class Vertices : List<Vector2>
    {
    }
}
