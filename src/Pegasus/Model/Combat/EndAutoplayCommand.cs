/*
 * Ends autoplay on the current combat by setting the team-control flag of team index 0 to true and
 * of team index 1 to false.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class EndAutoplayCommand : CombatCommand
	{
		public EndAutoplayCommand() { }

		public EndAutoplayCommand(PegasusModel pegasus) : base(pegasus) { }

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			CombatModel combatModel = Pegasus.Ref.Combat;
			combatModel.ActionChangeTeamControl(0, true);
			combatModel.ActionChangeTeamControl(1, false);
		}
	}
}
