/*
 * Describes what repairing each village section changes, in a static table indexed by the numeric
 * value of VillageSections. Each row holds a price, a reward, tile layers to show and hide,
 * collision tiles to rewrite, and scene objects to switch on or off. GetRewardForRepair reads a
 * row's reward and swaps a Rampart reward for ExtraLife while the rampart still has HP.
 * ApplyLayerChanges reads the active scene and the save game. It first sets the four sacred
 * children NPCs active from the save's flags, then applies every section's row according to that
 * section's repair flag.
 */
using Syriren.Engine;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;
using Syriren.Game.Actor;
using Microsoft.Xna.Framework;
using Syriren.Game.Shop;

namespace Syriren.Game.Data
{
    public class VillageData
    {
        public const int RAMPART_PRICE = 150;

        #region STRUCTS
        /// <summary>
        /// The numeric values index both ms_sSectionInfo and the save's m_repairStates, so the
        /// order here must match the table's row order. Count (11) bounds the loop in
        /// ApplyLayerChanges. None is 12 and Ramp is declared equal to it, so neither has a table
        /// row.
        /// </summary>
        public enum VillageSections : int
        {
            Farm,       //0
            DogHouse,   //1
            Pound,      //2
            Watermill,  //3
            Tent,       //4
            Mayor,      //5
            Shop,       //6
            Tavern,     //7
            Statue,     //8
            House1,     //9
            House2,     //10
            Count,
            None,
            Ramp = None
        };
        /// <summary>
        /// One row of ms_sSectionInfo. ApplyLayerChanges checks CollisionsTiles, ShowObjects and
        /// HideObjects for null, so a row may leave them out. It reads FixedLayers.Length and
        /// BrokenLayers.Length without a check, so those two must always be given.
        /// </summary>
        public struct VillageLayerInfo
        {
            public int Price;
            public ShopItems.ItemType RewardType;
            public byte[] FixedLayers;          // Layers to make VISIBLE
            public byte[] BrokenLayers;         // Layers to make NON-VISIBLE
            public Vector2[] CollisionsTiles;   // Tiles that need their collision removed
            public string[] ShowObjects;        // Gameobjects that must be activated
            public string[] HideObjects;        // Gameobjects that must be deactivated

            /// <summary>
            /// Stores the given arrays by reference, without copying them, so the table rows share
            /// the literal arrays built below.
            /// </summary>
            public VillageLayerInfo(int i_price, ShopItems.ItemType i_rewardType, byte[] i_fixedLayers, byte[] i_brokenLayers, Vector2[] i_collisionTiles, string[] i_ShowObjects, string[] i_hideObjects)
            {
                Price = i_price;
                RewardType = i_rewardType;
                FixedLayers = i_fixedLayers;
                BrokenLayers = i_brokenLayers;
                CollisionsTiles = i_collisionTiles;
                ShowObjects = i_ShowObjects;
                HideObjects = i_hideObjects;
            }
        }

        #endregion
        #region STATIC_FIELDS

