/*
 * A support command that clears the primary model's combat state by setting Combat to null.
 * SetModelRefs must run before Execute so that the reference is bound, and GetModelRefs reports
 * that single reference.
 */
using Brivatec.Sdk;
using Pegasus.Model.Support;

namespace Pegasus.Model.SupportCommands
{
	public class ClearBattleSupportCommand : SupportCommand
	{
		public ModelRef<PegasusModel> PegasusModel;

		public string Reason;

		public ClearBattleSupportCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			PegasusModel.Ref.Combat = null;
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[]
			{
				PegasusModel
			};
		}

		public override void SetModelRefs(ModelManager modelManager)
		{
			PegasusModel = new ModelRef<PegasusModel>((PegasusModel) modelManager.Primary);
		}
	} //public class ClearBattleSupportCommand : SupportCommand
} //namespace Pegasus.Model.SupportCommands
