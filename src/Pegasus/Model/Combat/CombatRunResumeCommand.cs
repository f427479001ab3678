/*
 * Resumes the running combat by passing the content manager to RunResume on the current combat
 * model; the command carries only the Pegasus reference.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class CombatRunResumeCommand : CombatCommand
	{
		public CombatRunResumeCommand() { }

		public CombatRunResumeCommand(PegasusModel pegasus) : base(pegasus) { }

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			CombatModel combatModel = Pegasus.Ref.Combat;
			combatModel.RunResume(context.ContentManager);
		}
	}
}
