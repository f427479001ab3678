using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// Stores where a watched underfire mission sits on this player's map, in hundredths of a map
	/// unit. The position is kept in the player's watcher entry of the shared mission.
	/// </summary>
	public class SetUnderfireMissionPositionCommand : ModelCommand
	{
		public ModelRef<SocialMissionsModel> SocialMissions;
		public Guid ModelId;
		public int PositionX;
		public int PositionY;

		public SetUnderfireMissionPositionCommand()
		{
		}

		public SetUnderfireMissionPositionCommand(SocialMissionsModel socialMissions, Guid modelId, int positionX, int positionY)
		{
			SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
			ModelId = modelId;
			PositionX = positionX;
			PositionY = positionY;
		}

		public override void Execute(ModelCommandContext context)
		{
			// Only missions the player watches or joined have a watcher entry to place.
			if (!SocialMissions.Ref.UnderfireMissions.Contains(ModelId))
			{
				throw new Exception("Underfire mission not watched: " + ModelId);
			}

			context.PublishCommand(ModelId, new SetUnderfireMissionPositionSharedCommand
			{
				PositionX = PositionX,
				PositionY = PositionY
			});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { SocialMissions };
		}
	}
}
