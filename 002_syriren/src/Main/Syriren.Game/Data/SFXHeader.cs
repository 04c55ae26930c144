/*
 * Holds the sound effect assets as one array of content paths, where an entry's position is its
 * sound id. The loading code takes the paths from here, and callers such as LeaderboardMenu pass a
 * SoundIDs member cast to int. So the enum and this array must list the same sounds in the same
 * order.
 */
namespace Syriren.Game.Data
{
    /// <summary>
    /// Sound effect assets loaded by AudioManager.Init, in the order of Syriren.Engine.Audio.SoundIDs:
    /// PlaySound(i) plays Sounds[i].
    /// </summary>
    public static class SFXHeader
    {
        /// <summary>
        /// There are 69 entries, indexed 0 to 68. The trailing numbers are plain comments that
        /// nothing checks, so inserting or removing a path shifts every later index, and the
        /// matching SoundIDs member must move with it. For example, the MenuBack and MenuMove
        /// sounds that LeaderboardMenu plays only stay right while their enum values still match
        /// these positions. Each doubled backslash in a normal C# string literal is one path
        /// separator. Because the array is readonly, the field cannot be given a new array, but its
        /// elements can still be replaced.
        /// </summary>
        public static readonly string[] Sounds = new string[]
        {
            "Audio\\SFX\\WorldMapNewWorld",                            // 0
            "Audio\\SFX\\PaddleBounce",                                // 1
            "Audio\\SFX\\PaddleThrowBall",                             // 2
            "Audio\\SFX\\PaddleWarpIn",                                // 3
            "Audio\\SFX\\PaddleMagicRefill",                           // 4
            "Audio\\SFX\\SpellFireball",                               // 5
            "Audio\\SFX\\BallLost",                                    // 6
            "Audio\\SFX\\BallVanish",                                  // 7
            "Audio\\SFX\\SpellWind",                                   // 8
            "Audio\\SFX\\SpellCannonball",                             // 9
            "Audio\\SFX\\SpellControlBall",                            // 10
            "Audio\\SFX\\ChildBeam",                                   // 11
            "Audio\\SFX\\PickupCoin",                                  // 12
            "Audio\\SFX\\PickupKey",                                   // 13
            "Audio\\SFX\\PickupLife",                                  // 14
            "Audio\\SFX\\PickupPotion",                                // 15
            "Audio\\SFX\\EnemyPushBack",                               // 16
            "Audio\\SFX\\PickupAmulet",                                // 17
            "Audio\\SFX\\PickupPenalty",                               // 18
            "Audio\\SFX\\GateOpen",                                    // 19
            "Audio\\SFX\\VillageDoor",                                 // 20
            "Audio\\SFX\\CountPoints",                                 // 21
            "Audio\\SFX\\NPCKnead",                                    // 22
            "Audio\\SFX\\BlockHit",                                    // 23
            "Audio\\SFX\\BubblePop",                                   // 24
            "Audio\\SFX\\RuneActivate",                                // 25
            "Audio\\SFX\\FinalBossBlowUp",                             // 26
            "Audio\\SFX\\FinalBossShoot",                              // 27
            "Audio\\SFX\\FinalBossSlash",                              // 28
            "Audio\\SFX\\FinalBossSummon",                             // 29
            "Audio\\SFX\\FinalBossTeleportIn",                         // 30
            "Audio\\SFX\\FinalBossTeleportOut",                        // 31
            "Audio\\SFX\\GrimReaperDeflect",                           // 32
            "Audio\\SFX\\GrimReaperSlash",                             // 33
            "Audio\\SFX\\EnemyDeath",                                  // 34
            "Audio\\SFX\\GhostTeleport",                               // 35
            "Audio\\SFX\\EvilGuardDeath",                              // 36
            "Audio\\SFX\\EvilGuardPush",                               // 37
            "Audio\\SFX\\Bumper",                                      // 38
            "Audio\\SFX\\HitEnemy",                                    // 39
            "Audio\\SFX\\BlockBreak",                                  // 40
            "Audio\\SFX\\HitSpark",                                    // 41
            "Audio\\SFX\\GrimReaperPoint",                             // 42
            "Audio\\SFX\\GrimReaperBlowUp",                            // 43
            "Audio\\SFX\\EyeOfBeholderLaserStart",                     // 44
            "Audio\\SFX\\EyeOfBeholderLaser",                          // 45
            "Audio\\SFX\\EyeOfBeholderStone",                          // 46
            "Audio\\SFX\\EyeOfBeholderDead",                           // 47
            "Audio\\SFX\\WorldMapStep",                                // 48
            "Audio\\SFX\\MenuBack",                                    // 49
            "Audio\\SFX\\MenuAccept",                                  // 50
            "Audio\\SFX\\MenuMove",                                    // 51
            "Audio\\SFX\\PauseMenuShow",                               // 52
            "Audio\\SFX\\OptionValueChange",                           // 53
            "Audio\\SFX\\TitleAppear",                                 // 54
            "Audio\\SFX\\TitleHit",                                    // 55
            "Audio\\SFX\\TitleImpact",                                 // 56
            "Audio\\SFX\\Spit",                                        // 57
            "Audio\\SFX\\GenericSFX_GMedaddyslimehop",                 // 58
            "Audio\\SFX\\GenericSFX_GMedaddyslimecrushprep",           // 59
            "Audio\\SFX\\BoulderHit",                                  // 60
            "Audio\\SFX\\GenericSFX_GMedaddyslimeslimerelease",        // 61
            "Audio\\SFX\\GenericSFX_GMedaddyslimeblowup",              // 62
            "Audio\\SFX\\ShopPurchase",                                // 63
            "Audio\\SFX\\PaddleShrink",                                // 64
            "Audio\\SFX\\ThroneAppear",                                // 65
            "Audio\\SFX\\ThroneExclaim",                               // 66
            "Audio\\SFX\\ThroneSpearHit",                              // 67
            "Audio\\SFX\\ThroneSparkle",                               // 68
        };
    }
}
