using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary> Command to join an existing underfire mission </summary>
	public class JoinUnderfireMissionCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public List<long> PlayerCharacterRefIds;
		/// <summary> ID of the underfire mission to join </summary>
		public Guid ModelId;
		public ModelRef<Character.CharacterInventoryModel> Inventory;
		public ModelRef<SocialMissionsModel> SocialMissions;
		public int SupportMissionIndex;

		public JoinUnderfireMissionCommand()
		{ }

		/// <param name="player">the player who started the command</param>
		/// <param name="inventory">the player's character inventory model</param>
		/// <param name="socialMissions">the player's social missions model</param>
		/// <param name="characters">the list of characters to join with</param>
		/// <param name="modelId">the ID of the underfire mission to join</param>
		/// <param name="supportMissionIndex">which support mission to join (0 for main mission)</param>
		public JoinUnderfireMissionCommand(
				PlayerModel player,
				Pegasus.Model.Character.CharacterInventoryModel inventory,
				SocialMissionsModel socialMissions,
				Guid modelId,
				List<long> characters,
				int supportMissionIndex)
		{
			Player = new ModelRef<PlayerModel>(player);
			ModelId = modelId;
			Inventory = new ModelRef<Pegasus.Model.Character.CharacterInventoryModel>(inventory);
			SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
			PlayerCharacterRefIds = characters;
			SupportMissionIndex = supportMissionIndex;
		}

		public override void Execute(ModelCommandContext context)
		{
			// Every character is checked before anything is published, so one reserved character
			// blocks the whole join.
			for (int i = 0; i < PlayerCharacterRefIds.Count; ++i)
			{
				Character.CharacterModel character = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
				if (character.IsReserved)
				{
					throw new Exception("Character is already reserved");
				}

			}
			// The join is run on the shared mission; characters are reserved only when it comes
			// back as a trusted command.
			context.PublishCommand(ModelId, new JoinUnderfireMissionSharedCommand
			{
				PlayerName = Player.Ref.Name,
				PlayerCharacterRefIds = this.PlayerCharacterRefIds,
				SupportMissionIndex = SupportMissionIndex,
				Inventory = Inventory,
				SocialMissions = SocialMissions
			});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Player, Inventory, SocialMissions };
		}
	}
}
