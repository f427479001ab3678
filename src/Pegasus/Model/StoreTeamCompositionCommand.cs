/*
 * Writes one team's character references into the blackboard, one long entry per slot.
 */
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class StoreTeamCompositionCommand : ModelCommand
	{
		public long[] CharacterRefs;
		public int TeamIndex;
		public ModelRef<BlackboardModel> Blackboard;

		public StoreTeamCompositionCommand() {}

		public StoreTeamCompositionCommand(
			BlackboardModel blackboard,
			int teamIndex,
			long[] characters
		)
		{
			Blackboard = new ModelRef<BlackboardModel>(blackboard);
			TeamIndex = teamIndex;
			CharacterRefs = characters;
		}

		public override void Execute(ModelCommandContext context)
		{
			// Three characters for team 1 write Team_1.Slot_0 to Team_1.Slot_2. Any higher slots
			// stored earlier for that team are left unchanged.
			for (int i = 0; i < CharacterRefs.Length; ++i)
			{
				string entryString = string.Format(BlackboardModel.TeamContentsEntryFormat, TeamIndex, i);
				Blackboard.Ref.AddLong(
					entryString,
					CharacterRefs[i]
				);
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Blackboard };
		}
	}
}
