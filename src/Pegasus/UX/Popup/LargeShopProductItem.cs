/*
 * Large shop tile that fills its labels from the base class's item and definition on each
 * visualization refresh, and shows or hides a countdown timer every frame.
 */
namespace Pegasus.UX.Popup
{
    using Model.Shop;

    using UnityEngine;
    using TMPro;

    using QuareTor.Sdk.Core;

    public class LargeShopProductItem : ShopProductItemBase
    {
        [SerializeField]
        private TextMeshProUGUI _currentStepText;

        [SerializeField]
        private TextMeshProUGUI _idText;

        [SerializeField]
        private TextMeshProUGUI _priceText;

        [SerializeField]
        private TextMeshProUGUI _descriptionText;

        [SerializeField]
        private TextMeshProUGUI _timerText;

        [SerializeField]
        private GameObject _timerRoot;

        public override void UpdateVisualization(ItemAvailability availability)
        {
            base.UpdateVisualization(availability);

            // The step number from the item is shown one higher, so step 0 reads as "1".
            _currentStepText.text = (_item.GetCurrentPurhcaseStepNumber(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) + 1).ToString();
            _idText.text = _definition.ShopProductDefinitionId + availability.ToString();
            // The price label is set only when the item can be bought; in other states it keeps
            // whatever text it last had.
            if (availability == ItemAvailability.CanPurchase)
            {
                PurchaseStep step = _item.GetCurrentStep(_definition);
                _priceText.text = Localization.Instance.GetCurrencyAmount(step.CurrencyType, step.Cost);
            }
            _descriptionText.text = Localization.Instance.GetDescriptionOfShopProduct(_item);
        }

        public void Update()
        {
            long countDown = GetCountDown();
            UXHelpers.GameObjectSetActive(_timerRoot, countDown > 0);
            // A countdown of zero or less hides the timer root and leaves the timer text
            // unchanged.
            if (countDown > 0)
            {
                _timerText.text = UXHelpers.FormatTime(countDown);
            }
        }
    }
}
