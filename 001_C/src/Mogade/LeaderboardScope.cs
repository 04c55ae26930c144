/*
 * Enumerates leaderboard time windows, numbered from 1: daily, weekly, overall, yesterday.
 */
namespace Mogade
{
	public enum LeaderboardScope
	{
		Daily = 1,
		Weekly = 2,
		Overall = 3,
		Yesterday = 4
	}
}
