/*
 * Shows a debug view of one shop product on top of the base item display: purchase step, product
 * id with availability, optional timer and price. UpdateVisualization fills these from the
 * inherited _item and _definition, and Update refreshes the timer text each frame.
 */
using UnityEngine;
using TMPro;
using Pegasus.Model;
using Pegasus.Model.Shop;
using QuareTor.Sdk.Core;

namespace Pegasus.UX.Popup
{
    public class TestShopProductItem : ShopProductItemBase
    {
        [SerializeField] private TextMeshProUGUI _currentStepText = null;
        [SerializeField] private TextMeshProUGUI _idText = null;
        [SerializeField] private TextMeshProUGUI _timeText = null;
        [SerializeField] private TextMeshProUGUI _priceText = null;
        public override void UpdateVisualization(ItemAvailability availability)
        {
            base.UpdateVisualization(availability);
            // Shows one more than the returned step number, so a step number of 0 displays as 1.
            _currentStepText.text = (_item.GetCurrentPurhcaseStepNumber(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) + 1).ToString();
            // Appends the availability enum name directly to the id, with no separator.
            _idText.text = _definition.ShopProductDefinitionId + availability.ToString();
            if (_definition.ShowTimer)
            {
                _timeText.gameObject.SetActive(true);
            }
            else
            {
                _timeText.gameObject.SetActive(false);
            }
            // Price is written only when the item can be bought; in any other state the previous
            // price text stays.
            if (availability == ItemAvailability.CanPurchase)
            {
                PurchaseStep step = _item.GetCurrentStep(_definition);
                _priceText.text = Localization.Instance.GetCurrencyAmount(step.CurrencyType, step.Cost);
            }
        }
        private void Update()
        {
            long timeRemaining = GetCountDown();
            // A negative countdown leaves the last timer text in place.
            if (timeRemaining >= 0)
            {
                _timeText.text = UXHelpers.FormatTime(timeRemaining);
            }
        }
    }
}
