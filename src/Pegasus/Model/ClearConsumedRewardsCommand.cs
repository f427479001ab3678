/*
 * Has one effect: it asks the cashier to clear its old consumed reward entries and passes the
 * command context through.
 */
using Brivatec.Sdk;

namespace Pegasus.Model
{
    public class ClearConsumedRewardsCommand : ModelCommand
    {
        public ModelRef<CashierModel> Cashier;

        public ClearConsumedRewardsCommand()
        {
        }

        public ClearConsumedRewardsCommand(CashierModel cashier)
        {
            this.Cashier = new ModelRef<CashierModel>(cashier);
        }

        public override void Execute(ModelCommandContext context)
        {
            Cashier.Ref.ClearOldConsumedRewardEntries(context);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[]{Cashier};
        }
    }
}
