/*
 * Command that runs after a battle's completion has been recorded in FTUEBattlesModel: it logs the
 * battle to analytics and reserves rewards for the following battle. CompleteCombat must run
 * first, because this command acts only when Id equals the most recently completed id.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class MarkFTUEBattleCompleteCommand : ModelCommand
    {
        public ModelRef<FTUEBattlesModel> FTUEBattlesModel;
        public ModelRef<CashierModel> Cashier;
        public string Id;

        public MarkFTUEBattleCompleteCommand() {}

        public MarkFTUEBattleCompleteCommand(FTUEBattlesModel ftueBattlesModel, CashierModel cashierModel, string id)
        {
            FTUEBattlesModel = new ModelRef<FTUEBattlesModel>(ftueBattlesModel);
            Cashier = new ModelRef<CashierModel>(cashierModel);
            Id = id;
        }
        
        public override void Execute(ModelCommandContext context)
        {
            // Throws when no battle has been completed yet.
            if (FTUEBattlesModel.Ref.CompletedFTUEBattles.Count == 0)
            {
                throw new Exception("FTUEBattle is not yet completed!");
            }

            // New combat can be setup for the player if the last FTUEBattle has been completed
            if (Id.Equals(FTUEBattlesModel.Ref.CompletedFTUEBattles[FTUEBattlesModel.Ref.CompletedFTUEBattles.Count - 1]))
            {
                // Any Id other than the latest completed one is ignored without error.
                context.AnalyticsManager.Analytics.RecordField("FTUEBattle", Id);

                // The reservation must be cleared first, because SetRewardEntriesForNextFTUEBattle
                // pulls only when the reserved list is empty.
                FTUEBattlesModel.Ref.ResetRewardEntriesPostFTUEBattleCompletion();
                FTUEBattlesModel.Ref.SetRewardEntriesForNextFTUEBattle(context, Cashier.Ref);
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { FTUEBattlesModel, Cashier };
        }
    }
}
