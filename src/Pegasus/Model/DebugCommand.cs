/*
 * Model command that calls DebugFill on the cashier for one currency type, passing the context
 * time; the cashier is its only declared model reference.
 */
using Brivatec.Sdk;

namespace Pegasus.Model {
  public class DebugCommand : ModelCommand {
    public ModelRef<CashierModel> Cashier;
    public CurrencyType Type;

    public DebugCommand() {
    }
    
    public DebugCommand(CashierModel cashier, CurrencyType type) {
      Cashier = new ModelRef<CashierModel>(cashier);
      Type = type;
    }

    public override void Execute(ModelCommandContext context) {
      Cashier.Ref.DebugFill(Type, context.Time);
    }

    public override ModelRef[] GetModelRefs() {
      return new ModelRef[] {Cashier};
    }
  }
}
