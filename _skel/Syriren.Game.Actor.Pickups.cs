using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Actor.Pickups
{
    public class PickupTypes
    {
        // value constraints: Paddle.cs indexes m_amuletPickedUp[(int)type - 13] -> AmuletBlue == 13 (Blue,Green,Red,Yellow contiguous);
        // Boss.cs: amulets < PotionHealthBig
        public enum PickupType { Coin, Gem, Potion, Shrink, Death, Glue, FastBall, Steal, DrainMagic, NoDamage, Key, Life, Fairy, AmuletBlue = 13, AmuletGreen, AmuletRed, AmuletYellow, PotionHealthBig }
        public enum eType { EXTRA_HEART }      // VARIANT
        public static string[] m_pickupTemplates;
    }
}
