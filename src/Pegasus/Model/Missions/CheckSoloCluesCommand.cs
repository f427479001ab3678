/*
 * Refreshes solo clue missions, passing the cashier, the player's level and the case container. An
 * optional location id is passed on as IgnoreLocation; it is null when the caller leaves it out.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
  public class CheckSoloCluesCommand : ModelCommand
  {
    public ModelRef<SoloClueModel> SoloClueModel;
    public ModelRef<CashierModel> CashierModel;
    public ModelRef<PlayerModel> Player;
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public string IgnoreLocation;

    public CheckSoloCluesCommand() { }

    public CheckSoloCluesCommand(SoloClueModel soloClueModel, CashierModel cashierModel, PlayerModel playerModel, CaseContainerModel caseContainerModel, string ignoreLocation = null)
    {
      IgnoreLocation = ignoreLocation;
      SoloClueModel = new ModelRef<SoloClueModel>(soloClueModel);
      CashierModel = new ModelRef<CashierModel>(cashierModel);
      Player = new ModelRef<PlayerModel>(playerModel);
      CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
    }

    public override void Execute(ModelCommandContext context)
    {
      SoloClueModel.Ref.RefreshMissions(context, IgnoreLocation, CashierModel.Ref, Player.Ref.Level, CaseContainerModel.Ref);
    }

    /// <summary>
    /// All four models are declared, including the ones that are only read.
    /// </summary>
    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { SoloClueModel, CashierModel, Player, CaseContainerModel };
    }
  }
}
