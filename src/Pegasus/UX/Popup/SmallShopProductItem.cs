/*
 * Extends the shop tile with text fields for the step number, id, availability, description and
 * price, filled in each time the visualization updates.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class SmallShopProductItem : ShopProductItemBase
    {
        [SerializeField] private TextMeshProUGUI _currentStepText;
        [SerializeField] private TextMeshProUGUI _idText;
        [SerializeField] private TextMeshProUGUI _priceText;
        [SerializeField] private TextMeshProUGUI _descriptionText;

        public override void UpdateVisualization(ItemAvailability availability)
        {
            base.UpdateVisualization(availability);
            // The step number gets 1 added so it displays starting from 1 rather than 0.
            _currentStepText.text = (_item.GetCurrentPurhcaseStepNumber(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager)+1).ToString();
            _idText.text = _definition.ShopProductDefinitionId + availability.ToString();

            _descriptionText.text = Localization.Instance.GetDescriptionOfShopProduct(_item);
            // The price text is written only when the item can be purchased. Otherwise it keeps
            // whatever text it already had.
            if (availability == ItemAvailability.CanPurchase)
            {
                var step = _item.GetCurrentStep(_definition);
                _priceText.text = Localization.Instance.GetCurrencyAmount(step.CurrencyType, step.Cost);
            }
        }
    }
}
