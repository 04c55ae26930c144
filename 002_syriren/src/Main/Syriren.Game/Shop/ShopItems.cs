/*
 * Defines the items sold in the shop, each with a texture name, description id and price, and
 * applies an item's effect to the global game state when it is granted. GiveItem maps each
 * ItemType to a change on GameInfo.Singleton. The crown instead sets the ending and switches to
 * the Endings context.
 */
using Microsoft.Xna.Framework;
using Syriren.Engine.Context;
using Syriren.Game;
using Syriren.Game.Menu;

namespace Syriren.Game.Shop
{
	public class ShopItems
	{
		/// <summary>
		/// Rampart is the only case that breaks out of the switch and reaches BuildRampart below.
		/// Count and any unlisted value return without effect. The WheelIcon aliases share values
		/// with other members, so passing one runs that member's case.
		/// </summary>
		public static void GiveItem(ShopItems.ItemType i_itemType)
		{
			switch (i_itemType)
			{
			default:
				return;
			case ShopItems.ItemType.BigPotion:
				GameInfo.Singleton.Magic = 100f;
				return;
			case ShopItems.ItemType.ExtraLife:
				// Lives and Keys are increased by one per call, while the Has flags are simply
				// set, so granting one of those twice changes nothing.
				GameInfo.Singleton.Lives++;
				return;
			case ShopItems.ItemType.JewelCrown:
				Endings.Ending = Endings.EndingType.Crown;
				ContextManager.Singleton().SwitchToContext(typeof(Endings).AssemblyQualifiedName, 1.0, Color.Black);
				return;
			case ShopItems.ItemType.LongWand:
				GameInfo.Singleton.HasLongWand = true;
				return;
			case ShopItems.ItemType.Magnet:
				GameInfo.Singleton.HasMagnet = true;
				return;
			case ShopItems.ItemType.MultiBall:
				GameInfo.Singleton.HasMultiball = true;
				return;
			case ShopItems.ItemType.SlowBall:
				GameInfo.Singleton.HasSlowBall = true;
				return;
			case ShopItems.ItemType.StrongBall:
				GameInfo.Singleton.HasStrongball = true;
				return;
			case ShopItems.ItemType.Key:
				GameInfo.Singleton.Keys++;
				return;
			case ShopItems.ItemType.Rampart:
				break;
			case ShopItems.ItemType.Count:
				return;
			}
			GameInfo.Singleton.BuildRampart();
		}

		/// <summary>
		/// Both arrays hold eight entries, the same number as the ItemType values below Count.
		/// </summary>
		public static readonly int[] ms_iItemNames = new int[]
		{
			203,
			204,
			205,
			206,
			207,
			208,
			209,
			210
		};

		public static readonly int[] ms_iCharmNames = new int[]
		{
			203,
			220,
			279,
			280,
			281,
			282,
			209,
			210
		};

		/// <summary>
		/// The entries follow ItemType order from BigPotion to JewelCrown, so any ItemType below
		/// Count can index this table. Key and Rampart come after Count and have no entry.
		/// </summary>
		public static readonly ShopItems.ShopItem[] ms_ShopItem = new ShopItems.ShopItem[]
		{
			new ShopItems.ShopItem("BigPotion", 211, 25),
			new ShopItems.ShopItem("LongWand", 212, 50),
			new ShopItems.ShopItem("StrongBall", 213, 50),
			new ShopItems.ShopItem("SlowBall", 214, 60),
			new ShopItems.ShopItem("Magnet", 215, 75),
			new ShopItems.ShopItem("MultiBall", 216, 30),
			new ShopItems.ShopItem("ExtraLife", 217, 85),
			new ShopItems.ShopItem("Crown", 218, 10000)
		};

		public struct ShopItem
		{
			public ShopItem(string i_sTextureFilename, int i_iDescription, int i_iCost)
			{
				this.m_sTextureFilename = i_sTextureFilename;
				this.m_iDescription = i_iDescription;
				this.m_iCost = i_iCost;
			}

			public string m_sTextureFilename;

			public int m_iDescription;

			public int m_iCost;
		}

		/// <summary>
		/// Count marks the end of the shop items. Key and Rampart are grantable through GiveItem
		/// but are not sold.
		/// </summary>
		public enum ItemType
		{
			BigPotion,
			LongWand,
			StrongBall,
			SlowBall,
			Magnet,
			MultiBall,
			ExtraLife,
			JewelCrown,
			Count,
			Key,
			Rampart,
			WheelIconFood = Key,
			WheelIconHearts = ExtraLife,
			WheelIconMagic = BigPotion,
			WheelIconKeep = Rampart
		}
	}
}
