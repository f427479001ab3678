/*
 * Refreshes the list of startable case files on the referenced case container, using the command
 * context's content and time.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  public class CheckAvailableCasesCommand : ModelCommand
  {
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public CheckAvailableCasesCommand() { }

    public CheckAvailableCasesCommand(CaseContainerModel caseContainerModel)
    {
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
    }

    public override void Execute(ModelCommandContext context)
    {
      CaseContainerModel.Ref.UpdateAvailableCases(context, context.Time);
    }

    /// <summary>
    /// Only the case container is declared as touched.
    /// </summary>
    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel };
    }
  }
}
