/*
 * Holds static dialog tables for village NPCs and small save-game queries about the four sacred
 * children. HELPLINES, THANKLINES and CHATTYLINES each hold one entry per distinct NPCType value,
 * from Unknown through Cow in enum order. DIA_NO_LINE or null marks types that have no line. The
 * child queries read flags from GameInfo.Singleton.Save, so they reflect whatever the save holds
 * at the time of the call.
 */
using System.Collections.Generic;
using static Syriren.Game.Actor.Objects.Rune;
using Syriren.Engine.System.Localisation;

namespace Syriren.Game.Data
{
    public class NPCDialogData
    {
        #region npcDialogData
        public static readonly int[] CHILD_COLORS = { 71, 72, 73, 74 };

        /// <summary>
        /// Alias members reuse an existing value, so Npc01, MayorRescuable and the others resolve
        /// to the same table positions as the type they name.
        /// </summary>
        public enum NPCType
        {
            Unknown = 0,
            Barman,
            Dog,
            Gatekeeper,
            Homeless,
            Kid,
            Mason,
            Mayor,
            Peasant,
            PeasantsDaughter,
            ShopKeeper,
            Villager,
            VillagerWoman,
            WaterMillBoss,
            Welcomer,
            ChildBlue,
            ChildGreen,
            ChildRed,
            ChildYellow,
            Cow,
            Npc01 = Unknown,
            Npc02 = Barman,
            MayorRescuable = Mayor,
            RampBuilder = Mason,
            Builder = Mason,
        }

        /// <summary>
        /// Marks positions in HELPLINES and THANKLINES where the type has no line.
        /// </summary>
        public const int DIA_NO_LINE = -1;

        public static readonly int[] HELPLINES =
        {
            DIA_NO_LINE, 75, 76, DIA_NO_LINE, 77, 78, 79, DIA_NO_LINE, 80, 81, 82, 83, 84, 85, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE
        };

        public static readonly int[] THANKLINES =
        {
            DIA_NO_LINE, 86, 87, DIA_NO_LINE, 88, 89, 90, DIA_NO_LINE, 91, 92, 93, 94, 95, 96, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE, DIA_NO_LINE
        };

        /// <summary>
        /// Holds one array of one or more entries per type. The null entries, at the positions of
        /// Unknown and Mason, mean no chatty line, so readers must check for null before indexing.
        /// </summary>
        public static readonly int[][] CHATTYLINES =
        {
            null,
            new int[]{ 97 },
            new int[]{ 98 },
            new int[]{ 99, 100, 101 },
            new int[]{ 102 },
            new int[]{ 103 },
            null,
            new int[]{ 104 },
            new int[]{ 105 },
            new int[]{ 106 },
            new int[]{ 107 },
            new int[]{ 108 },
            new int[]{ 109 },
            new int[]{ 110 },
            new int[]{ 111, 112 },
            new int[]{ 113 },
            new int[]{ 114 },
            new int[]{ 115 },
            new int[]{ 116 },
            new int[]{ 117 }
        };
        #endregion

        /// <summary>
        /// True only when all four of the save's first sacred-child flags are set.
        /// </summary>
        public static bool AllChildrenSaved()
        {
            return GetNbChildrenSaved() == 4;
        }
        
        /// <summary>
        /// Counts the set flags among the first four entries of m_sacredChildSaved, so that array
        /// must hold at least four.
        /// </summary>
        public static int GetNbChildrenSaved(){
            var save = GameInfo.Singleton.Save;
            
            int numChildrenSaved = 0;
            for (int i = 0; i < 4; ++i)
            {
                if (save.m_sacredChildSaved[i])
                {
                    numChildrenSaved += 1;
                }
            }
            
            return numChildrenSaved;
        }

        /// <summary>
        /// Returns the first flagged colour in Colors order, so when several flags are set the
        /// lowest index wins. Callers must compare the result with Colors.Count before using it.
        /// </summary>
        public static Colors JustSavedASacredChild()
        {
            SaveGame save = GameInfo.Singleton.Save;

            for (int i = 0; i < (int)Colors.Count; ++i)
            {
                if (save.m_justSavedSacredChild[i])
                {
                    return (Colors)(i);
                }
            }

            return Colors.Count;//we send a default but its not a valid value
        }

        /// <summary>
        /// Builds a new list on each call, with Yes at index 0 and No at index 1.
        /// </summary>
        public static List<string> GetYesNoChoices()
        {
            return new List<string>() {
                LocManager.Singleton.GetString( 222 ),  // Yes
                LocManager.Singleton.GetString( 223 )   // No
            };
        }
        
    }
}
