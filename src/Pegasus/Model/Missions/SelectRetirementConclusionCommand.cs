using System;
using Brivatec.Sdk;
using Pegasus.Model.FirstTimeUserExperience;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Records the player's choice at the end of the retirement scene. In the tutorial it completes
  /// the retirement step; otherwise it settles the final target of the closed current case,
  /// retired or spared (arrested).
  /// </summary>
  public class SelectRetirementConclusionCommand : ModelCommand
  {
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public ModelRef<FTUEModel> FTUEModel;
    public bool Retired;

    public SelectRetirementConclusionCommand() { }

    public SelectRetirementConclusionCommand(CaseContainerModel caseContainerModel, FTUEModel ftueModel, bool retired)
    {
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
      FTUEModel = new ModelRef<FTUEModel>(ftueModel);
      Retired = retired;
    }

    public override void Execute(ModelCommandContext context)
    {
      // The tutorial's retirement scene has no case behind it; the choice only completes the step.
      if(FTUEModel.Ref.ShouldShowRetirementScene())
      {
        FTUEModel.Ref.MarkCurrentFTUEDone();
        return;
      }

      CaseProgressionModel progression = CaseContainerModel.Ref.GetCurrentCase(context.ContentManager);
      if(progression == null || !progression.CaseClosed)
        throw new Exception("No closed case to conclude");
      if(progression.RetirementSelected)
        throw new Exception("Retirement already selected for case " + progression.CaseId);

      progression.RetirementSelected = true;
      // The last completed mission is the case's final target.
      CompletedStoryMission finalTarget = progression.CompletedMissions[progression.CompletedMissions.Count - 1];
      finalTarget.Conclusion = Retired ? SuspectConclusion.Retired : SuspectConclusion.Arrested;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel, FTUEModel };
    }
  }
}
