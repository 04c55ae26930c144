/*
 * Holds the daily, weekly, overall and yesterday ranks, serialized under JSON keys "1" to "4";
 * GetByScope returns the matching rank and 0 for any scope without a field here.
 */
using Newtonsoft.Json;

namespace Mogade
{
	public class Ranks
	{
		[JsonProperty("1")]
		public int Daily { get; set; }

		[JsonProperty("2")]
		public int Weekly { get; set; }

		[JsonProperty("3")]
		public int Overall { get; set; }

		[JsonProperty("4")]
		public int Yesterday { get; set; }

		public int GetByScope (LeaderboardScope scope)
		{
			switch (scope)
			{
				case LeaderboardScope.Daily:
					return this.Daily;
				case LeaderboardScope.Overall:
					return this.Overall;
				case LeaderboardScope.Weekly:
					return this.Weekly;
				case LeaderboardScope.Yesterday:
					return this.Yesterday;
				default:
					return 0;
			}
		}
	}
}
