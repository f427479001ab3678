/*
 * Command that grants every unconsumed item of one reward entry held by the cashier, routing each
 * item by its type into the matching inventory, currency, case, player or subscription model. The
 * entry is found by guid and must exist, be unconsumed and be available to the player, or Execute
 * throws. Each item is flagged consumed right after it is granted. Once the loop ends, the cashier
 * is told the entry is consumed and its consume time is set.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Character;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;

namespace Pegasus.Model {
  public class ConsumeRewardCommand : ModelCommand {
    public ModelRef<CashierModel> Cashier;
    public long RewardEntryGuid;
    
    public ModelRef<CharacterInventoryModel> CharacterInventoryDynamic;
    public ModelRef<XpItemInventoryModel> XpItemInventoryDynamic;
    public ModelRef<MemoryInventoryModel> MemoryInventoryDynamic;
    public ModelRef<EvolutionMaterialContainerModel> EvolutionMaterialContainerModelDynamic;
    public ModelRef<CaseContainerModel> CaseContainerDynamic;
    public ModelRef<PlayerModel> PlayerModelDynamic;
    public ModelRef<SoftSubscriptionsModel> SoftSubscriptionsModelDynamic;
    
    
    
    public ConsumeRewardCommand() {}
    
    public ConsumeRewardCommand(
      CashierModel cashier, 
      long rewardEntryGuid,
      CharacterInventoryModel characterInventoryDynamic,
      XpItemInventoryModel xpItemInventoryDynamic,
      MemoryInventoryModel memoryInventoryDynamic,
      EvolutionMaterialContainerModel evolutionMaterialContainerModelDynamic,
      CaseContainerModel caseContainerDynamic,
      PlayerModel playerModelDynamic,
      SoftSubscriptionsModel softSubscriptionsModelDynamic) {
      EvolutionMaterialContainerModelDynamic = new ModelRef<EvolutionMaterialContainerModel>(evolutionMaterialContainerModelDynamic);
      CharacterInventoryDynamic = new ModelRef<CharacterInventoryModel>(characterInventoryDynamic);
      XpItemInventoryDynamic = new ModelRef<XpItemInventoryModel>(xpItemInventoryDynamic);
      MemoryInventoryDynamic = new ModelRef<MemoryInventoryModel>(memoryInventoryDynamic);
      Cashier = new ModelRef<CashierModel>(cashier);
      CaseContainerDynamic = new ModelRef<CaseContainerModel>(caseContainerDynamic);
      PlayerModelDynamic = new ModelRef<PlayerModel>(playerModelDynamic);
      SoftSubscriptionsModelDynamic = new ModelRef<SoftSubscriptionsModel>(softSubscriptionsModelDynamic);
      RewardEntryGuid = rewardEntryGuid;
    }
    
    public override void Execute(ModelCommandContext context) {
      // Only the first ConfigList row is used, here for the guild notification rarity threshold.
      var configList = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList");
      var config = configList[0];
      
      var rewardEntry = Cashier.Ref.GetRewardEntryById(RewardEntryGuid);
      if (rewardEntry == null) {
        // The message appends each entry as its index, " : " and id, with no separator between
        // entries.
        string s = "e:";
        for (int i = 0; i < Cashier.Ref.RewardEntries.Count; i++) {
          s += i + " : " + Cashier.Ref.RewardEntries[i].Id;
        }
        throw new Exception("No reward entry found with Guid:" + RewardEntryGuid + " c1:" + Cashier.Ref.RewardEntries.Count + " v:" + s);
      }
      
      if (rewardEntry.IsConsumed) {
        throw new Exception(String.Format("Reward entry already consumed id:{0} source:{1} created:{2}", rewardEntry.Id, rewardEntry.RewardSource, rewardEntry.RewardCreationTime));
      }
      
      if (!rewardEntry.AvailableToPlayer) {
        throw new Exception(String.Format("Reward entry not available to player id:{0} source:{1} created:{2}", rewardEntry.Id, rewardEntry.RewardSource, rewardEntry.RewardCreationTime));
      }
      
      // Items already flagged consumed are skipped, and each item is flagged only after its case
      // succeeds. An item whose case throws, including one of an unknown type, is therefore left
      // unflagged, while earlier items keep their flag.
      for (int i = 0; i < rewardEntry.RewardItems.Count; i++) {
        if(rewardEntry.RewardItems[i].IsConsumed)
          continue;
        
        switch(rewardEntry.RewardItems[i].RewardType) {
          case ItemType.Character:
            CharacterInventoryDynamic.Ref.AddItem(rewardEntry.RewardItems[i].CharacterItem);
            // A guild notification is published only when the player is in a guild (GuildId not
            // empty) and the character's rarity reaches the config threshold; it carries the
            // character id and the rarity as text.
            if (PlayerModelDynamic.Ref.GuildId != Guid.Empty && rewardEntry.RewardItems[i].CharacterItem.Progression.Rarity >= config.GuildCharacterRarityToNotify) {
              context.PublishCommand(PlayerModelDynamic.Ref.GuildId, new SendNotificationToGuildSharedCommand() {
                Time = context.Time,
                MessageType = SystemMessageType.PlayerGotCharacter,
                ItemIds = new System.Collections.Generic.List<string>(){
                  rewardEntry.RewardItems[i].CharacterItem.Id,
                  rewardEntry.RewardItems[i].CharacterItem.Progression.Rarity.ToString()
                }
              });
            }
            break;
          case ItemType.XpItem:
            XpItemInventoryDynamic.Ref.AddItem(rewardEntry.RewardItems[i].XpItemItem);
            break;
          case ItemType.Memory:
            MemoryInventoryDynamic.Ref.AddItem(rewardEntry.RewardItems[i].MemoryItem);
            break;
          case ItemType.Currency:
            var currencySource = rewardEntry.RewardItems[i].CurrencySource;
            // RewardId is parsed as a CurrencyType name in any letter case; any other name makes
            // Enum.Parse throw.
            Cashier.Ref.AddCurrency((CurrencyType) Enum.Parse(typeof(CurrencyType), rewardEntry.RewardItems[i].RewardId, true), rewardEntry.RewardItems[i].RewardAmount, currencySource, context.Time);
            break;
          case ItemType.EvolutionMaterial:
            EvolutionMaterialContainerModelDynamic.Ref.Add(rewardEntry.RewardItems[i].EvolutionItem);
            break;
          case ItemType.Intel:
            var currentCase = CaseContainerDynamic.Ref.GetCurrentCase(context.ContentManager);
            // With no current case the intel amount is added nowhere, yet the item is still
            // flagged consumed below.
            if (currentCase != null) {
              currentCase.AddIntel(context.ContentManager, rewardEntry.RewardItems[i].RewardAmount);
            }
            break;
          case ItemType.PlayerXp:
            PlayerModelDynamic.Ref.AddXp(rewardEntry.RewardItems[i].RewardAmount, context, Cashier.Ref);
            break;
          case ItemType.SoftSubscription:
            SoftSubscriptionsModelDynamic.Ref.AddSubscriptions(rewardEntry.RewardItems[i].RewardId, Cashier.Ref, context);
            break;
          default:
            throw new Exception("Unhandled reward type: " + rewardEntry.RewardItems[i].RewardType);
        }
        rewardEntry.RewardItems[i].IsConsumed = true;
      }
      
      // This runs only after every item was granted; the consume time is stamped with the
      // command's context time.
      Cashier.Ref.RewardEntryConsumed(rewardEntry);
      rewardEntry.RewardConsumeTime = context.Time;
    }
    
    /// <summary>
    /// Lists all eight model references held by this command, covering every model Execute reads or
    /// changes.
    /// </summary>
    public override ModelRef[] GetModelRefs() {
      return new ModelRef[]{Cashier, CharacterInventoryDynamic, XpItemInventoryDynamic, MemoryInventoryDynamic, EvolutionMaterialContainerModelDynamic, CaseContainerDynamic, PlayerModelDynamic, SoftSubscriptionsModelDynamic};
    }
  }
}
