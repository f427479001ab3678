/*
 * Asks the daily dungeon model to check today's dungeons, passing the command time and the
 * player's current level read when the command runs.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  public class CheckDailyDungeonsCommand : ModelCommand
  {
    public ModelRef<DailyDungeonModel> DailyDungeonModel;
    public ModelRef<PlayerModel> PlayerModel;
    public CheckDailyDungeonsCommand() { }

    public CheckDailyDungeonsCommand(DailyDungeonModel dailyDungeonModel, PlayerModel playerModel)
    {
      DailyDungeonModel = new ModelRef<DailyDungeonModel>(dailyDungeonModel);
      PlayerModel = new ModelRef<PlayerModel>(playerModel);
    }

    public override void Execute(ModelCommandContext context)
    {
      DailyDungeonModel.Ref.CheckTodaysDungeons(context, context.Time, PlayerModel.Ref.Level);
    }

    /// <summary>
    /// Declares the player model too, since its level is read during execution.
    /// </summary>
    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { DailyDungeonModel, PlayerModel };
    }
  }
}
