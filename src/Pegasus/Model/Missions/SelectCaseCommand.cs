using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Makes a case file the current one: an unseen case starts at difficulty 0, a closed one moves
  /// on to its next difficulty and an open one is resumed as it is.
  /// </summary>
  public class SelectCaseCommand : ModelCommand
  {
    public int CaseId;
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public ModelRef<CashierModel> Cashier;

    public SelectCaseCommand() { }

    public SelectCaseCommand(int caseId, CaseContainerModel caseContainerModel, CashierModel cashier)
    {
      CaseId = caseId;
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
      Cashier = new ModelRef<CashierModel>(cashier);
    }

    public override void Execute(ModelCommandContext context)
    {
      // A case file exists when the story missions have a row for it.
      StoryMissions caseFile = context.ContentManager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(s => s.CaseFile == CaseId);
      if(caseFile == null)
        throw new Exception("No case file with id " + CaseId);

      CaseContainerModel.Ref.SelectCase(CaseId, context, Cashier.Ref);
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel, Cashier };
    }
  }
}
