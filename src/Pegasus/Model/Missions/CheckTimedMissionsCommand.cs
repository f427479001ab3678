/*
 * Generates new timed missions from the character inventory's contents. The player level is stored
 * as a plain value when the command is built, not read from a player model, so it reflects the
 * level at creation time.
 */
using Brivatec.Sdk;
using Pegasus.Model.Character;

namespace Pegasus.Model.Missions
{
  public class CheckTimedMissionsCommand : ModelCommand
  {
    public ModelRef<TimedMissionModel> TimedMissionModel;
    public ModelRef<CharacterInventoryModel> CharacterInventoryDynamic;
    public int PlayerLevel;
    public ModelRef<CashierModel> CashierModel;
    public CheckTimedMissionsCommand() { }

    public CheckTimedMissionsCommand(TimedMissionModel timedMissionModel, CharacterInventoryModel characterInventoryDynamic, int playerLevel, CashierModel cashier)
    {
      PlayerLevel = playerLevel;
      TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
      CharacterInventoryDynamic = new ModelRef<CharacterInventoryModel>(characterInventoryDynamic);
      CashierModel = new ModelRef<CashierModel>(cashier);
    }

    public override void Execute(ModelCommandContext context)
    {
      TimedMissionModel.Ref.GenerateNewMissions(CharacterInventoryDynamic.Ref.Inventory, PlayerLevel, context, CashierModel.Ref);
    }

    public override ModelRef[] GetModelRefs()
    {
      // Only models are listed; PlayerLevel is a plain field and needs no reference.
      return new ModelRef[] { TimedMissionModel, CharacterInventoryDynamic, CashierModel };
    }
  }
}
