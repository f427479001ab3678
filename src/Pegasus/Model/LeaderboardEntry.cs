/*
 * One leaderboard row: a player's id, display name and best score.
 */
using System;

namespace Pegasus.Model
{
	public class LeaderboardEntry
	{
		public Guid PlayerGUID;
		public string PlayerName;
		public long Score;

		public LeaderboardEntry()
		{
		}
	}
}
