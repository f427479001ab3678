/*
 * Displays one shop product as a clickable tile. Init stores the product definition, its item
 * state and the shop model, works out availability from the pipeline clock and the cashier,
 * renders it, and rewires the button. A click on a direct-buy product checks availability again,
 * buys it through a pipeline command, shows the rewards and re-renders the tile. Any other product
 * opens a details popup instead. Init must run before the other members, since they all read
 * _definition and _item.
 */
using System;
using System.Collections.Generic;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public abstract class ShopProductItemBase : MonoBehaviour
    {
        protected ShopProductDefinition _definition;
        protected ShopItemModel _item;
        protected ItemAvailability _availability;
        [SerializeField] protected ButtonAnalytics _button;
        protected long _countDownTarget;
        protected ShopModel _shopModel;

        protected virtual string _analyticsTag { get { return "Shop_"; } }

        public virtual void Init(ShopProductDefinition definition, ShopItemModel item, ShopModel shopModel)
        {
            // The throw happens before any field is assigned, so a failed Init leaves the tile's
            // previous state in place. The message reads definition, so definition must not be
            // null.
            if(item == null)
                throw new Exception("Shop Item not in model, id: " + definition.ShopProductDefinitionId);

            _shopModel = shopModel;
            _item = item;
            _definition = definition;
            ItemAvailability state = _item.CanPurchase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _definition, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);
            UpdateVisualization(state);
            // Clearing listeners first keeps a tile that is initialised again from calling
            // OnClicked more than once per click.
            _button.onClick.RemoveAllListeners();
            // For example, the tag "Shop_" and the id "gems1" give "Shop_gems1". Subclasses can
            // override _analyticsTag.
            _button.AnalyticsId = _analyticsTag + _definition.ShopProductDefinitionId;
            _button.onClick.AddListener(OnClicked);
        }

        public virtual void UpdateVisualization(ItemAvailability availability)
        {
            // GetCountDown reads the stored availability to decide whether to refresh. Overrides
            // should call this base method first, so the field and the countdown are up to date
            // before they are used.
            _availability = availability;
            _button.interactable = _availability == ItemAvailability.CanPurchase;
            UpdateCountdownTarget();
        }

        public virtual void OnClicked()
        {
            if (_definition.DirectBuy)
            {
                PegasusModel model = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
                // Availability is checked again at click time because the clock or the player's
                // currency may have changed since the last render.
                ItemAvailability state = _item.CanPurchase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _definition, model.Cashier);
                if (state == ItemAvailability.CanPurchase)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BuyShopItemCommand(model, _shopModel, model.Cashier, _definition.ShopProductDefinitionId));
                    // This is recomputed after the purchase so the tile shows the state after
                    // buying, such as the next step or sold out.
                    state = _item.CanPurchase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _definition, model.Cashier);
                    List<RewardEntry> rewardEntries = new List<RewardEntry>();
                    // Rewards are looked up by id through the cashier after the buy command has
                    // run.
                    for (int i = 0; i < _item.RewardEntryIds.Count; i++)
                    {
                        rewardEntries.Add(model.Cashier.GetRewardEntryById(_item.RewardEntryIds[i]));
                    }
                    ShowRewards(rewardEntries);
                    UpdateVisualization(state);
                }
            }
            else
            {
                ShowDetails();
            }
        }

        /// <summary>
        /// Returns the milliseconds left until _countDownTarget, which is negative once that time
        /// has passed. A passed target triggers a refresh unless the item is NotCurrentlyAvailable,
        /// and the return value then uses the recomputed target.
        /// </summary>
        protected long GetCountDown()
        {
            long currentTime = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time;
            //update visualization if the item got unlocked out of focus
            if (_countDownTarget - currentTime < 0 && _availability != ItemAvailability.NotCurrentlyAvailable)
            {
                UpdateVisualization(_item.CanPurchase(currentTime, _definition, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
            }
            return _countDownTarget - currentTime;
        }

        private void UpdateCountdownTarget()
        {
            // Before the start time, the tile counts down to the start.
            if (_definition.StartTime > SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time)
            {
                _countDownTarget = _definition.StartTime;
            }
            else if (_definition.ReoccurenceTimeSeconds > 0)
            {
                // The timer is kept while purchase steps remain or while ShowSoldOutTimer is set.
                // Otherwise the target becomes 0.
                if (_item.TimesBought < _definition.PurchaseSteps.Count || _definition.ShowSoldOutTimer)
                { 
                    long reoccurenceInMilliSeconds = _definition.ReoccurenceTimeSeconds * 1000;
                    long passedIntervals = ((SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - _definition.StartTime) / reoccurenceInMilliSeconds);
                    // Worked example: StartTime 0 and a recurrence of 60 s give 60000 ms. At time
                    // 150000, two intervals have passed, so the target is 180000, the next
                    // boundary.
                    _countDownTarget = _definition.StartTime + (passedIntervals + 1) * reoccurenceInMilliSeconds;
                }
                else
                {
                    _countDownTarget = 0;
                }
            }
            else if(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time < _definition.EndTime)
            {
                _countDownTarget = _definition.EndTime;
            }
            else
            {
                _countDownTarget = 0;
            }
        }

        protected virtual void ShowRewards(List<RewardEntry> rewardEntries)
        {
            //Although this will show delayed, we wish to do the rewards getting in the background so the viewing of them is not a requirement to keep your progression safe
            SingletonMonoBehaviour<PopupManager>.Instance.Open<RewardPopup>(PopupManager.OpenFlags.Additive, popup =>
            {
                popup.Init(rewardEntries, null);
            });
        }

        protected virtual void ShowDetails()
        {
            // The tile passes itself so the popup can refer back to it.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<ShopProductDetailsPopup>(PopupManager.OpenFlags.Additive, popup => popup.Init(_item, this));
        }
    }
}
