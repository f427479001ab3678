using System.Linq;
using Pegasus.Model;
using Pegasus.Model.Shop;
using Pegasus.UX;
using Pegasus.UX.Popup;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Gacha: the StreetHUD's gacha button opens the reveal and selection popups, a tap on a
    /// product tile buys it (BuyShopItemCommand), the reveal shows the pull and, once dismissed, the
    /// rewards are claimed (ConsumeRewardCommand) into the player's inventories.
    /// </summary>
    [Collection("Engine")]
    public class GachaTests
    {
        [Fact]
        public void AGachaTileBuysAPullThatTheRevealHandsToThePlayer()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                PegasusModel model = game.Model;
                int cash = model.Cashier.GetCurrencyAmount(CurrencyType.Cash);
                int characters = model.CharacterInventoryDynamic.Ref.Inventory.Count;

                game.Popups.Get<StreetHUD>(hud => hud.ButtonAClick());
                LargeGachaProductItem tile = null;
                Assert.True(game.RunUntil(() => (tile = Object.FindObjectsOfType<LargeGachaProductItem>()
                    .FirstOrDefault(t => GameHarness.Field<ShopProductDefinition>(t, "_definition").ShopProductDefinitionId == "Gacha_Recruit")) != null, 300));
                Assert.True(game.Popups.IsOpen<GachaSelectionPopup>());

                GameHarness.Field<ButtonAnalytics>(tile, "_button").onClick.Invoke();
                GachaRevealPopup reveal = game.WaitFor<GachaRevealPopup>();
                Assert.True(game.RunUntil(() => reveal.IsRevealActive, 100));
                ShopItemModel item = model.ShopModelDynamic.Ref.GetItemById("Gacha_Recruit");
                RewardEntry pull = model.Cashier.GetRewardEntryById(item.RewardEntryIds.Single());
                Assert.Equal(cash - 300, model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
                Assert.False(pull.IsConsumed);

                reveal.CloseClicked();
                Assert.True(game.RunUntil(() => pull.IsConsumed, 100));
                Assert.False(reveal.IsRevealActive);
                Assert.Equal(characters + 1, model.CharacterInventoryDynamic.Ref.Inventory.Count);
                Assert.Equal(6, model.XpItemInventoryDynamic.Ref.Inventory.Count);
                Assert.Equal("Memory_Strength", model.MemoryInventoryDynamic.Ref.Inventory.Single().Id);
                Assert.False(GameHarness.Field<ButtonAnalytics>(tile, "_button").interactable);
            }
        }
    }
}
