using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.System.Helper
{
    public static class GameObjectSpawner
    {
        public static Syriren.Engine.GameObject2d Spawn(string i_sTemplate, Vector3 i_vPosition) { return null; }
    }
}
