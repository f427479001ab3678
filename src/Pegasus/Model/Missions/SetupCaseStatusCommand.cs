using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Sets the status of the current case; the popup uses it to clear a "just happened" status once
  /// its animation has been shown.
  /// </summary>
  public class SetupCaseStatusCommand : ModelCommand
  {
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public CaseProgressionModel.CaseStatus Status;

    public SetupCaseStatusCommand() { }

    public SetupCaseStatusCommand(CaseContainerModel caseContainerModel, CaseProgressionModel.CaseStatus status)
    {
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
      Status = status;
    }

    public override void Execute(ModelCommandContext context)
    {
      CaseProgressionModel progression = CaseContainerModel.Ref.GetCurrentCase(context.ContentManager);
      if(progression == null)
        throw new Exception("No current case");

      progression.Status = Status;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel };
    }
  }
}
