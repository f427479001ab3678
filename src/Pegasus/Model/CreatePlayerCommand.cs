/*
 * Fills in every missing sub-model of a player's root model, creating and initialising each one
 * only when its slot is null, so a run on a partly built player adds just what is absent. Creation
 * order matters: Player and Cashier come first because later models take the player level or the
 * cashier. The character inventory also precedes timed missions, which receive its inventory. A
 * newly created character inventory is seeded with the starting team from the first ConfigList
 * row.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Character;
using Pegasus.Model.Missions;
using Pegasus.Model.Shop;
using Pegasus.Model.Guilds;

namespace Pegasus.Model {
  /// <summary>
  /// Command used to create a new player
  /// </summary>
  public class CreatePlayerCommand : ModelCommand {
    public ModelRef<PegasusModel> Pegasus;

    public CreatePlayerCommand() {
      
    }

    public CreatePlayerCommand(PegasusModel pegasus) {
      Pegasus = new ModelRef<PegasusModel>(pegasus);
    }

    public override void Execute(ModelCommandContext context) {
      if(Pegasus.Ref.Player == null) {
        // Player, Settings, Cashier and Blackboard are created as plain models and assigned
        // directly; the later slots use CreateRef and are reached through .Ref.
        Pegasus.Ref.Player = context.ModelService.Create<PlayerModel>();
        Pegasus.Ref.Player.Init(context);
      }
      if(Pegasus.Ref.Settings == null) {
        Pegasus.Ref.Settings = context.ModelService.Create<SettingsModel>();
        Pegasus.Ref.Settings.Init();
      }
      if(Pegasus.Ref.Cashier == null) {
        Pegasus.Ref.Cashier = context.ModelService.Create<CashierModel>();
        Pegasus.Ref.Cashier.Init(context);
      }
      if(Pegasus.Ref.Blackboard == null) {
        Pegasus.Ref.Blackboard = context.ModelService.Create<BlackboardModel>();
        Pegasus.Ref.Blackboard.Init();
      }
      if(Pegasus.Ref.ShopModelDynamic == null) {
        // The shop ref is created without any Init call.
        Pegasus.Ref.ShopModelDynamic = context.ModelService.CreateRef<ShopModel>();
      }
      
      
      if(Pegasus.Ref.SoftSubscriptionsModelDynamic == null) {
        Pegasus.Ref.SoftSubscriptionsModelDynamic = context.ModelService.CreateRef<SoftSubscriptionsModel>();
        Pegasus.Ref.SoftSubscriptionsModelDynamic.Ref.Init();
      }
      
      if(Pegasus.Ref.CharacterInventoryDynamic == null) {
        Pegasus.Ref.CharacterInventoryDynamic = context.ModelService.CreateRef<CharacterInventoryModel>();
        // Both Init arguments are Int32.MaxValue, as for the XP item and memory inventories below.
        Pegasus.Ref.CharacterInventoryDynamic.Ref.Init(Int32.MaxValue, Int32.MaxValue);

        var config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
        var startTeam = config.GetStartTeam();
        var startTeamLevel = config.GetStartTeamLevel();
        var startTeamRarity = config.GetStartTeamRarity();
        
        // The level and rarity arrays are read by the same index as the team array, so each must
        // be at least as long; e.g. the third starting character takes startTeamLevel[2] and
        // startTeamRarity[2]. The team is added only when the inventory was just created, so an
        // existing inventory never receives it twice.
        for (int i = 0; i < startTeam.Length; ++i) {
          // Each character gets its own progression, stats and memory container models, which are
          // passed to Init.
          var c = context.ModelService.Create<CharacterModel>();
          var p = context.ModelService.Create<CharacterProgressionModel>();
          var st = context.ModelService.Create<CharacterStatsModel>();
          var memory = context.ModelService.Create<CharacterMemoryContainerModel>();
          c.Init(context, startTeam[i], startTeamLevel[i], startTeamRarity[i], p, memory, st); 
          
          Pegasus.Ref.CharacterInventoryDynamic.Ref.AddItem(c);
        }
      }
      
      if(Pegasus.Ref.XpItemInventoryDynamic == null) {
        Pegasus.Ref.XpItemInventoryDynamic = context.ModelService.CreateRef<XpItemInventoryModel>();
        Pegasus.Ref.XpItemInventoryDynamic.Ref.Init(Int32.MaxValue, Int32.MaxValue);
      }
      if(Pegasus.Ref.MemoryInventoryDynamic == null) {
        Pegasus.Ref.MemoryInventoryDynamic = context.ModelService.CreateRef<MemoryInventoryModel>();
        Pegasus.Ref.MemoryInventoryDynamic.Ref.Init(Int32.MaxValue, Int32.MaxValue);
      }
      
      if (Pegasus.Ref.Gacha == null) {
        Pegasus.Ref.Gacha = context.ModelService.CreateRef<GachaModel>();
        Pegasus.Ref.Gacha.Ref.Init(context);
      }
      
      if(Pegasus.Ref.TimedMissionsDynamic == null) {
        Pegasus.Ref.TimedMissionsDynamic = context.ModelService.CreateRef<TimedMissionModel>();
        // Reads the character inventory, player level and cashier set by the steps above.
        Pegasus.Ref.TimedMissionsDynamic.Ref.Init(Pegasus.Ref.CharacterInventoryDynamic.Ref.Inventory, Pegasus.Ref.Player.Level, context, Pegasus.Ref.Cashier);
      }
      if (Pegasus.Ref.CaseContainerDynamic == null) {
        Pegasus.Ref.CaseContainerDynamic = context.ModelService.CreateRef<CaseContainerModel>();
        Pegasus.Ref.CaseContainerDynamic.Ref.Init(context.Time);
      }
      if (Pegasus.Ref.EvolutionMaterialsDynamic == null) {
        Pegasus.Ref.EvolutionMaterialsDynamic = context.ModelService.CreateRef<EvolutionMaterialContainerModel>();
        Pegasus.Ref.EvolutionMaterialsDynamic.Ref.Init(context);
      }
      if (Pegasus.Ref.DailyDungeonDynamic == null) {
        Pegasus.Ref.DailyDungeonDynamic = context.ModelService.CreateRef<DailyDungeonModel>();
        // Daily dungeon, solo clue and FTUE battle models also take the cashier, so they must stay
        // after its creation.
        Pegasus.Ref.DailyDungeonDynamic.Ref.Init(context, Pegasus.Ref.Cashier);
      }
      if (Pegasus.Ref.LocationModelDynamic == null) {
        Pegasus.Ref.LocationModelDynamic = context.ModelService.CreateRef<LocationModel>();
        Pegasus.Ref.LocationModelDynamic.Ref.Init(context);
      }
      if (Pegasus.Ref.EvidenceModelDynamic == null) {
        Pegasus.Ref.EvidenceModelDynamic = context.ModelService.CreateRef<EvidenceModel>();
        Pegasus.Ref.EvidenceModelDynamic.Ref.Init(context);
      }
      if (Pegasus.Ref.SoloClueModelDynamic == null) {
        Pegasus.Ref.SoloClueModelDynamic = context.ModelService.CreateRef<SoloClueModel>();
        Pegasus.Ref.SoloClueModelDynamic.Ref.Init(context, Pegasus.Ref.Cashier, Pegasus.Ref.Player.Level);
      }
      if (Pegasus.Ref.FTUEModelDynamic == null) {
        Pegasus.Ref.FTUEModelDynamic = context.ModelService.CreateRef<FirstTimeUserExperience.FTUEModel>();
        Pegasus.Ref.FTUEModelDynamic.Ref.Init(context);
      }
      if (Pegasus.Ref.SocialMissonsModelDynamic == null) {
        Pegasus.Ref.SocialMissonsModelDynamic = context.ModelService.CreateRef<SocialMissionsModel>();
        Pegasus.Ref.SocialMissonsModelDynamic.Ref.Init(context);
      }
      if (Pegasus.Ref.FTUEBattlesModelDynamic == null) {
        Pegasus.Ref.FTUEBattlesModelDynamic = context.ModelService.CreateRef<FirstTimeUserExperience.FTUEBattlesModel>();
        Pegasus.Ref.FTUEBattlesModelDynamic.Ref.Init(context, Pegasus.Ref.Cashier);
      }
    }
    public override ModelRef[] GetModelRefs() {
      // Only the root model is declared; the sub-models are reached and created through it.
      return new ModelRef[] {Pegasus};
    }
  }
}
