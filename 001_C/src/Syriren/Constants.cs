using Microsoft.Xna.Framework;

namespace Syriren
{
    public static class Constants
    {
        /// <summary>
        /// Virtual screen size: everything is drawn into a render target of this size,
        /// then shown at an integer scale (see Renderer).
        /// </summary>
        public static readonly Vector2 GAME_SCREENSIZE = new Vector2(384, 216);

        /// <summary>
        /// Content comes from loose .xnb files, not from a packed big file.
        /// </summary>
        public const bool USEBIGFILE = false;
    }
}
