using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// Asks the shared underfire mission to start its countdown; only the owner's request is
	/// honoured, in the shared command.
	/// </summary>
	public class StartUnderfireMissionCommand : ModelCommand
	{
		/// <summary> ID of the underfire mission to start </summary>
		public Guid ModelId;

		public StartUnderfireMissionCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(ModelId, new StartUnderfireMissionSharedCommand());
		}
	}
}
