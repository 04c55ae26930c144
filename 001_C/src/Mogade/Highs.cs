/*
 * Holds three JSON-mapped flags, serialized under keys "1" to "3", one each for the daily, weekly
 * and overall scopes; GetByScope picks one and returns false for any other scope.
 */
using Newtonsoft.Json;

namespace Mogade
{
	public class Highs
	{
		[JsonProperty("1")]
		public bool Daily { get; set; }

		[JsonProperty("2")]
		public bool Weekly { get; set; }

		[JsonProperty("3")]
		public bool Overall { get; set; }

		public bool GetByScope (LeaderboardScope scope)
		{
			switch (scope)
			{
				case LeaderboardScope.Daily:
					return this.Daily;
				case LeaderboardScope.Overall:
					return this.Overall;
				case LeaderboardScope.Weekly:
					return this.Weekly;
				default:
					return false;
			}
		}
	}
}
