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
    public class Rune : Syriren.Engine.Actor2d
    {
        public enum Colors { Blue, Green, Red, Yellow, Count }
    }
    public class Block : Syriren.Game.Actor.Character
    {
        public bool ShieldBlock { get; set; }
        public bool Breakable { get; set; }
        public bool Rampart { get; set; }
        public bool NeededForLevelEnd { get; set; }
        public bool IsCage { get; set; }
        public Syriren.Engine.GameObjectLink ActivateLink { get; set; }
    }
    public class RubyBlock : Block { }
    public class Bubble : Syriren.Engine.Actor2d
    {
        public bool IsPopped { get { return false; } }
    }
}
