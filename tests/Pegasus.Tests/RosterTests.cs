using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Shop;
using Pegasus.UX;
using Pegasus.UX.CharacterRoster;
using Pegasus.UX.Popup;
using UnityEngine;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The character roster and memories, opened by the StreetHUD's roster
    /// button. What they work on comes the way the game gives it: the recruit gacha pack
    /// (Gacha_Recruit, bought with cash) holds a second Alpha, six XP items, two evolution
    /// materials and a memory.
    /// </summary>
    [Collection("Engine")]
    public class RosterTests
    {
        [Fact]
        public void TheRosterUpgradesACharacterToItsMaxEvolvesItAndScrapsADuplicate()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                PegasusModel model = game.Model;
                BuyRecruitPack(game);
                CharacterRosterPopup roster = OpenRoster(game);
                List<CharacterRosterItem> alphas = GameHarness.Field<List<CharacterRosterItem>>(roster, "_characterRosterItems")
                    .Where(item => item.Character.Id == "0001_Character_Alpha").ToList();
                CharacterModel kept = alphas[0].Character;
                CharacterModel spare = alphas[1].Character;
                int cash = model.Cashier.GetCurrencyAmount(CurrencyType.Cash);

                alphas[0].OnClicked();
                roster.OpenTab((int)CharacterRosterPopup.Tab.Upgrade);
                GameHarness.Field<List<XpInventoryItem>>(roster, "_xpInventoryItems").Take(5).ToList().ForEach(item => item.OnClicked());
                roster.UpgradeCharacter();
                Assert.Equal((2, 150), (kept.Progression.Level, kept.Progression.CurrentLevelXP));
                Assert.Equal(cash - 50, model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
                GameHarness.Field<List<XpInventoryItem>>(roster, "_xpInventoryItems").Single().OnClicked();
                roster.UpgradeCharacter();
                Assert.Empty(model.XpItemInventoryDynamic.Ref.Inventory);

                roster.OpenTab((int)CharacterRosterPopup.Tab.Evolution);
                roster.OnClickEvolve();
                Assert.Equal((2, 1), (kept.Progression.Rarity, kept.Progression.Level));
                Assert.Equal(0, model.EvolutionMaterialsDynamic.Ref.Materials.Sum(material => material.Amount));

                cash = model.Cashier.GetCurrencyAmount(CurrencyType.Cash);
                alphas[1].OnClicked();
                roster.OnClickScrap();
                game.WaitFor<ScrapConfirmationPopup>().OnButtonOkClick();
                Assert.DoesNotContain(spare, model.CharacterInventoryDynamic.Ref.Inventory);
                Assert.Contains(kept, model.CharacterInventoryDynamic.Ref.Inventory);
                Assert.Contains(model.Cashier.RewardEntries, entry => entry.RewardSource == RewardSource.ScrappingCharacter && entry.AvailableToPlayer && entry.IsConsumed);
                // The scrap box (GachaBox_CharacterScrapEnforcerRarity1) gives 100 cash and a material.
                Assert.Equal(cash + 100, model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
                Assert.Equal(1, model.EvolutionMaterialsDynamic.Ref.Materials.Sum(material => material.Amount));
            }
        }

        [Fact]
        public void TheMemoryTabEquipsUpgradesRemovesAndScrapsAMemory()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                PegasusModel model = game.Model;
                MemoryInventoryModel inventory = model.MemoryInventoryDynamic.Ref;
                BuyRecruitPack(game);
                CharacterRosterPopup roster = OpenRoster(game);
                CharacterModel character = GameHarness.Field<CharacterModel>(roster, "_selectedCharacter");
                MemoryModel memory = inventory.Inventory.Single();
                // The popup's prefab holds a polaroid for each of the six memory slots.
                List<MemoryPolaroid> slots = GameHarness.Field<List<MemoryPolaroid>>(roster, "_memorySlots");
                for (int i = 0; i < 6; i++)
                {
                    GameObject slot = new GameObject("MemorySlot" + i);
                    slot.transform.SetParent(roster.transform, false);
                    slots.Add(slot.AddComponent<MemoryPolaroid>());
                }
                int cash = model.Cashier.GetCurrencyAmount(CurrencyType.Cash);

                roster.OpenTab((int)CharacterRosterPopup.Tab.Memories);
                GameHarness.Field<List<MemoryPolaroid>>(roster, "_memoryPolaroids").Single().OnClicked();
                GameHarness.Field<MemoryDetails>(roster, "_newMemoryDetails").OnAssignPressed();
                game.WaitFor<DialogPopup>().OnButtonClicked(true);
                Assert.Contains(memory, character.MemoryContainer.GetAllMemories());
                Assert.Empty(inventory.Inventory);

                slots[(int)memory.Slot].OnClicked();
                GameHarness.Field<MemoryDetails>(roster, "_characterMemoryDetails").OnStrengthenPressed();
                MemoryEditingPopup editing = game.WaitFor<MemoryEditingPopup>();
                editing.OnUpgradeButtonClicked();
                Assert.Equal(2, memory.Level);

                Assert.True(game.RunUntil(() => !GameHarness.Field<bool>(editing, "_upgrading"), 1000));
                editing.OnRemoveClicked();
                game.WaitFor<DialogPopup>().OnButtonClicked(true);
                Assert.DoesNotContain(memory, character.MemoryContainer.GetAllMemories());
                Assert.Same(memory, inventory.Inventory.Single());
                Assert.Equal(cash - 20, model.Cashier.GetCurrencyAmount(CurrencyType.Cash));

                // Scrapping a memory has no screen: the command runs as the game would send it.
                game.GameManager.Pipeline.ExecuteCommand(new ScrapMemoryCommand(memory, inventory));
                Assert.Empty(inventory.Inventory);
            }
        }

        [Fact]
        public void TheServerReplaysEachRosterAndMemoryCommandFromTheBytesTheClientSends()
        {
            ModelSession client = ModelSession.NewPlayer();
            PegasusModel m = client.Model;
            client.Run(new RefreshShopCommand(m.ShopModelDynamic.Ref));
            client.Run(new BuyShopItemCommand(m, m.ShopModelDynamic.Ref, m.Cashier, "Gacha_Recruit"));
            foreach (long id in m.ShopModelDynamic.Ref.GetItemById("Gacha_Recruit").RewardEntryIds)
            {
                client.Run(new ConsumeRewardCommand(m.Cashier, id, m.CharacterInventoryDynamic.Ref, m.XpItemInventoryDynamic.Ref,
                    m.MemoryInventoryDynamic.Ref, m.EvolutionMaterialsDynamic.Ref, m.CaseContainerDynamic.Ref, m.Player, m.SoftSubscriptionsModelDynamic.Ref));
            }
            ModelSession server = client.SaveAndReload();
            List<CharacterModel> alphas = m.CharacterInventoryDynamic.Ref.Inventory.Where(c => c.Id == "0001_Character_Alpha").ToList();
            MemoryModel memory = m.MemoryInventoryDynamic.Ref.Inventory.Single();
            List<long> xpItems = m.XpItemInventoryDynamic.Ref.Inventory.Take(5).Select(item => item.RefId).ToList();

            ModelCommand[] commands =
            {
                new UpgradeCharacterCommand(xpItems, alphas[0], m.XpItemInventoryDynamic.Ref, m.Cashier),
                new ChooseMemoryCommand(alphas[0], memory, m.MemoryInventoryDynamic.Ref),
                new UpgradeMemoryCommand(memory, m.Cashier, m.CharacterInventoryDynamic.Ref, m.MemoryInventoryDynamic.Ref),
                new RemoveMemoryCommand(memory, alphas[0], m.MemoryInventoryDynamic.Ref, m.Cashier),
                new ScrapMemoryCommand(memory, m.MemoryInventoryDynamic.Ref),
                new ScrapCharacterCommand(m.CharacterInventoryDynamic.Ref, m.Cashier, alphas[1]),
            };
            foreach (ModelCommand command in commands)
            {
                server.Host.ExecuteCommand(server.Context, server.Time, client.Host.ExecuteCommand(client.Context, command));
                Assert.Equal(Summary(client), Summary(server));
            }
        }

        private static string Summary(ModelSession s)
        {
            PegasusModel m = s.Model;
            return string.Join(";", m.Cashier.GetCurrencyAmount(CurrencyType.Cash), m.Cashier.RewardEntries.Count,
                string.Join(",", m.CharacterInventoryDynamic.Ref.Inventory.Select(c => c.Id + "/" + c.Progression.Level + "/" + c.Progression.CurrentLevelXP + "/" + c.MemoryContainer.GetInstalledMemoryCount())),
                m.XpItemInventoryDynamic.Ref.Inventory.Count,
                string.Join(",", m.MemoryInventoryDynamic.Ref.Inventory.Select(memory => memory.Id + "/" + memory.Level)));
        }

        /// <summary>Buys the recruit pack and claims its rewards, as the gacha's reveal does.</summary>
        private static void BuyRecruitPack(GameHarness game)
        {
            PegasusModel model = game.Model;
            ShopModel shop = model.ShopModelDynamic.Ref;
            game.GameManager.Pipeline.ExecuteCommand(new RefreshShopCommand(shop));
            game.GameManager.Pipeline.ExecuteCommand(new BuyShopItemCommand(model, shop, model.Cashier, "Gacha_Recruit"));
            foreach (long id in shop.GetItemById("Gacha_Recruit").RewardEntryIds)
            {
                game.GameManager.ConsumeReward(id);
            }
        }

        private static CharacterRosterPopup OpenRoster(GameHarness game)
        {
            game.Popups.Get<StreetHUD>(hud => hud.ButtonCClick());
            CharacterRosterPopup roster = null;
            Assert.True(game.RunUntil(() =>
            {
                game.Popups.Get<CharacterRosterPopup>(popup => roster = popup);
                return roster != null && GameHarness.Field<CharacterModel>(roster, "_selectedCharacter") != null;
            }, 300));
            return roster;
        }
    }
}
