using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Stores where a timed mission marker sits on the map, in hundredths of a map unit; (0, 0)
  /// means not placed yet.
  /// </summary>
  public class SetTimedMissionLocationCommand : ModelCommand
  {
    public ModelRef<TimedMissionModel> TimedMissionModel;
    public long SelectedMissionRefId;
    public int MapCoordinateX;
    public int MapCoordinateY;

    public SetTimedMissionLocationCommand() { }

    public SetTimedMissionLocationCommand(TimedMissionModel timedMissionModel, long selectedMissionRefId, int mapCoordinateX, int mapCoordinateY)
    {
      TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
      SelectedMissionRefId = selectedMissionRefId;
      MapCoordinateX = mapCoordinateX;
      MapCoordinateY = mapCoordinateY;
    }

    public override void Execute(ModelCommandContext context)
    {
      TimedMissionProgress progress = TimedMissionModel.Ref.GetMissionProgressByRefId(SelectedMissionRefId);
      if(progress == null)
        throw new Exception("No mission found with refid=" + SelectedMissionRefId);

      progress.MapCoordinateX = MapCoordinateX;
      progress.MapCoordinateY = MapCoordinateY;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { TimedMissionModel };
    }
  }
}
