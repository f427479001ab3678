using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Missions
{
	/// <summary> Trusted command that adds participates character IDs and mission ID to the social mission module
	/// of both the owner of the mission and the participants
	/// and reserves the characters (sets isReserved to true) </summary>
	public class JoinUnderfireMissionSuccessfulCommand : TrustedCommand
	{
		/// <summary> List of orderedids of the player's characters to use </summary>
		public List<long> PlayerCharacterRefIds;
		public ModelRef<Character.CharacterInventoryModel> Inventory;
		public ModelRef<SocialMissionsModel> SocialMissions;

		/// <summary> ID of the mission to join </summary>
		public Guid ModelId;

		public override void Execute(ModelCommandContext context)
		{
			// Adds the mission only once, so repeat joins leave a single entry.
			if (!SocialMissions.Ref.UnderfireMissions.Contains(ModelId))
			{
				SocialMissions.Ref.UnderfireMissions.Add(ModelId);
			}

			for (int i = 0; i < PlayerCharacterRefIds.Count; ++i)
			{
				Character.CharacterModel characterModel = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
				// Stays reserved until CollectUnderfireMissionSuccessfulCommand releases it.
				characterModel.IsReserved = true;
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { SocialMissions, Inventory };
		}
	}
}
