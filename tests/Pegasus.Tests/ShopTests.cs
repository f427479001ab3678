using System.Linq;
using Billing;
using Pegasus.Model;
using Pegasus.Model.Shop;
using Pegasus.UX;
using Pegasus.UX.Popup;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// The shop: the StreetHUD's shop button opens the ShopPopup, whose pages hold a tile
    /// per product; a tap buys it (BuyShopItemCommand) and the RewardPopup hands the rewards over.
    /// A real-money product goes through the app store's billing: refused unpaid, granted once paid.
    /// </summary>
    [Collection("Engine")]
    public class ShopTests
    {
        [Fact]
        public void ShopTilesBuyWithSoftCurrencyAndARealMoneyProductOnlyOncePaid()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                PegasusModel model = game.Model;
                ShopModel shop = model.ShopModelDynamic.Ref;
                game.Popups.Get<StreetHUD>(hud => hud.ShopClicked());
                SmallShopProductItem memoryTile = null;
                SmallShopProductItem diamondsTile = null;
                Assert.True(game.RunUntil(() => (memoryTile = Tile("Product_Memory")) != null && (diamondsTile = Tile("Product_Diamonds")) != null, 300));

                Tap(memoryTile);
                Assert.Equal(80, model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));
                Assert.True(game.Popups.IsOpen<RewardPopup>());
                Assert.True(game.RunUntil(() => model.MemoryInventoryDynamic.Ref.Inventory.Count == 1, 100));
                Assert.True(model.Cashier.GetRewardEntryById(shop.GetItemById("Product_Memory").RewardEntryIds.Single()).IsConsumed);
                game.Popups.Get<RewardPopup>(popup => popup.ButtonCloseClick());
                Assert.True(game.Popups.IsOpen<ShopPopup>() && game.Popups.IsOpen<StreetHUD>());

                int entries = model.Cashier.RewardEntries.Count;
                Tap(diamondsTile);
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<NotificationPopup>(), 5));
                Assert.Equal(entries, model.Cashier.RewardEntries.Count);
                Assert.Equal(0, shop.GetItemById("Product_Diamonds").TimesBought);
                Assert.Equal(80, model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));

                AppStoreBilling.SetPaid("Product_Diamonds");
                Tap(diamondsTile);
                Assert.True(game.RunUntil(() => model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds) == 130, 100));
                Assert.Equal(1, shop.GetItemById("Product_Diamonds").TimesBought);
            }
        }

        private static SmallShopProductItem Tile(string productId)
        {
            return Object.FindObjectsOfType<SmallShopProductItem>()
                .FirstOrDefault(tile => GameHarness.Field<ShopProductDefinition>(tile, "_definition").ShopProductDefinitionId == productId);
        }

        private static void Tap(ShopProductItemBase tile)
        {
            GameHarness.Field<ButtonAnalytics>(tile, "_button").onClick.Invoke();
        }
    }
}
