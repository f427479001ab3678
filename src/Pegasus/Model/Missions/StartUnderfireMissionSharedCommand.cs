using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// Runs on the shared mission: the owner's first start request marks it started and sets its
	/// start time, from which TimeRemaining counts down.
	/// </summary>
	public class StartUnderfireMissionSharedCommand : ISharedCommand
	{
		public StartUnderfireMissionSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			var shared = (UnderfireMissionSharedModel)context.SharedModel;

			// Only the owner starts the mission, and a started mission keeps its start time.
			if (shared.OwnerId != context.SenderId || shared.IsStarted)
			{
				return;
			}

			shared.StartTime = context.BrivatecContext.Time;
			shared.IsStarted = true;
		}
	}
}
