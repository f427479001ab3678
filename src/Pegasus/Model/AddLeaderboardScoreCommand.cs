/*
 * Records a player's score on a shared leaderboard. Execute publishes a shared command to that
 * leaderboard carrying its id, the player reference, the player's current name and the score. It
 * then writes the same values to analytics. The shared handler adds the sender as a member if
 * missing and keeps the higher of the old and new scores.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class AddLeaderboardScoreCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid LeaderboardId;
		public int Score;

		public AddLeaderboardScoreCommand(PlayerModel player, Guid leaderboardId, int score)
		{
			Player = new ModelRef<PlayerModel>(player);
			LeaderboardId = leaderboardId;
			Score = score;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(LeaderboardId, new AddLeaderboardScoreSharedCommand
			{
				LeaderboardId = this.LeaderboardId,
				Player = this.Player,
				PlayerName = Player.Ref.Name,
				Score = this.Score,
			});

#pragma warning disable CS0618 // Type or member is obsolete
			context.AnalyticsManager.Analytics.RecordField("leaderboard_guid", LeaderboardId);
			context.AnalyticsManager.Analytics.RecordField("leaderboard_score", Score);
			context.AnalyticsManager.Analytics.RecordField("leaderboard_playername", Player.Ref.Name);
#pragma warning restore CS0618 // Type or member is obsolete

		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Player };
		}
	}
}