        /// <summary>
        /// Eleven rows, one per section from Farm to House2, in enum order; row i is found as
        /// ms_sSectionInfo[(int)section]. The layer bytes are ids passed to Playfield.GetTileLayer.
        /// The vectors are (X, Y) indexes into the collision layer's TileMap. The strings are
        /// object names looked up in the active scene. For example, Tavern (7) costs 350, rewards
        /// WheelIconFood, and shows layers 20 and 41 when repaired.
        /// </summary>
        public static readonly VillageLayerInfo[] ms_sSectionInfo =
        {
            // Farm door
            new VillageLayerInfo(350, ShopItems.ItemType.WheelIconFood, new byte[] { 2, 10, 31 }, new byte[] { 11,32 },
                new Vector2[]                                                           
                {
                    new Vector2(55, 19), new Vector2(55, 20), new Vector2(55, 21), new Vector2(55, 22), new Vector2(55, 23),
                    new Vector2(56, 23), new Vector2(66, 19), new Vector2(67, 19), new Vector2(68, 19), new Vector2(68, 20), 
                    new Vector2(66, 23), new Vector2(67, 23), new Vector2(68, 23) 
                }, new string[] { "SmokeFarm", "FarmDoor" }, new string[] { "Peasant" }),
            // Dog house
            new VillageLayerInfo(100, ShopItems.ItemType.WheelIconHearts, new byte[] { 3, 6, 30 }, new byte[] { 7, },
                new Vector2[]                                                           
                {
                    new Vector2(41, 53), new Vector2(42, 53), new Vector2(43, 53), new Vector2(44, 53), new Vector2(41, 56),  
                    new Vector2(42, 56), new Vector2(43, 56), new Vector2(44, 56)
                }, null, null),
            // Dog pound
            new VillageLayerInfo(100, ShopItems.ItemType.WheelIconHearts, new byte[] { 8 }, new byte[] { 9, },
                new Vector2[]                                                           
                {
                    new Vector2(54, 17), new Vector2(54, 18), new Vector2(66, 17), new Vector2(66, 18), new Vector2(67, 17), 
                    new Vector2(67, 18), new Vector2(68, 17), new Vector2(68, 18), new Vector2(54, 31), new Vector2(55, 31), 
                    new Vector2(56, 31), new Vector2(57, 31), new Vector2(58, 31), new Vector2(54, 32), new Vector2(55, 32), 
                    new Vector2(56, 32), new Vector2(57, 32), new Vector2(58, 32), new Vector2(66, 31), new Vector2(67, 31), 
                    new Vector2(68, 31), new Vector2(66, 32), new Vector2(67, 32), new Vector2(68, 32), new Vector2(69, 19), 
                    new Vector2(69, 20), new Vector2(69, 23), new Vector2(69, 24), new Vector2(69, 25), new Vector2(69, 26), 
                    new Vector2(69, 27), new Vector2(69, 29), new Vector2(69, 30), new Vector2(53, 19), new Vector2(53, 20),  
                    new Vector2(53, 21), new Vector2(53, 23), new Vector2(53, 24), new Vector2(53, 27), new Vector2(53, 29),  
                    new Vector2(53, 30)
                }, null, null),
            // Watermill door
            new VillageLayerInfo(350, ShopItems.ItemType.WheelIconFood, new byte[] { 12, 33 }, new byte[] { 13, 34, 35 }, null, new string[] { "Mill", "SmokeMill", "WatermillDoor" },
            new string[] { "WaterMillBoss" }),
            // Tent
            new VillageLayerInfo(1, ShopItems.ItemType.WheelIconMagic, new byte[] { 14, 36 }, new byte[] { 15, },
                new Vector2[]                                                           
                {
                    new Vector2(55, 9), new Vector2(55, 10), new Vector2(55, 11), new Vector2(56, 11), new Vector2(57, 11),  
                    new Vector2(58, 11), new Vector2(58, 10), new Vector2(58, 9), new Vector2(57, 9)
                }, null, null),
            // Mayor door
            new VillageLayerInfo(999, ShopItems.ItemType.WheelIconKeep, new byte[] { 16, 37 }, new byte[] { 17, 38 }, null, new string[] { "SmokeMayor","MayorDoor" }, null),
            // Shop door
            new VillageLayerInfo(750, ShopItems.ItemType.WheelIconMagic, new byte[] { 18, 39 }, new byte[] { 19, 40 },
                new Vector2[]                                                           
                {
                    new Vector2(41, 31), new Vector2(42, 31)
                }, new string[] { "SmokeShop", "ShopDoor" }, new string[] { "ShopKeeper" }),
            // Tavern door
            new VillageLayerInfo(350, ShopItems.ItemType.WheelIconFood, new byte[] { 20, 41 }, new byte[] { 21, 42 },
                new Vector2[]                                                           
                {
                    new Vector2(17, 57), new Vector2(18, 57), new Vector2(19, 57), new Vector2(20, 57), new Vector2(20, 56), 
                }, new string[] { "SmokeTavern", "TavernDoor" }, new string[] { "Barman" }),
            // No rebuild, statue
            new VillageLayerInfo(500, ShopItems.ItemType.WheelIconKeep, new byte[] { 22, 43 }, new byte[] { 23, 44 }, null, null, null),
            // House1 door
            new VillageLayerInfo(250, ShopItems.ItemType.WheelIconHearts, new byte[] { 24, 45 }, new byte[] { 25, 46 }, null, new string[] { "SmokeHouse1", "House1Door" }, 
            new string[] { "Villager" }),
            // House2 door
            new VillageLayerInfo(250, ShopItems.ItemType.WheelIconHearts, new byte[] { 26, 47 }, new byte[] { 27, 48 }, null, new string[] { "SmokeHouse2", "House2Door" }, 
            new string[] { "VillagerWoman" }),
        };
        #endregion

        /// <summary>
        /// Callers must pass a section below Count, because Count, None and Ramp all index past the
        /// 11-row table.
        /// </summary>
        public static ShopItems.ItemType GetRewardForRepair(VillageSections i_section)
        {
            ShopItems.ItemType type = ms_sSectionInfo[(int)i_section].RewardType;

            // A Rampart reward becomes ExtraLife whenever GameInfo reports RampartHP above zero;
            // with zero HP the Rampart reward is kept.
            if (type == ShopItems.ItemType.Rampart
             && GameInfo.Singleton.RampartHP > 0)
            {
                type = ShopItems.ItemType.ExtraLife;
            }

            return type;
        }

