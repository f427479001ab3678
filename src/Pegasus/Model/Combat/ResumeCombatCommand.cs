/*
 * Restores a saved battle by reattaching the mission references that match the Pegasus model's
 * battle type to the current combat model, then resuming the encounter through the content
 * manager. The constructor stores only the non-null models and copies the FTUE battle list.
 * GetModelRefs reports every stored reference except that list, which is a plain list and not a
 * model reference.
 */
using Brivatec.Sdk;
using Pegasus.Model.Missions;
using Pegasus.Model.FirstTimeUserExperience;
using System.Collections.Generic;

namespace Pegasus.Model.Combat
{
	public class ResumeCombatCommand : CombatCommand
	{
		public ModelRef<SoloClueModel> SoloClueModel;
		public ModelRef<CaseProgressionModel> CaseProgression;
		public ModelRef<DailyDungeonModel> DailyDungeonModel;
		public ModelRef<FTUEBattlesModel> FTUEBattlesModelDynamic;
		public List<FTUEBattles> FTUEBattle;
		public ModelRef<SoloClueMission> SoloClueMissionRef;

		public ResumeCombatCommand() { }

		public ResumeCombatCommand(PegasusModel pegasus, SoloClueModel soloClueModel, SoloClueMission soloClueMission, CaseProgressionModel caseProgression, DailyDungeonModel dailyDungeonModel, FTUEBattlesModel ftueBattlesModelDynamic, List<FTUEBattles> ftueBattle) : base(pegasus)
		{
			if (soloClueModel != null)
			{
				this.SoloClueModel = new ModelRef<SoloClueModel>(soloClueModel);
			}

			if (caseProgression != null)
			{
				this.CaseProgression = new ModelRef<CaseProgressionModel>(caseProgression);
			}

			if (dailyDungeonModel != null)
			{
				this.DailyDungeonModel = new ModelRef<DailyDungeonModel>(dailyDungeonModel);
			}

			if (soloClueMission != null)
			{
				this.SoloClueMissionRef = new ModelRef<SoloClueMission>(soloClueMission);
			}

			if (ftueBattlesModelDynamic != null)
			{
				this.FTUEBattlesModelDynamic = new ModelRef<FTUEBattlesModel>(ftueBattlesModelDynamic);
			}

			// An empty or null list leaves FTUEBattle null, and that null is what the combat model
			// receives for an FTUE resume.
			if (ftueBattle != null && ftueBattle.Count > 0)
			{
				FTUEBattle = new List<FTUEBattles>(ftueBattle);
			}
		}
		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			CombatModel combatModel = Pegasus.Ref.Combat;

			// Only the references for the current battle type are assigned; the others on the
			// combat model are left as they were.
			switch (this.Pegasus.Ref.CurrentBattleType)
			{
				case PegasusModel.CombatMissionType.SoloClueMission:
					combatModel.SoloClueModel = this.SoloClueModel;
					combatModel.SoloClueMission = this.SoloClueMissionRef;
					break;
				case PegasusModel.CombatMissionType.CaseFileMission:
					combatModel.CaseProgression = this.CaseProgression;
					break;
				case PegasusModel.CombatMissionType.DailyDungeon:
					combatModel.DailyDungeonModel = this.DailyDungeonModel;
					// Daily dungeons also need the mission id, which is read from the Pegasus
					// model when the command runs, not when it is built.
					combatModel.MissionRefId = this.Pegasus.Ref.CurrentBattleRefId;
					break;
				case PegasusModel.CombatMissionType.FTUEBattle:
					combatModel.FTUEBattlesModel = this.FTUEBattlesModelDynamic;
					combatModel.FTUEBattle = this.FTUEBattle;
					break;
				case PegasusModel.CombatMissionType.Debug:
					break;
				default:
					// An unlisted battle type aborts before ResumeEncounter runs.
					throw new System.Exception("Unknown battle type");
			}

			combatModel.ResumeEncounter(context.ContentManager);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[]
			{
				this.Pegasus,
				this.SoloClueModel,
				this.CaseProgression,
				this.DailyDungeonModel,
				SoloClueMissionRef,
				this.FTUEBattlesModelDynamic,
			};
		}
	}
}
