using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren
{
    /// used from Syriren.Engine.* AND from Syriren.Game.* files that do not import Syriren.Engine -> must live in `Syriren`
    public static class Constants
    {
        public static readonly Vector2 GAME_SCREENSIZE = new Vector2(384, 216);
        public const bool USEBIGFILE = false;
    }
}
