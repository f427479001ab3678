/*
 * Removes one underfire mission id from the player's social missions list. An id that is not
 * present leaves the list unchanged.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary> Command to remove an underfire mission from the social missions </summary>
	public class PruneUnderfireMissionsCommand : ModelCommand
	{
		public ModelRef<SocialMissionsModel> SocialMissions;

		public System.Guid ModelGuid;

		public PruneUnderfireMissionsCommand()
		{ }

		public PruneUnderfireMissionsCommand(SocialMissionsModel socialMissions, Guid modelGuid)
		{
			SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
			ModelGuid = modelGuid;
		}

		public override void Execute(ModelCommandContext context)
		{
			// FindIndex gives the first match, so if the id were listed more than once, only that
			// first entry would go.
			int socialMissionIndex = SocialMissions.Ref.UnderfireMissions.FindIndex(item => item == ModelGuid);
			if (socialMissionIndex >= 0)
			{
				SocialMissions.Ref.UnderfireMissions.RemoveAt(socialMissionIndex);
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new[] { SocialMissions };
		}
	}
}