        /// <summary>
        /// Needs an active scene and a save whose m_repairStates holds at least Count flags and
        /// whose m_sacredChildSaved holds at least four. With no playfield, only the clear colour
        /// and the NPC step run.
        /// </summary>
        public static void ApplyLayerChanges()
        {
            Scene2d scene = Scene2d.Active;
            Renderer renderer = Renderer.Singleton;
            renderer.ClearColor = Color.Transparent;
            Playfield world = scene.Playfield;
            // Null when there is no playfield; the collision step below checks this before
            // writing.
            TileLayer collisionLayer = world != null ? world.CollisionLayer : null;
            SaveGame save = GameInfo.Singleton.Save;

            // Apply NPC changes (Sacred Children, in the VillageKeep)
            foreach (Syriren.Engine.Graphics.Playfield.GameObjectLayer.GameObjectData go in scene.GameObject2dList)
            {
                if (go.m_gameObject is NPC)
                {
                    NPC objAsNPC = (NPC)go.m_gameObject;
                    // NPCType is cast to NPCDialogData.NPCType so it can be compared with the
                    // child cases.
                    switch ((NPCDialogData.NPCType)objAsNPC.NPCType)
                    {
                        case NPCDialogData.NPCType.ChildBlue:
                            objAsNPC.Active = save.m_sacredChildSaved[0];
                            break;
                        case NPCDialogData.NPCType.ChildRed:
                            objAsNPC.Active = save.m_sacredChildSaved[2];
                            break;
                        case NPCDialogData.NPCType.ChildGreen:
                            objAsNPC.Active = save.m_sacredChildSaved[1];
                            break;
                        case NPCDialogData.NPCType.ChildYellow:
                            objAsNPC.Active = save.m_sacredChildSaved[3];
                            break;
                    }
                }
            }            

            if (world != null)
            {
                // Visits sections 0 to 10, reading row i of the table and flag i of the save
                // together.
                for (int i = 0; i < (int)VillageSections.Count; i++)
                {
                    bool bRepaired = save.m_repairStates[i];

                    // Apply the sections changes
                    for (int j = 0; j < ms_sSectionInfo[i].FixedLayers.Length; j++)
                    {
                        TileLayer layerToModify = world.GetTileLayer(ms_sSectionInfo[i].FixedLayers[j]);
                        if (layerToModify != null)
                        {
                            layerToModify.Hidden = !bRepaired;
                        }
                    }

                    for (int j = 0; j < ms_sSectionInfo[i].BrokenLayers.Length; j++)
                    {
                        TileLayer layerToModify = world.GetTileLayer(ms_sSectionInfo[i].BrokenLayers[j]);
                        if (layerToModify != null)
                        {
                            layerToModify.Hidden = bRepaired;
                        }                        
                    }

                    // Collision tiles are written only for repaired sections; for an unrepaired
                    // section this method leaves them as they are.
                    if (bRepaired == true && ms_sSectionInfo[i].CollisionsTiles != null
                        && collisionLayer != null)
                    {
                        for (int k = 0; k < ms_sSectionInfo[i].CollisionsTiles.Length; k++)
                        {
                            Vector2 tilePos = ms_sSectionInfo[i].CollisionsTiles[k];
                            // TileMap is indexed by X first, then Y, and each listed tile gets id
                            // 1.
                            collisionLayer.TileMap[(int)tilePos.X][(int)tilePos.Y].tileId = 1;
                        }
                    }

                    // Show objects are active only when the section is repaired, and hide objects
                    // only when it is not. For example, a repaired Shop activates SmokeShop and
                    // ShopDoor and deactivates ShopKeeper.
                    if (ms_sSectionInfo[i].ShowObjects != null)
                    {
                        foreach (string name in ms_sSectionInfo[i].ShowObjects)
                        {
                            GameObject2d go = scene.GetGameObject2dByName(name);
                            if (go != null)
                            {
                                go.Active = bRepaired;

                                // NPCs among the show objects also log their resulting Active
                                // state to the console.
                                if (go is NPC)
                                {
                                    NPC npc = (NPC)go;
                                    global::System.Console.WriteLine(string.Format("[VillageState] NPC '{0}' is active: {1}", name, npc.Active));
                                }
                            }
                            else
                            {
                                // A missing object is only logged; the loop goes on with the
                                // remaining names and sections.
                                global::System.Console.WriteLine("[WARNING!] Could not set active state to '" + bRepaired + "' for object: " + name + ". Object was not found in the scene (Peasant, BarMan, etc.)");
                            }
                        }
                    }

                    if (ms_sSectionInfo[i].HideObjects != null)
                    {
                        foreach (string name in ms_sSectionInfo[i].HideObjects)
                        {
                            GameObject2d go = scene.GetGameObject2dByName(name);
                            if (go != null)
                            {
                                go.Active = !bRepaired;
                            }
                            else
                            {
                                // Logs the value that would have been set, which is the inverse of
                                // the repair flag, for a hide object the scene lacks.
                                global::System.Console.WriteLine("[WARNING!] Could not set active state to '" + !bRepaired + "' for object: " + name + ". Object was not found in the scene (Peasant, BarMan, etc.)");
                            }
                        }
                    }
                }
            }
        }
		}
}
