using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.System.Stats
{
    public static class Stats
    {
        public static void Init(ContentManager i_content) { }
        public static void Tick(GameTime i_gameTime) { }
    }
}
