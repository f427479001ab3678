/*
 * Command that runs FTUEModel.Init, which creates the persisted step lists when null, loads the
 * FTUE content and appends any steps that are neither completed nor already remaining.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class FetchFTUEStepsCommand : ModelCommand
    {
        public ModelRef<FTUEModel> FTUEModel;

        public FetchFTUEStepsCommand() { }

        public FetchFTUEStepsCommand(FTUEModel ftueModel)
        {
            FTUEModel = new ModelRef<FTUEModel>(ftueModel);
        }
        
        public override void Execute(ModelCommandContext context)
        {
            FTUEModel.Ref.Init(context);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { FTUEModel };
        }
    }
}
