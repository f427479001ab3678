/*
 * Forces the combat AI's next choice by storing a target index and a skill index on it and then
 * turning its override flag on.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
	public class OverrideAICombatCommand : ModelCommand
	{
		public ModelRef<CombatModel> CombatModel;
		public int targetIndex;
		public int skillIndex;

		public OverrideAICombatCommand() { }

		public OverrideAICombatCommand(CombatModel combatModel, int target, int skill)
		{
			this.CombatModel = new ModelRef<CombatModel>(combatModel);
			this.targetIndex = target;
			this.skillIndex = skill;
		}

		public override void Execute(ModelCommandContext context)
		{
			// This derives from ModelCommand, not CombatCommand, so it holds its own combat
			// reference; if that reference resolves to null, the command does nothing.
			if (this.CombatModel.Ref != null)
			{
				this.CombatModel.Ref.CombatAI.OverriddenTargetIndex = this.targetIndex;
				this.CombatModel.Ref.CombatAI.OverriddenSkillIndex = this.skillIndex;
				this.CombatModel.Ref.CombatAI.SetShouldOverrideAI(true);
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[]
			{
				this.CombatModel,
			};
		}
	}
}
