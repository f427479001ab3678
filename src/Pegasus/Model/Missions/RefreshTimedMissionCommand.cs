/*
 * Drops an unstarted timed mission that has expired from the player's current missions, after
 * cancelling its three pending reward entries in the cashier. A started or unexpired mission
 * throws before anything is changed.
 */
using Brivatec.Sdk;
using Pegasus.Model.Missions;
using System;
using System.Collections.Generic;


namespace Pegasus.Model.Missions
{
	public class RefreshTimedMissionCommand : ModelCommand
	{
		public long SelectedMissionRefId;
		public ModelRef<TimedMissionModel> TimedMissionModel;
		public ModelRef<CashierModel> CashierModel;

		public RefreshTimedMissionCommand()
		{
		}

		public RefreshTimedMissionCommand(
				long selectedMissionRefId,
				TimedMissionModel timedMissionModel,
				CashierModel cashier)
		{
			this.SelectedMissionRefId = selectedMissionRefId;
			this.TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
			CashierModel = new ModelRef<CashierModel>(cashier);
		}

		public override void Execute(ModelCommandContext context)
		{
			TimedMissionProgress selectedMission = TimedMissionModel.Ref.GetMissionProgressByRefId(SelectedMissionRefId);

			if (selectedMission.IsStarted)
			{
				throw new System.Exception("Mission already started");
			}

			if (!selectedMission.IsExpired(context.Time))
			{
				throw new System.Exception("Mission not expired");
			}
			// The base, low bonus and high bonus entries are cancelled before the mission is
			// removed, while their ids can still be read from it.
			this.CashierModel.Ref.CancelUngivenReward(selectedMission.RewardEntryId);
			this.CashierModel.Ref.CancelUngivenReward(selectedMission.RewardEntryIdLowBonus);
			this.CashierModel.Ref.CancelUngivenReward(selectedMission.RewardEntryIdHighBonus);
			// Removes the mission itself from the current list, which is the last change the
			// command makes.
			this.TimedMissionModel.Ref.CurrentMissions.Remove(selectedMission);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { TimedMissionModel, CashierModel };
		}
	}
}
