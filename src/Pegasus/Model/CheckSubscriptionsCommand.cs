/*
 * Asks the soft subscriptions model to check its subscriptions, passing it the cashier and the
 * command context; the command holds no logic beyond resolving its two references.
 */
using Brivatec.Sdk;

namespace Pegasus.Model
{
    public class CheckSubscriptionsCommand : ModelCommand
    {
        public ModelRef<SoftSubscriptionsModel> SubscriptionsModel;
        public ModelRef<CashierModel> Cashier;

        public CheckSubscriptionsCommand()
        {
        }

        /// <summary>
        /// The cashier comes first and the subscriptions model second.
        /// </summary>
        public CheckSubscriptionsCommand(CashierModel cashier, SoftSubscriptionsModel softSubscriptionsModel)
        {
            this.Cashier = new ModelRef<CashierModel>(cashier);
            this.SubscriptionsModel = new ModelRef<SoftSubscriptionsModel>(softSubscriptionsModel);
        }

        public override void Execute(ModelCommandContext context)
        {
            SubscriptionsModel.Ref.CheckSubscriptions(Cashier.Ref, context);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Cashier, SubscriptionsModel};
        }
    }
}
