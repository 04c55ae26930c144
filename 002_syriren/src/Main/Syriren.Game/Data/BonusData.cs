/*
 * Holds the bonus constants and the bonus table, and decides whether a bonus was earned by
 * checking that one GameInfo counter is zero.
 */
using Syriren.Game;

namespace Syriren.Game.Data
{
    public class BonusData
    {
        public static int    BIGSTAR_BONUS_COINS = 5000;
        public static int    BIGSTAR_BONUS_POINTS = 5000;

        /// <summary>
        /// Frugal, Hoarder, Perfect and Immortal each need their counter at 0. CompleteWorld,
        /// CompleteLevel and any other value always count as earned.
        /// </summary>
        public static bool CompletedBonus(BonusType i_bonusType)
        {
            GameInfo l_gameInfo = GameInfo.Singleton;
            switch (i_bonusType)
            {
                case BonusType.Frugal: return (l_gameInfo.MoneySpentInWorld == 0);
                case BonusType.Hoarder: return (l_gameInfo.PickupsLostInLevel == 0);
                case BonusType.Perfect: return (l_gameInfo.BallsLostInLevel == 0);
                case BonusType.Immortal: return (l_gameInfo.BallsLostInWorld == 0);
            }
            return true;
        }

        public enum BonusType
        {
            CompleteWorld,
            Immortal,
            Frugal,
            CompleteLevel,
            Perfect,
            Hoarder,
        }

         public struct Bonus
         {
             public Bonus(int i_name, int i_value, bool i_bWorldBonus)
             {
                 Name = i_name;
                 Value = i_value;
                 WorldBonus = i_bWorldBonus;
             }

             public int Name;
             public int Value;
             public bool WorldBonus;
         }

         /// <summary>
         /// Six entries, as many as BonusType has members. The three flagged as world bonuses come
         /// first, as CompleteWorld, Immortal and Frugal do in the enum.
         /// </summary>
         public static readonly Bonus[] Bonuses = { new Bonus(189, 100, true),
                                                    new Bonus(190, 1000, true),
                                                    new Bonus(191, 100, true),
                                                    new Bonus(189, 25, false),
                                                    new Bonus(192, 50, false),
                                                    new Bonus(193, 25, false)};
    }
}
