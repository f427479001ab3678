/*
 * Creates a new shared leaderboard model holding only the given name. Its LeaderboardId stays
 * Guid.Empty and its entry list starts empty.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class CreateSharedLeaderboardCommand : ModelCommand
	{
		public String Name;

		public CreateSharedLeaderboardCommand(String name)
		{
			Name = name;
		}

		public override void Execute(ModelCommandContext context)
		{
			SharedLeaderboardModel leaderboardModel = new SharedLeaderboardModel();
			leaderboardModel.LeaderboardName = Name;

			context.CreateSharedModel(leaderboardModel);
		}
	}
}
