/*
 * Fixed magic costs; MagicHelper compares the player's Magic against them to draw each HUD magic
 * icon enabled or disabled.
 */
using Microsoft.Xna.Framework;
using Syriren.Game.Actor;

namespace Syriren.Game.Data
{
	public class GlobalGameSettings
	{
		public const float MAGIC_FIREBALL_COST = 10.0f;
		public const float MAGIC_CANNONBALL_COST = 40.0f;
		public const float MAGIC_DEFLECT_COST = 10.0f;
		public const float MAGIC_WING_COST = 30.0f;
		public const float MAGIC_PLACEBALL_COST = 30.0f;
	}
}
