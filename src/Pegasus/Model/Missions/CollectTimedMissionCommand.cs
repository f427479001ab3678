/*
 * Collects a finished timed mission: it checks the mission's state, rolls for an underfire
 * escalation, releases the participants unless the mission escalated, grants the rewards, and sets
 * the next spawn time if none is pending. Every check that throws runs before any state is
 * changed. The escalation chance grows by a configured step after each miss and drops back to the
 * configured base after a hit.
 */
using Brivatec.Sdk;
using Pegasus.Model.Character;
using Pegasus.Utils;
using System;

namespace Pegasus.Model.Missions
{
  public class CollectTimedMissionCommand : ModelCommand
  {
    public long SelectedMissionRefId;
    public ModelRef<TimedMissionModel> TimedMissionModel;
    public ModelRef<CharacterInventoryModel> Inventory;
    public ModelRef<CashierModel> Cashier;
    public ModelRef<PlayerModel> PlayerModel;

    public CollectTimedMissionCommand() { }

    public CollectTimedMissionCommand(long selectedMissionRefId, TimedMissionModel timedMissionModel, CharacterInventoryModel inventory, CashierModel cashier, PlayerModel playerModel)
    {
      SelectedMissionRefId = selectedMissionRefId;
      TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
      Inventory = new ModelRef<CharacterInventoryModel>(inventory);
      Cashier = new ModelRef<CashierModel>(cashier);
      PlayerModel = new ModelRef<PlayerModel>(playerModel);
    }

    public override void Execute(ModelCommandContext context)
    {
      TimedMissionProgress progress = TimedMissionModel.Ref.GetMissionProgressByRefId(SelectedMissionRefId);
      if(!progress.IsStarted)
        throw new Exception("Mission already started");
      // A mission with time left can still be collected once it is marked completed.
      if(progress.TimeRemaining(context.Time) > 0 && !progress.IsCompleted)
        throw new Exception("Mission not completed");
      if(progress.IsCollected)
        throw new Exception("Mission already collected");

      bool hasEscalation = false;
      bool escalationUnlocked = PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.EscalationsUnderFire, PlayerModel.Ref.Level);
      // Random.Next(100) yields 0 to 99, so a chance of 30 hits on 30 of the 100 values. The roll
      // and the chance update only happen once escalations are unlocked for the player's level.
      if(escalationUnlocked && TimedMissionModel.Ref.Random.Next(100) < TimedMissionModel.Ref.CurrentEscalationChange)
      {
        hasEscalation = true;
        TimedMissionModel.Ref.CurrentEscalationChange = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].EscalationChance;
      }
      else if(escalationUnlocked)
      {
        TimedMissionModel.Ref.CurrentEscalationChange += context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].EscalationCumulativeChance;
      }

      // Each participant must still be reserved; on escalation they stay reserved for the
      // follow-up mission.
      for(int i = 0; i < progress.Participants.Count; i++)
      {
        CharacterModel character = Inventory.Ref.GetItemByModelRef(progress.Participants[i]);
        if(!character.IsReserved)
          throw new Exception("Character was never reserved");

        if(!hasEscalation)
          character.IsReserved = false;
      }

      progress.IsCollected = true;
      TimedMissionModel.Ref.GetRewards(context, Cashier.Ref, progress);
      // Only sets a spawn time when none is pending. The cooldown is in minutes converted to
      // milliseconds, so 30 gives 1,800,000 ms, and a rushed mission doubles it to 3,600,000 ms.
      if(TimedMissionModel.Ref.NextMissionSpawnTime <= 0)
      {
        Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
        TimedMissionModel.Ref.NextMissionSpawnTime = context.Time + (config.TimedMissionCooldown * 1000 * 60);
        if(progress.IsRushed)
        {
          TimedMissionModel.Ref.NextMissionSpawnTime = context.Time + (config.TimedMissionCooldown * 1000 * 60 * 2);
        }
      }

      if(hasEscalation)
      {
        progress.EscalationType = TimedMissionProgress.EscalationTypes.Underfire;
      }
      else
      {
        progress.EscalationResolved = true;
      }
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { TimedMissionModel, Inventory, Cashier, PlayerModel };
    }
  }
}
