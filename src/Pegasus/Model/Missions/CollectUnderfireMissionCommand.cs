/*
 * Starts collection of an underfire mission by publishing a shared command addressed to the
 * mission's id, handing it this player's inventory, social missions and cashier references. The
 * actual collection work is left to the published command.
 */
using Brivatec.Sdk;
using System;

namespace Pegasus.Model.Missions
{
  public class CollectUnderfireMissionCommand : ModelCommand
  {
    public Guid ModelId;
    public ModelRef<Pegasus.Model.Character.CharacterInventoryModel> Inventory;
    public ModelRef<SocialMissionsModel> SocialMissions;
    public ModelRef<CashierModel> Cashier;
    public CollectUnderfireMissionCommand() { }

    public CollectUnderfireMissionCommand(Guid modelId, Pegasus.Model.Character.CharacterInventoryModel inventory, SocialMissionsModel socialMissions, CashierModel cashier)
    {
      ModelId = modelId;
      Inventory = new ModelRef<Pegasus.Model.Character.CharacterInventoryModel>(inventory);
      SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
      Cashier = new ModelRef<CashierModel>(cashier);
    }

    public override void Execute(ModelCommandContext context)
    {
      context.PublishCommand(ModelId, new CollectUnderfireMissionSharedCommand
      {
        Inventory = Inventory,
        SocialMissions = SocialMissions,
        Cashier = Cashier
      });
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { Inventory, SocialMissions,  Cashier };
    }
  }
}
