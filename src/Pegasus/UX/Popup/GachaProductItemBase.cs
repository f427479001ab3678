/*
 * Base shop entry for gacha products. Init wires the optional info button with an analytics id.
 * UpdateVisualization fills the name, price, currency, description and step text from the
 * definition and the item's current purchase step. Update refreshes the countdown every frame, but
 * only shows it when UpdateVisualization has set _timerEnabled, so visualization must run first.
 * The info button opens a possible-rewards popup on top of the shop. Granted rewards go to the
 * gacha selection popup to resolve.
 */
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public abstract class GachaProductItemBase : ShopProductItemBase
    {
        [SerializeField] protected ButtonAnalytics _infoButton;
        [SerializeField] private TMPro.TextMeshProUGUI _idText;
        [SerializeField] private TMPro.TextMeshProUGUI _priceText;
        [SerializeField] private TMPro.TextMeshProUGUI _descriptionText;
        [SerializeField] private GameObject _currencyRoot;
        [SerializeField] private TMPro.TextMeshProUGUI _currencyType;
        [SerializeField] private TMPro.TextMeshProUGUI _currencyAmount;
        [SerializeField] private TMPro.TextMeshProUGUI _timerText;
        [SerializeField] private Image _currencyIcon;
        [SerializeField] private GameObject _currencyIconContainer;
        [SerializeField] private TMPro.TextMeshProUGUI _currentStepText;
        [SerializeField] private GameObject _currentStepRoot;
        [SerializeField] private GameObject _timerRoot;
        
        /// <summary>
        /// Set in UpdateVisualization and read every frame by Update. It stays false until the
        /// first visualization.
        /// </summary>
        private bool _timerEnabled;

        #region Public Overrides

        protected override string _analyticsTag
        {
            // This prefix starts the analytics ids. A definition id "X" gives the info button
            // "Gacha_info_X".
            get { return "Gacha_"; }
        }

        public override void Init(ShopProductDefinition definition, ShopItemModel item, ShopModel shopModel)
        {
            base.Init(definition, item, shopModel);

            if (_infoButton != null)
            {
                // Clearing listeners first stops repeated Init calls from stacking OnInfoClicked
                // handlers.
                _infoButton.onClick.RemoveAllListeners();
                _infoButton.AnalyticsId = _analyticsTag + "info_" + _definition.ShopProductDefinitionId;
                _infoButton.onClick.AddListener(OnInfoClicked);
            }
        }

        public override void UpdateVisualization(ItemAvailability availability)
        {
            base.UpdateVisualization(availability);

            _idText.text = Localization.Instance.GetGachaName(_definition.ShopProductDefinitionId);

            PurchaseStep currentStep = _item.GetCurrentStep(_definition);

            // With no current step, currency stays None and cost stays 0, so the item is shown as
            // free.
            CurrencyType currency = CurrencyType.None;
            int cost = 0;
            if (currentStep != null)
            {
                currency = currentStep.CurrencyType;
                cost = currentStep.Cost;
            }

            // Any cost of zero or below counts as free. The localized free label replaces the
            // number, and the currency icon container and currency details are hidden.
            bool isFree = cost <= 0;
            _priceText.text = isFree ? Localization.Instance.GetText("LOC_UI_FREE") : cost.ToString();

            UXHelpers.GameObjectSetActive(_currencyIconContainer, !isFree);

            if (_currencyRoot != null)
            {
                UXHelpers.GameObjectSetActive(_currencyRoot, !isFree);
                if (!isFree)
                {
                    _currencyType.text = Localization.Instance.GetCurrencyName(currency);
                    // Shows the amount held against the cost, for example "120 / 300" when the
                    // player has 120 of a 300 cost.
                    _currencyAmount.text = string.Format("{0} / {1}", SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyAmount(currency), cost);
                }
            }

            // The icon is set even for free items, whose container was just hidden.
            GenericIconHolder.AsyncSetCurrencyIcon(_currencyIcon, currency);

            _descriptionText.text = Localization.Instance.GetGachaShortDescription(_definition.ShopProductDefinitionId);

            // Recurring products show the timer only while repurchase is not yet available. Other
            // products show it whenever ShowTimer is set.
            _timerEnabled = _definition.ReoccurenceTimeSeconds > 0
                ? _definition.ShowTimer && _availability == ItemAvailability.RepurchaseNotYetAvailable
                : _definition.ShowTimer;

            if (_currentStepRoot != null)
            {
                // The step counter appears only for products with more than one step. The step
                // number is zero-based, so the first step shows as 1.
                var showStep = _definition.PurchaseSteps.Count > 1;
                UXHelpers.GameObjectSetActive(_currentStepRoot, showStep);
                if (showStep)
                {
                    _currentStepText.text = string.Format(Localization.Instance.GetText(
                                                                  "LOC_GACHA_STEP",
                                                                  _item.GetCurrentPurhcaseStepNumber(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) + 1));
                }
            }
        }

        public void Update()
        {
            if (_timerText != null)
            {
                long countDown = GetCountDown();
                // The root shows only when the timer is enabled and the countdown is positive. At
                // zero the text keeps its last value, but its root is hidden.
                UXHelpers.GameObjectSetActive(_timerRoot, _timerEnabled && countDown > 0);
                // Recurring products wrap the time in the "available in" text, while others show
                // the bare time.
                if (countDown > 0)
                    _timerText.text = _definition.ReoccurenceTimeSeconds > 0
                        ? Localization.Instance.GetText("LOC_AVAILABLE_IN",
                                                        UXHelpers.FormatTime(countDown))
                        : UXHelpers.FormatTime(countDown);
            }
        }

        #endregion

        #region Public Base EventCallbacks

        public void OnInfoClicked()
        {
            List<RewardEntry> entries = new List<RewardEntry>();
            for (int i = 0; i < _item.RewardEntryIds.Count; i++)
            {
                entries.Add(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_item.RewardEntryIds[i]));
            }

            // SortOnTop plus Additive opens the info popup over the shop. No callback is passed,
            // so closing it triggers nothing further.
            SingletonMonoBehaviour<PopupManager>.Instance
                .Open<GachaInfoPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, popup =>
                {
                    popup.Init(
                        Localization.Instance.GetText("LOC_GACHA_INFO_POSSIBLE_REWARDS_TITLE",
                                                      Localization.Instance.GetGachaName(_definition.ShopProductDefinitionId)),
                        Localization.Instance.GetDescriptionOfShopProduct(_item));
                });
        }

        #endregion

        protected override void ShowRewards(List<RewardEntry> rewardEntries)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Get<GachaSelectionPopup>(popup =>
            {
                // The resolving coroutine is started on the selection popup, so it runs on that
                // popup rather than on this item.
                popup.StartCoroutine(popup.ResolveRewards(rewardEntries));
            });
        }
    
        protected override void ShowDetails()
        {
        
        }
    }
}
