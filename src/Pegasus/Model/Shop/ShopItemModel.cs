using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// Purchase state of one shop product. Each purchase uses the next of the product's purchase
    /// steps; once all are used the product is sold out. A product with a ReoccurenceTimeSeconds
    /// can be bought once per interval counted from its StartTime.
    /// </summary>
    public class ShopItemModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public string Id;
        public int TimesBought;

        /// <summary>
        /// False while the product is missing from the current ShopConfig.
        /// </summary>
        public bool Available;

        public long LastPurchaseTime;

        /// <summary>
        /// The reward entries of the last purchase.
        /// </summary>
        public List<long> RewardEntryIds = new List<long>();

        public ItemAvailability CanPurchase(long now, ShopProductDefinition definition, CashierModel cashier)
        {
            if (definition == null || !Available)
            {
                return ItemAvailability.NotInCurrentGed;
            }

            if (now < definition.StartTime || (definition.EndTime > 0 && now >= definition.EndTime))
            {
                return ItemAvailability.NotCurrentlyAvailable;
            }

            if (TimesBought >= definition.PurchaseSteps.Count)
            {
                return ItemAvailability.NoPurchasesLeft;
            }

            if (TimesBought > 0 && definition.ReoccurenceTimeSeconds > 0)
            {
                long interval = definition.ReoccurenceTimeSeconds * 1000L;
                long intervalStart = definition.StartTime + (now - definition.StartTime) / interval * interval;
                if (LastPurchaseTime >= intervalStart)
                {
                    return ItemAvailability.RepurchaseNotYetAvailable;
                }
            }

            // A real-money price is for the app store to charge, not the cashier.
            PurchaseStep step = definition.PurchaseSteps[TimesBought];
            if (step.CurrencyType != CurrencyType.Iap && !cashier.CanAfford(step.CurrencyType, step.Cost, now))
            {
                return ItemAvailability.NotEnoughFunds;
            }

            return ItemAvailability.CanPurchase;
        }

        /// <summary>
        /// The step the next purchase uses; null when sold out.
        /// </summary>
        public PurchaseStep GetCurrentStep(ShopProductDefinition definition)
        {
            if (definition == null || TimesBought >= definition.PurchaseSteps.Count)
            {
                return null;
            }

            return definition.PurchaseSteps[TimesBought];
        }

        public PurchaseStep GetCurrentStep(IContentManager contentManager)
        {
            return GetCurrentStep(contentManager.GetContent<ShopConfig>("ShopConfig").GetProductById(Id));
        }

        /// <summary>
        /// Zero-based index of the step the next purchase uses (equal to the step count when sold
        /// out).
        /// </summary>
        public int GetCurrentPurhcaseStepNumber(IContentManager contentManager)
        {
            return TimesBought;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new ShopItemModelAnalytics(this);
        }
    }
}
