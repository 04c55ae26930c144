using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Actor.Objects
{
    public static class GfxEnums   // Door.cs (no cast -> const int)
    {
        public const int DOOR_SIDE_CLOSED = 0, DOOR_SIDE_HALF_CLOSED = 1, DOOR_SIDE_OPENING = 2, DOOR_TOP_CLOSED = 3, DOOR_TOP_HALF_CLOSED = 4, DOOR_TOP_OPENING = 5;
    }
}
