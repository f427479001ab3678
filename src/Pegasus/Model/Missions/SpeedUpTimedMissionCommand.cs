using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Pays to finish a running timed mission at once. The price is the base cost plus the remaining
  /// minutes at the configured rate; a rushed mission doubles the cooldown before the next spawn.
  /// </summary>
  public class SpeedUpTimedMissionCommand : ModelCommand
  {
    public long SelectedMissionRefId;
    public ModelRef<TimedMissionModel> TimedMissionModel;
    public ModelRef<CashierModel> Cashier;

    public SpeedUpTimedMissionCommand() { }

    public SpeedUpTimedMissionCommand(long selectedMissionRefId, TimedMissionModel timedMissionModel, CashierModel cashier)
    {
      SelectedMissionRefId = selectedMissionRefId;
      TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
      Cashier = new ModelRef<CashierModel>(cashier);
    }

    public override void Execute(ModelCommandContext context)
    {
      TimedMissionProgress progress = TimedMissionModel.Ref.GetMissionProgressByRefId(SelectedMissionRefId);
      if(progress == null)
        throw new Exception("No mission found with refid=" + SelectedMissionRefId);
      if(!progress.IsStarted)
        throw new Exception("Mission not started");
      if(progress.IsCompleted || progress.TimeRemaining(context.Time) <= 0)
        throw new Exception("Mission already completed");

      Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
      int cost = progress.GetSpeedupCost(context.Time, config.TimedMissionRushBaseCost, config.TimedMissionRushMinuteCost);
      if(!Cashier.Ref.CanAfford(config.TimedMissionRushCostType, cost, context.Time))
        throw new Exception("Not enough currency to speed up the mission");

      Cashier.Ref.Pay(config.TimedMissionRushCostType, cost, CurrencyTarget.TimedMissionSpeedUp, context.Time);
      progress.IsCompleted = true;
      progress.IsRushed = true;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { TimedMissionModel, Cashier };
    }
  }
}
