/*
 * Adds the sender to a shared underfire mission, then reserves their characters on their own
 * models. The shared command checks the participant cap, an existing entry for the sender, the
 * support mission index and that support mission's free slots. Any failed check returns silently
 * and sends nothing. On success it appends the participant and sends a trusted command that
 * records the mission and reserves the characters.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Character;

namespace Pegasus.Model.Missions
{
	/// <summary> Command to join an existing underfire mission </summary>
	public class JoinUnderfireMissionSharedCommand : ISharedCommand
	{
		/// <summary> Name of the player who is joining the mission </summary>
		public string PlayerName;
		/// <summary> List of orderedids of the player's characters to use </summary>
		public List<long> PlayerCharacterRefIds;
		/// <summary> Determines which support mission to join (0 for main mission)</summary>
		public int SupportMissionIndex;
		public ModelRef<CharacterInventoryModel> Inventory;
		public ModelRef<SocialMissionsModel> SocialMissions;

		public void Execute(SharedCommandContext context)
		{
			UnderfireMissionSharedModel underfireModel = (UnderfireMissionSharedModel)context.SharedModel;
			// The cap set at creation counts the owner plus every support mission slot.
			if (underfireModel.Participants.Count >= underfireModel.MaxParticipants) return;
			// A sender already in the list is ignored, so a repeated join adds no second entry.
			if (underfireModel.Participants.FindIndex(item => item.PlayerId == context.SenderId) < 0)
			{
				// The owner is always placed in the main mission, whatever index was sent.
				int supportMission = context.SenderId == underfireModel.OwnerId ? 0 : SupportMissionIndex;
				// Valid values run from 0 to SupportMissions.Count because support missions are
				// 1-based. Example: two support missions allow 0, 1 and 2.
				if (supportMission < 0 || supportMission > underfireModel.SupportMissions.Count) return;
				if (supportMission > 0 &&
					CountSupportParticipants(underfireModel, supportMission) >= underfireModel.SupportMissions[supportMission - 1].Slots) return;

				UnderfireMissionSharedModel.Participant participant = new UnderfireMissionSharedModel.Participant();
				participant.PlayerId = context.SenderId;
				participant.PlayerName = PlayerName;
				participant.SupportMission = supportMission;
				participant.RewardsCollected = false;
				participant.Characters = new List<long>();
				for (int i = 0; i < PlayerCharacterRefIds.Count; ++i)
				{
					participant.Characters.Add(PlayerCharacterRefIds[i]);
				}

				underfireModel.Participants.Add(participant);

				context.SendTrustedCommand(new JoinUnderfireMissionSuccessfulCommand
				{
					Inventory = Inventory,
					PlayerCharacterRefIds = PlayerCharacterRefIds,
					SocialMissions = SocialMissions,
					ModelId = context.SharedModelId
				});
			}
		}

		/// <summary>
		/// Counts participants whose stored index equals the given one. Called with 0, it would
		/// count main mission participants.
		/// </summary>
		private static int CountSupportParticipants(UnderfireMissionSharedModel underfireModel, int supportMission)
		{
			int count = 0;
			for (int i = 0; i < underfireModel.Participants.Count; ++i)
			{
				if (underfireModel.Participants[i].SupportMission == supportMission)
				{
					count++;
				}
			}
			return count;
		}
	}
}
