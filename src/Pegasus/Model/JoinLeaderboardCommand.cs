/*
 * Joins a shared leaderboard by publishing a join command carrying the player's name, read at
 * execution time. The handler adds the sender with score zero unless already a member, so joining
 * again keeps the existing score.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class JoinLeaderboardCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid LeaderboardId;

		public JoinLeaderboardCommand()
		{

		}

		public JoinLeaderboardCommand(PlayerModel player, Guid leaderboardId)
		{
			Player = new ModelRef<PlayerModel>(player);
			LeaderboardId = leaderboardId;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(LeaderboardId, new JoinLeaderboardSharedCommand
			{
				LeaderboardId = this.LeaderboardId,
				Player = this.Player,
				PlayerName = Player.Ref.Name
			});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Player };
		}
	}
}
