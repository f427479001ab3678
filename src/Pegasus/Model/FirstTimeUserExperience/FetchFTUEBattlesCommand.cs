/*
 * Command that initializes an FTUEBattlesModel against the cashier: it loads the battle content
 * and reserves rewards for the next battle when none are reserved. The parameterless constructor
 * leaves both refs null, so they must be set before Execute runs.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class FetchFTUEBattlesCommand : ModelCommand
    {
        public ModelRef<FTUEBattlesModel> FTUEBattlesModel;
        public ModelRef<CashierModel> Cashier;

        public FetchFTUEBattlesCommand(){}

        public FetchFTUEBattlesCommand(FTUEBattlesModel ftueBattlesModel, CashierModel cashierModel)
        {
            FTUEBattlesModel = new ModelRef<FTUEBattlesModel>(ftueBattlesModel);
            Cashier = new ModelRef<CashierModel>(cashierModel);
        }
        
        public override void Execute(ModelCommandContext context)
        {
            FTUEBattlesModel.Ref.Init(context, Cashier.Ref);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { FTUEBattlesModel, Cashier };
        }
    }
}
