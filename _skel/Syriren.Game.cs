using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game
{
    /// EvilGuard.cs: (Category)Game.WorldCollision.CollisionGroup.X
    public class WorldCollision { public enum CollisionGroup { PLAYER, BALL, WALL, EVILGUARD } }

    /// Door.cs: Messages.OPEN / Messages.WARP (int message ids)
}
