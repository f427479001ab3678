/*
 * Turns a player's timed mission whose escalation is of the underfire type into a shared underfire
 * mission that others can join. It reads the config, the timed mission's content row, the support
 * mission templates and the time reduction table. It then fills a new shared model with the owner
 * as the only participant, a main reward and two distinct support missions. Every reward is pulled
 * from the owner's cashier using seeds drawn from the shared model's Random. EscalationResolved is
 * set before the shared model is created, so running the command again returns at the first guard.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary> Command to create an underfire mission that can be joined by other players </summary>
	public class CreateUnderfireMissionCommand : ModelCommand
	{
		/// <summary> ID of the player who started the mission </summary>
		public Guid OwnerId;
		public int MaxParticipants;
		public long Duration;
		/// <summary> x position of the mission countdown on the map </summary>
		public int PositionX;
		/// <summary> y position of the mission countdown on the map </summary>
		public int PositionY;
		public ModelRef<TimedMissionProgress> TimedMission;
		public ModelRef<PlayerModel> Player;
		public ModelRef<CashierModel> Cashier;
		public ModelRef<Character.CharacterInventoryModel> CharacterInventory;

		public CreateUnderfireMissionCommand()
		{ }

		/// <param name="player">the player who started the command</param>
		/// <param name="mission">the local timed mission struct used to create the underfire mission</param>
		/// <param name="cashier">the player's cashier model</param>
		/// <param name="characterInventory">the player's character inventory model</param>
		public CreateUnderfireMissionCommand(
				PlayerModel player,
				TimedMissionProgress mission,
				CashierModel cashier,
				Pegasus.Model.Character.CharacterInventoryModel characterInventory)
		{
			Player = new ModelRef<PlayerModel>(player);
			TimedMission = new ModelRef<TimedMissionProgress>(mission);
			Cashier = new ModelRef<CashierModel>(cashier);
			CharacterInventory = new ModelRef<Character.CharacterInventoryModel>(characterInventory);
			PositionX = mission.MapCoordinateX;
			PositionY = mission.MapCoordinateY;
		}

		public override void Execute(ModelCommandContext context)
		{
			// These guards make the command a no-op for an already resolved escalation and for any
			// escalation type other than underfire.
			if (TimedMission.Ref.EscalationResolved) return;
			if (TimedMission.Ref.EscalationType != TimedMissionProgress.EscalationTypes.Underfire) return;

			Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
			TimedMissions timedMissionData = context.ContentManager.GetContent<TimedMissionsList>("BinaryGed/TimedMissionsList")
				.Find(item => item.Id == TimedMission.Ref.MissionId);
			UnderfireMissionsList underfireMisssionTemplateList = context.ContentManager.GetContent<UnderfireMissionsList>("BinaryGed/UnderfireMissionsList");
			UnderfireMissionSharedModel sharedModel = new UnderfireMissionSharedModel((int)TimedMission.Ref.StartTime);
			sharedModel.AlignmentId = timedMissionData.BonusAlignmentId;
			// Escalation minutes are converted to milliseconds. Example: 30 minutes gives 30 *
			// 1000 * 60 = 1,800,000.
			sharedModel.Duration = timedMissionData.EscalationTimeMins * 1000 * 60;
			UnderFireMissionReductionList underFireMissionReductionList = context.ContentManager.GetContent<UnderFireMissionReductionList>("BinaryGed/UnderFireMissionReductionList");
			// The reduction row is the one whose MissionTimeMins equals this mission's escalation
			// minutes. It sets how much time each support mission can take off.
			UnderFireMissionReduction timeAddedPerSupportMission = underFireMissionReductionList.Find(item => item.MissionTimeMins == timedMissionData.EscalationTimeMins);
			// The owner id comes from the executing context, and the shared and collect commands
			// compare it with the sender id.
			sharedModel.OwnerId = context.PublicId;
			sharedModel.Participants = new List<UnderfireMissionSharedModel.Participant>();
			sharedModel.Watchers = new List<UnderfireMissionSharedModel.WatchingPlayer>();
			sharedModel.SupportMissions = new List<UnderfireMissionSharedModel.SupportMission>();
			sharedModel.ViewSlotsForOthers = 15;
			sharedModel.PositionX = PositionX;
			sharedModel.PositionY = PositionY;
			sharedModel.StartTime = 0;
			sharedModel.IsStarted = false;
			sharedModel.IsCompleted = false;
			sharedModel.SupportCalled = false;

			// The main reward is pulled now, with a seed drawn from the shared model's Random
			// between 1 and Int32.MaxValue - 1.
			sharedModel.Rewards = Cashier.Ref.PullGachabox(timedMissionData.EscalationBaseRewardBox, context, CurrencySource.UnderfireMission, RewardSource.UnderfireMission, timedMissionData.EscalationBaseNumberOfPulls, 0, false, sharedModel.Random.GetRandomInRange(1, Int32.MaxValue-1));

			UnderfireMissionSharedModel.Participant ownerParticipant = new UnderfireMissionSharedModel.Participant();
			ownerParticipant.PlayerId = sharedModel.OwnerId;
			// SupportMission 0 marks a participant of the main mission, the same convention the
			// join and collect commands use.
			ownerParticipant.SupportMission = 0;
			ownerParticipant.PlayerName = Player.Ref.Name;
			ownerParticipant.Characters = new List<long>();
			ownerParticipant.CharacterIds = new List<string>();
			ownerParticipant.CharacterLevels = new List<int>();
			ownerParticipant.CharacterRaritys = new List<int>();
			// The four participant lists are filled in the same order, so index n in each list
			// describes the same character from the timed mission.
			foreach (long character in TimedMission.Ref.Participants)
			{
				ownerParticipant.Characters.Add(character);
				Character.CharacterModel characterModel = CharacterInventory.Ref.GetItemByModelRef(character);
				ownerParticipant.CharacterIds.Add(characterModel.Id);
				ownerParticipant.CharacterLevels.Add(characterModel.Progression.Level);
				ownerParticipant.CharacterRaritys.Add(characterModel.Progression.Rarity);
			}

			sharedModel.Participants.Add(ownerParticipant);
			// The cap starts at 1 for the owner and grows by each support mission's slots.
			// Example: templates with 3 and 2 slots give MaxParticipants = 6.
			sharedModel.MaxParticipants = 1;
			List<string> ids = new List<string>();
			// Exactly two support missions are made. The redraw loop needs the template list to
			// hold at least two distinct ids, or it cannot pick a second unused one.
			for (int i = 0; i < 2; ++i)
			{
				UnderfireMissionSharedModel.SupportMission s = new UnderfireMissionSharedModel.SupportMission();
				int index = sharedModel.Random.GetRandomInRange(0, underfireMisssionTemplateList.Count - 1);
				while (ids.Contains(underfireMisssionTemplateList[index].Id))
				{
					index = sharedModel.Random.GetRandomInRange(0, underfireMisssionTemplateList.Count - 1);
				}
				ids.Add(underfireMisssionTemplateList[index].Id);
				UnderfireMissions missionData = underfireMisssionTemplateList[index];
				s.MissionId = missionData.Id;
				s.AlignmentRequirement = missionData.AlignmentRequirement;
				s.MinimumRarityRequirement = missionData.MinimumRarityRequirement;
				// The support mission's total reduction is split evenly across its slots using
				// integer milliseconds. Example: 60 minutes over 3 slots gives 60 * 1000 * 60 / 3
				// = 1,200,000 per participant.
				s.TimeReductionPerParticipant = timeAddedPerSupportMission.ReductionPerSupportMissionMins * 1000 * 60 / missionData.Slots;
				s.Slots = missionData.Slots;
				s.TeamSize = missionData.TeamSize;
				s.Rewards = Cashier.Ref.PullGachabox(missionData.RewardBox, context, CurrencySource.UnderfireMission, RewardSource.UnderfireMission, missionData.NumberOfPulls, 0, false, sharedModel.Random.GetRandomInRange(1, Int32.MaxValue-1));
				sharedModel.MaxParticipants += s.Slots;
				sharedModel.SupportMissions.Add(s);
			}

			// The escalation is marked resolved before the shared model is created.
			TimedMission.Ref.EscalationResolved = true;

			context.CreateSharedModel(sharedModel);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Player, TimedMission, Cashier, CharacterInventory };
		}
	}
}
