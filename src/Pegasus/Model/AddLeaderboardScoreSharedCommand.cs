using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	/// <summary>
	/// Shared command that adds the sender to the leaderboard if needed, then applies the score.
	/// </summary>
	public class AddLeaderboardScoreSharedCommand : ISharedCommand
	{
		public Guid LeaderboardId;
		public string PlayerName;
		public int Score;
		public ModelRef<PlayerModel> Player;

		public AddLeaderboardScoreSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			// A direct cast, so a shared model of any other type throws here.
			SharedLeaderboardModel Model = (SharedLeaderboardModel)context.SharedModel;

			// A missing name becomes "Player" followed by the first three characters of the sender
			// id.
			string currentName = string.IsNullOrEmpty(PlayerName) ? string.Format("Player {0}", context.SenderId.ToString().Substring(0, 3)) : PlayerName;

			if (Model.HasMember(context.SenderId) == false)
			{
				// Automatically add player to model if it's not already in it, used when a player doesn't have the leaderboard guid and want to add score.
				Model.AddMember(context.SenderId, currentName);
			}

			// The score is kept only if it beats the stored one, but the name is always updated.
			Model.AddScore(context.SenderId, currentName, Score);
		}
	}
}
