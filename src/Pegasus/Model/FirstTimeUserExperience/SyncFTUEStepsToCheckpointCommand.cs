/*
 * Command that calls FTUEModel.SyncRemainingStepsToCheckpoint. When the next step is neither a
 * checkpoint nor rollback-protected, completed steps are moved back to the front of the remaining
 * list, back to and including the latest completed checkpoint. When the next step is
 * rollback-protected, protected steps are auto-completed instead.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class SyncFTUEStepsToCheckpointCommand : ModelCommand
    {
        public ModelRef<FTUEModel> FTUEModel;
        public ModelRef<CashierModel> Cashier;

        public SyncFTUEStepsToCheckpointCommand() { }

        public SyncFTUEStepsToCheckpointCommand(FTUEModel ftueModel, CashierModel cashierModel)
        {
            FTUEModel = new ModelRef<FTUEModel>(ftueModel);
            Cashier = new ModelRef<CashierModel>(cashierModel);
        }
        
        public override void Execute(ModelCommandContext context)
        {
            FTUEModel.Ref.SyncRemainingStepsToCheckpoint(context);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { FTUEModel, Cashier };
        }
    }
}
