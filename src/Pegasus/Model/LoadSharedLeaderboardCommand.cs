/*
 * Loads the shared leaderboard model with the given id. Guid.Empty is refused with an
 * ArgumentException before the context is asked.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class LoadSharedLeaderboardCommand : ModelCommand
	{
		public Guid LeaderboardId;

		public LoadSharedLeaderboardCommand(Guid guid)
		{
			LeaderboardId = guid;
		}

		public override void Execute(ModelCommandContext context)
		{
			if (LeaderboardId == Guid.Empty)
				throw new ArgumentException("Unable to load invalid leaderboard id");
			
			context.LoadSharedModel(LeaderboardId);
		}
	}
}
