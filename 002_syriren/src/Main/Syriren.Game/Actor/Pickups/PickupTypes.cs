namespace Syriren.Game.Actor.Pickups
{
    /// <summary>
    /// The kinds of pickup and the template each one is spawned from (drops of bricks, enemies,
    /// bosses and the fairy). The good ones come first; Shrink..NoDamage are curses; the amulets
    /// follow in the sacred children's order (Paddle indexes m_amuletPickedUp by type - AmuletBlue).
    /// </summary>
    public static class PickupTypes
    {
        public enum PickupType
        {
            Coin = 0,
            Gem,
            Potion,
            Key,
            Life,
            Fairy,              // releases a fairy that sprinkles coins, gems, potions and lives
            Shrink = 6,
            Death,
            Glue,
            FastBall,
            Steal,
            DrainMagic,
            NoDamage = 12,
            AmuletBlue = 13,
            AmuletGreen,
            AmuletRed,
            AmuletYellow = 16,
            PotionHealthBig = 17,   // first value with no template: a boss whose DropType is this drops nothing
        }

        /// <summary>Template asset of each PickupType below PotionHealthBig, in enum order.</summary>
        public static string[] m_pickupTemplates = new string[]
        {
            "2d\\Actor2d\\Pickups\\Coin",
            "2d\\Actor2d\\Pickups\\Gem",
            "2d\\Actor2d\\Pickups\\Potion",
            "2d\\Actor2d\\Pickups\\Key",
            "2d\\Actor2d\\Pickups\\Life",
            "2d\\Actor2d\\Pickups\\Fairy",
            "2d\\Actor2d\\Pickups\\Shrink",
            "2d\\Actor2d\\Pickups\\Death",
            "2d\\Actor2d\\Pickups\\Glue",
            "2d\\Actor2d\\Pickups\\FastBall",
            "2d\\Actor2d\\Pickups\\Steal",
            "2d\\Actor2d\\Pickups\\DrainMagic",
            "2d\\Actor2d\\Pickups\\NoDamage",
            "2d\\Actor2d\\Pickups\\AmuletBlue",
            "2d\\Actor2d\\Pickups\\AmuletGreen",
            "2d\\Actor2d\\Pickups\\AmuletRed",
            "2d\\Actor2d\\Pickups\\AmuletYellow",
        };
    }
}
