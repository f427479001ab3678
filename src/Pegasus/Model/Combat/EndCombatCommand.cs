using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class EndCombatCommand : CombatCommand
	{
		public EndCombatCommand() { }

		public EndCombatCommand(PegasusModel pegasus) : base(pegasus) { }

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			// Nothing to execute here
		}

		/// <summary>
		/// The combat model is cleared only after the base post-execute step, so Execute and its
		/// events finish first.
		/// </summary>
		protected override void AfterExecuteCombatCommand(ModelCommandContext context)
		{
			base.AfterExecuteCombatCommand(context);

			// Remove Combat model after we leave finish executing (safest way to guarantee Execute was called and events were sent properly)
			Pegasus.Ref.Combat = null;
		}
	}
}
