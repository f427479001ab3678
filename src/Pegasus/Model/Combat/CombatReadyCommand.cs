/*
 * Charges for the mission behind the current battle, choosing who is paid by the battle type, and
 * then lets the combat model sync with the cashier. The constructor stores whichever mission
 * models are supplied. Execute reads the battle type and battle reference id from the Pegasus
 * model. GetModelRefs exposes all four references.
 */
using Brivatec.Sdk;
using Pegasus.Model;
using Pegasus.Model.Missions;

namespace Pegasus.Model.Combat
{
	public class CombatReadyCommand : CombatCommand
	{
		public ModelRef<SoloClueModel> SoloClueModel;
		public ModelRef<CaseContainerModel> CaseContainer;
		public ModelRef<DailyDungeonModel> DailyDungeonModel;

		public CombatReadyCommand() { }

		public CombatReadyCommand(PegasusModel pegasus
			, SoloClueModel soloClueModel
			, CaseContainerModel caseContainer
			, DailyDungeonModel dailyDungeonModel
		) : base(pegasus)
		{
			// A null model leaves its reference unset, so the caller must supply the model that
			// matches the battle type current when the command runs.
			if (soloClueModel != null)
			{
				this.SoloClueModel = new ModelRef<SoloClueModel>(soloClueModel);
			}

			if (caseContainer != null)
			{
				this.CaseContainer = new ModelRef<CaseContainerModel>(caseContainer);
			}

			if (dailyDungeonModel != null)
			{
				this.DailyDungeonModel = new ModelRef<DailyDungeonModel>(dailyDungeonModel);
			}
		}

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			CombatModel combatModel = Pegasus.Ref.Combat;

			switch (this.Pegasus.Ref.CurrentBattleType)
			{
				case PegasusModel.CombatMissionType.SoloClueMission:
					this.SoloClueModel.Ref.PayForMission(this.Pegasus.Ref.CurrentBattleRefId, context, this.Pegasus.Ref.Cashier);
					break;
				case PegasusModel.CombatMissionType.CaseFileMission:
					// Case file missions are paid through the current case, which is looked up
					// with the content manager, not through the battle reference id.
					var caseFileMission = CaseContainer.Ref.GetCurrentCase(context.ContentManager);
					caseFileMission.PayForMission(context, this.Pegasus.Ref.Cashier);
					break;
				case PegasusModel.CombatMissionType.DailyDungeon:
					this.DailyDungeonModel.Ref.PayForMission(this.Pegasus.Ref.CurrentBattleRefId, context, this.Pegasus.Ref.Cashier);
					break;
				// FTUE and debug battles cost nothing but still reach the sync step below.
				case PegasusModel.CombatMissionType.FTUEBattle:
				case PegasusModel.CombatMissionType.Debug:
					break;
				default:
					// An unlisted battle type throws before any payment or sync happens.
					throw new System.Exception("Unknown battle type");
			}

			combatModel.SyncAfterCombatReady(context, this.Pegasus.Ref.Cashier);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[]
			{
				Pegasus
				,SoloClueModel
				,CaseContainer
				,DailyDungeonModel
			};
		}
	}
}
