using FarseerPhysics.Dynamics;

namespace Syriren.Game.Actor
{
    /// <summary>
    /// The collision categories (Farseer Category bits) of the game's fixtures. Fixture code that
    /// writes raw Category.CatN uses these same bits.
    /// </summary>
    public static class CollisionCategory
    {
        /// <summary>Cat1: the level's static collision (CollisionLayer tiles): walls, ceiling.</summary>
        public const Category Level = Category.Cat1;
        /// <summary>Cat2: the player's paddle (balls bounce on it, pickups and enemy projectiles hit it).</summary>
        public const Category Paddle = Category.Cat2;
        /// <summary>Cat3: enemies (Character): hit by the ball's round fixture and friendly projectiles.</summary>
        public const Category Enemy = Category.Cat3;
        /// <summary>Cat4: another target of the ball's round fixture and of friendly projectiles.</summary>
        public const Category Target = Category.Cat4;
        /// <summary>Cat5: bricks (Block): the ball bounces on them, friendly projectiles hit them.</summary>
        public const Category Brick = Category.Cat5;
        /// <summary>Cat6: pickups (they collide with the paddle only).</summary>
        public const Category Pickup = Category.Cat6;
        /// <summary>Cat8: bumpers (a ball bouncing on one is bumped).</summary>
        public const Category Bumper = Category.Cat8;
        /// <summary>Cat9: the player's projectiles (fireballs).</summary>
        public const Category FriendlyProjectile = Category.Cat9;
        /// <summary>Cat10: enemy projectiles (they collide with the level and the paddle).</summary>
        public const Category EnemyProjectile = Category.Cat10;
        /// <summary>Cat11: triggers and village doors.</summary>
        public const Category Trigger = Category.Cat11;
        /// <summary>Cat12: the ball's round fixture (hits enemies, targets, other balls).</summary>
        public const Category BallRound = Category.Cat12;
        /// <summary>Cat13: the ball's box fixture (bounces on the level, the paddle, bricks).</summary>
        public const Category BallBox = Category.Cat13;
        /// <summary>Cat14: a target whose hit counts as hurting (resets the ball's magic refill count).</summary>
        public const Category HurtTarget = Category.Cat14;
        /// <summary>Cat15: pits (Daddy Slime may hop across them).</summary>
        public const Category Pit = Category.Cat15;
        /// <summary>Cat16: the magnet field (balls pass through it).</summary>
        public const Category MagnetField = Category.Cat16;

        /// <summary>Either fixture of a ball.</summary>
        public const Category Ball = BallRound | BallBox;
        /// <summary>An enemy that plays as a paddle (Evil Guard): balls bounce on it going up and hurt it.</summary>
        public const Category EnemyPaddle = Paddle | Enemy;

        // names the paddle uses
        /// <summary>What blocks the paddle: the level walls (its limits are found by ray casts on them).</summary>
        public const Category Block = Level;
        /// <summary>The level walls: the paddle does not collide with them (it is clamped to its limits).</summary>
        public const Category Wall = Level;
        /// <summary>Projectiles that hit the paddle.</summary>
        public const Category Projectile = EnemyProjectile;
        /// <summary>The paddle's own shots: they never stop it.</summary>
        public const Category Cannonball = FriendlyProjectile;
        /// <summary>The paddle's fixture around balls stuck to it.</summary>
        public const Category BlobBall = BallBox;
    }
}
