using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.System.Helper
{
    public static class Helpers
    {
        public static string PROJECT_NAME;
        public static global::System.Type GetType(string i_sTypeName) { return null; }
    }
}
