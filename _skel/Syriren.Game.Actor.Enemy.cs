using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Actor.Enemy
{
    public enum SlimeAnimations { DEATH, HOP_BACK, HOP_THERE, IDLE, LAUNCH, POST_HOP }   // Slime.cs (VARIANT animation ids)
    public enum AnimationType { Death, Drop, Finish, Walk }                              // WolfKid.cs (VARIANT animation ids)
}
