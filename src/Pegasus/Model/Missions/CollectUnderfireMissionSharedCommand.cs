/*
 * Lets a participant collect the rewards of an underfire mission, split across the shared mission
 * model and the sender's own models. The shared command runs on the shared mission model. It finds
 * the sender's participant entry and sets its RewardsCollected flag. It then gathers the main
 * reward and the reward of each fully staffed support mission, and sends a trusted command to the
 * sender. The trusted command runs on the sender's inventory, social missions and cashier. It
 * un-reserves the sender's characters, grants each reward entry through the cashier, records the
 * granted ids under the mission id and removes the mission from the sender's list.
 */
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary> Transition command executed at the end of an underfire mission </summary>
	public class CollectUnderfireMissionSharedCommand : ISharedCommand
	{
		public ModelRef<Character.CharacterInventoryModel> Inventory;
		public ModelRef<SocialMissionsModel> SocialMissions;
		public ModelRef<CashierModel> Cashier;

		public void Execute(SharedCommandContext context)
		{
			var underfireMissionModel = (UnderfireMissionSharedModel)context.SharedModel;

			// FindIndex gives -1 when the sender never joined, which the next check turns into a
			// silent return.
			int participantIndex = underfireMissionModel.Participants.FindIndex(item => item.PlayerId == context.SenderId);
			bool isOwner = underfireMissionModel.OwnerId == context.SenderId;
			// The flag is set on the shared model before the trusted command is sent, so a second
			// collect by the same sender stops here and grants nothing twice.
			if (participantIndex < 0 || underfireMissionModel.Participants[participantIndex].RewardsCollected)
				return;

			List<RewardEntry> rewardEntries = new List<RewardEntry>();
			underfireMissionModel.Participants[participantIndex].RewardsCollected = true;
			// The main mission reward is included for every participant, not only for the owner.
			rewardEntries.Add(underfireMissionModel.Rewards);

			// Participants store their support mission 1-based (0 is the main mission), so support
			// mission i is matched by i + 1. Example: with Slots = 3, three participants with
			// SupportMission == 1 give occupiedSlots = 3 and SupportMissions[0].Rewards is added;
			// with only two it is left out.
			for (int i = 0; i < underfireMissionModel.SupportMissions.Count; i++)
			{
				int occupiedSlots = 0;
				for (int j = 0; j < underfireMissionModel.Participants.Count; j++)
				{
					if (underfireMissionModel.Participants[j].SupportMission == i + 1)
					{
						occupiedSlots++;
					}
				}

				if (occupiedSlots >= underfireMissionModel.SupportMissions[i].Slots)
				{
					rewardEntries.Add(underfireMissionModel.SupportMissions[i].Rewards);
				}
			}

			// RewardId carries the main reward id only for the owner and -1 for anyone else, which
			// decides how the trusted command grants the entries.
			context.SendTrustedCommand(new CollectUnderfireMissionSuccessfulCommand
			{
				Inventory = this.Inventory,
				SocialMissions = this.SocialMissions,
				ModelId = context.SharedModelId,
				CharacterRefIds = underfireMissionModel.Participants[participantIndex].Characters,
				Cashier = this.Cashier,
				RewardId = isOwner ? underfireMissionModel.Rewards.Id : -1,
				CreatorRewardEntries = rewardEntries
			});
		}
	}

	/// <summary> Trusted command that removes the underfire mission from the social missions
	/// and un-reserves the participants character</summary>
	public class CollectUnderfireMissionSuccessfulCommand : TrustedCommand
	{
		public ModelRef<Character.CharacterInventoryModel> Inventory;
		public ModelRef<SocialMissionsModel> SocialMissions;
		public ModelRef<CashierModel> Cashier;

		/// <summary> ID of the mission </summary>
		public System.Guid ModelId;
		/// <summary> list of the participants character ID's </summary>
		public List<long> CharacterRefIds;
		public long RewardId;
		public List<RewardEntry> CreatorRewardEntries;

		public override void Execute(ModelCommandContext context)
		{
			// If the mission id is no longer in the sender's list, nothing happens: characters
			// stay reserved and no reward is granted.
			int socialMissionIndex = SocialMissions.Ref.UnderfireMissions.FindIndex(item => item == ModelId);
			if (socialMissionIndex < 0)
				return;

			for (int i = 0; i < CharacterRefIds.Count; i++)
			{
				Character.CharacterModel characterModel =
					Inventory.Ref.GetItemByModelRef(CharacterRefIds[i]);
				characterModel.IsReserved = false;
			}
			System.Guid run = SocialMissions.Ref.UnderfireMissions[socialMissionIndex];
			System.Guid publicId = context.PublicId;
			// The cashier lookup is only attempted for the owner, since RewardId is -1 for all
			// other participants.
			RewardEntry existingrewardEntry = RewardId >= 0 ? Cashier.Ref.GetRewardEntryById(RewardId) : null;

			List<long> list = new List<long>();
			// Owner path: the entries are given by their own ids, the ones the creating command
			// pulled through the owner's cashier.
			if (existingrewardEntry != null)
			{
				foreach (var rewardEntry in CreatorRewardEntries)
				{
					Cashier.Ref.GiveRewardEntryToPlayer(rewardEntry.Id, context);
					list.Add(rewardEntry.Id);
				}
			}
			else
			{
				// Non-owner path: each entry is first added to this player's cashier, and the id
				// of the new entry is the one that is given and recorded.
				foreach (var rewardEntry in CreatorRewardEntries)
				{
					RewardEntry newRewardEntry = Cashier.Ref.AddRewardEntry(rewardEntry);
					Cashier.Ref.GiveRewardEntryToPlayer(newRewardEntry.Id, context);
					list.Add(newRewardEntry.Id);
				}
			}

			// The granted ids are stored under the mission id before the mission leaves the list.
			// A repeated run then stops at the index check above.
			SocialMissions.Ref.UnderfireRewardEntries.Add(ModelId, list);
			SocialMissions.Ref.UnderfireMissions.RemoveAt(socialMissionIndex);

		}
		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Inventory, SocialMissions, Cashier };
		}
	}
}
