namespace Syriren.Engine.Audio
{
    /// <summary>
    /// Sound ids for AudioManager.PlaySound(int): each value indexes Syriren.Game.Data.SFXHeader.Sounds.
    /// </summary>
    public enum SoundIDs
    {
        /// <summary>
        /// Each value is a position in the sound list. Numbering runs from 0 without gaps, so
        /// inserting or reordering an entry shifts every sound after it. Reordering the list
        /// without this enum plays the wrong sounds.
        /// </summary>
        WorldMapNewWorld = 0,           // world map: the Netherworld icon pops
        PaddleBounce = 1,
        PaddleThrowBall = 2,
        PaddleWarpIn = 3,               // the paddle warps into the level
        PaddleMagicRefill = 4,
        SpellFireball = 5,
        BallLost = 6,
        BallVanish = 7,                 // the ball is hidden (level end, child beam)
        SpellWind = 8,
        SpellCannonball = 9,
        SpellControlBall = 10,
        ChildBeam = 11,
        PickupCoin = 12,
        PickupKey = 13,
        PickupLife = 14,
        PickupPotion = 15,
        EnemyPushBack = 16,
        PickupAmulet = 17,
        PickupPenalty = 18,
        GateOpen = 19,                  // level door / gate opening
        VillageDoor = 20,
        CountPoints = 21,               // level end: points counted
        NPCKnead = 22,
        BlockHit = 23,
        BubblePop = 24,
        RuneActivate = 25,
        FinalBossBlowUp = 26,
        FinalBossShoot = 27,
        FinalBossSlash = 28,
        FinalBossSummon = 29,
        FinalBossTeleportIn = 30,
        FinalBossTeleportOut = 31,
        GrimReaperDeflect = 32,
        GrimReaperSlash = 33,
        EnemyDeath = 34,                // slime, wolf kid, ghost, knight, eyeball
        GhostTeleport = 35,
        EvilGuardDeath = 36,
        EvilGuardPush = 37,
        Bumper = 38,
        HitEnemy = 39,                  // ball or fireball takes a heart off an enemy
        BlockBreak = 40,
        HitSpark = 41,                  // ball hits a wall or a block
        GrimReaperPoint = 42,
        GrimReaperBlowUp = 43,
        EyeOfBeholderLaserStart = 44,
        EyeOfBeholderLaser = 45,
        EyeOfBeholderStone = 46,
        EyeOfBeholderDead = 47,
        WorldMapStep = 48,
        MenuBack = 49,
        MenuAccept = 50,
        MenuMove = 51,
        PauseMenuShow = 52,
        OptionValueChange = 53,
        TitleAppear = 54,
        TitleHit = 55,
        TitleImpact = 56,
        Spit = 57,                      // Daddy Slime
        GenericSFX_GMedaddyslimehop = 58,
        GenericSFX_GMedaddyslimecrushprep = 59,
        BoulderHit = 60,
        GenericSFX_GMedaddyslimeslimerelease = 61,
        GenericSFX_GMedaddyslimeblowup = 62,
        ShopPurchase = 63,
        PaddleShrink = 64,
        ThroneAppear = 65,              // ending throne: a gatekeeper or the king appears
        ThroneExclaim = 66,
        ThroneSpearHit = 67,
        /// <summary>
        /// A new sound goes after the last value, with its list entry added at the same position.
        /// </summary>
        ThroneSparkle = 68,
    }
}
