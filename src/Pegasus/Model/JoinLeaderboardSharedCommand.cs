/*
 * Adds the sending player, identified by the context's sender id, to the leaderboard under the
 * given name.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class JoinLeaderboardSharedCommand : ISharedCommand
	{
		public Guid LeaderboardId;
		public string PlayerName;
		public ModelRef<PlayerModel> Player;

		public JoinLeaderboardSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			SharedLeaderboardModel leaderboard = (SharedLeaderboardModel)context.SharedModel;

			// A null or empty name falls back to "Player" plus the first three characters of the
			// sender's Guid string, for example "Player 3fa".
			string currentName = (String.IsNullOrEmpty(PlayerName)) ? String.Format("Player {0}", context.SenderId.ToString().Substring(0, 3)) : PlayerName;

			leaderboard.AddMember(context.SenderId, currentName);
		}
	}
}
