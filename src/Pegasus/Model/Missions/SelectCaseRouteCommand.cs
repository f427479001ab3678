using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Applies a narrative choice to the current case: the choice number is the route to follow.
  /// </summary>
  public class SelectCaseRouteCommand : ModelCommand
  {
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public int Route;

    public SelectCaseRouteCommand() { }

    public SelectCaseRouteCommand(CaseContainerModel caseContainerModel, int route)
    {
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
      Route = route;
    }

    public override void Execute(ModelCommandContext context)
    {
      // The tutorial's retirement scene offers its choice before any case is selected: no route.
      CaseProgressionModel progression = CaseContainerModel.Ref.GetCurrentCase(context.ContentManager);
      if(progression == null)
        return;

      // The route must have its own story mission row, since switching reads its targets.
      if(progression.GetMissionDefinition(context.ContentManager, progression.CaseId, Route) == null)
        throw new Exception(string.Format("Case {0} has no route {1}", progression.CaseId, Route));

      progression.SelectRoute(Route, context.ContentManager);
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel };
    }
  }
}
