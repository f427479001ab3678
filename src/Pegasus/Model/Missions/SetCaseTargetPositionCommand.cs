using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Stores where the current case target sits on the map, in hundredths of a map unit; (0, 0)
  /// means not placed yet.
  /// </summary>
  public class SetCaseTargetPositionCommand : ModelCommand
  {
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public int PositionX;
    public int PositionY;

    public SetCaseTargetPositionCommand() { }

    public SetCaseTargetPositionCommand(CaseContainerModel caseContainerModel, int positionX, int positionY)
    {
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
      PositionX = positionX;
      PositionY = positionY;
    }

    public override void Execute(ModelCommandContext context)
    {
      CaseProgressionModel progression = CaseContainerModel.Ref.GetCurrentCase(context.ContentManager);
      if(progression == null)
        throw new Exception("No current case");

      progression.MapTargetCoordinateX = PositionX;
      progression.MapTargetCoordinateY = PositionY;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { CaseContainerModel };
    }
  }
}
