/*
 * Calls AdvanceCombat on the Pegasus model's combat, passing the command context and the model's
 * own cashier.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class AdvanceCombatCommand : CombatCommand
	{
		public AdvanceCombatCommand() : base() { }
		public AdvanceCombatCommand(PegasusModel pegasus) : base(pegasus) { }

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			this.Pegasus.Ref.Combat.AdvanceCombat(context, Pegasus.Ref.Cashier);
		}
	}
}
