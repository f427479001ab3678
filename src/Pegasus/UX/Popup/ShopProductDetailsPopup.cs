/*
 * Shows one shop product's description and buys it. Init keeps the shop item model and the list
 * entry that opened the popup, looks up the product definition by the item id and wires the buy
 * button. Buying waits for the shop model and runs the buy command. It then refreshes the list
 * entry's availability, closes this popup and opens a reward popup with the item's reward entries.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model.Shop;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class ShopProductDetailsPopup : PopupBase
    {
        private ShopProductDefinition _shopProductDefinition;
        [SerializeField]
        private ButtonAnalytics _button;
        [SerializeField]
        private TMPro.TextMeshProUGUI _descriptionText;

        private ShopProductItemBase _shopItem;
        private ShopItemModel _item;
        public void Init(ShopItemModel item, ShopProductItemBase shopItem)
        {
            _shopItem = shopItem;
            _item = item;
            _shopProductDefinition = QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ShopConfig>("ShopConfig").GetProductById(item.Id);
            // Listeners are cleared first, so repeated Init calls on the same popup leave only one
            // buy handler.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(OnBuyClicked);
            _button.AnalyticsId = "shop_details_buy_" + _shopProductDefinition.ShopProductDefinitionId;
            _descriptionText.text = Localization.Instance.GetDescriptionOfShopProduct(item);
        }

        public void OnBuyClicked()
        {
            Pegasus.Model.PegasusModel pegasusModel = QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
            QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(pegasusModel.ShopModelDynamic, (model) =>
            {
                QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BuyShopItemCommand(pegasusModel, model, pegasusModel.Cashier, _shopProductDefinition.ShopProductDefinitionId));
                // Availability is recomputed after the purchase, at the current pipeline time, so
                // the list entry shows the state after buying.
                ItemAvailability availableToPurchase = _item.CanPurchase(QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _shopProductDefinition, pegasusModel.Cashier);
                _shopItem.UpdateVisualization(availableToPurchase);
                QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<ShopProductDetailsPopup>();
                List<Pegasus.Model.RewardEntry> rewardEntries = new List<Model.RewardEntry>();
                // Entries are fetched from the cashier by id in the item's order and passed to the
                // reward popup with a null second argument.
                for (int i = 0; i < _item.RewardEntryIds.Count; i++)
                {
                    rewardEntries.Add(pegasusModel.Cashier.GetRewardEntryById(_item.RewardEntryIds[i]));
                }
                QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Open<RewardPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(rewardEntries, null);
                });
            });
        }

        public void OnButtonCloseClick()
        {
            QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<ShopProductDetailsPopup>();
        }
    }
}
