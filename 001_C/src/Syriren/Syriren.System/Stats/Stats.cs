using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Syriren.System.Stats
{
    /// <summary>
    /// Engine statistics hook, started and ticked by the game. The game reads no statistic, so none is kept.
    /// </summary>
    public static class Stats
    {
        public static void Init(ContentManager i_content)
        {
        }

        public static void Tick(GameTime i_gameTime)
        {
        }
    }
}
