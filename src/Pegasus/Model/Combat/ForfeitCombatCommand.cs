/*
 * Forfeits the current battle by applying a defeat through the combat model, with the Pegasus
 * cashier.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class ForfeitCombatCommand : CombatCommand
	{
		public ForfeitCombatCommand() { }

		public ForfeitCombatCommand(PegasusModel pegasus) : base(pegasus) { }

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			// FTUE battles cannot be forfeited; this throws before any defeat is applied.
			if (Pegasus.Ref.CurrentBattleType == PegasusModel.CombatMissionType.FTUEBattle)
			{
				throw new System.Exception("Trying to forfeit a FTUE Battle");
			}

			Pegasus.Ref.Combat.ActionDefeat(context, Pegasus.Ref.Cashier);
		}
	}
}
