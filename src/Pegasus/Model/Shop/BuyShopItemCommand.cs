using System;
using System.Collections.Generic;
using Billing;
using Brivatec.Sdk;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// Buys the next purchase step of a shop product: pays its price and pulls its gacha boxes.
    /// The reward entries are handed to the player at once and their ids kept on the shop item,
    /// for the shop to show and consume. A real-money (Iap) price must be paid through the app
    /// store; when the store does not answer paid, nothing is granted.
    /// </summary>
    public class BuyShopItemCommand : ModelCommand
    {
        public ModelRef<PegasusModel> Pegasus;
        public ModelRef<ShopModel> Shop;
        public ModelRef<CashierModel> Cashier;
        public string ProductId;

        public BuyShopItemCommand()
        {
        }

        public BuyShopItemCommand(PegasusModel pegasus, ShopModel shop, CashierModel cashier, string productId)
        {
            Pegasus = new ModelRef<PegasusModel>(pegasus);
            Shop = new ModelRef<ShopModel>(shop);
            Cashier = new ModelRef<CashierModel>(cashier);
            ProductId = productId;
        }

        public override void Execute(ModelCommandContext context)
        {
            ShopProductDefinition definition = context.ContentManager.GetContent<ShopConfig>("ShopConfig").GetProductById(ProductId);
            ShopItemModel item = Shop.Ref.GetItemById(ProductId);
            if (definition == null || item == null)
            {
                throw new Exception("Shop product not found, id: " + ProductId);
            }

            ItemAvailability availability = item.CanPurchase(context.Time, definition, Cashier.Ref);
            if (availability != ItemAvailability.CanPurchase)
            {
                throw new Exception(String.Format("Shop product {0} cannot be bought: {1}", ProductId, availability));
            }

            PurchaseStep step = item.GetCurrentStep(definition);
            CurrencySource currencySource = CurrencySource.ShopPurchase;
            RewardSource rewardSource = RewardSource.ShopPurchase;
            if (step.CurrencyType == CurrencyType.Iap)
            {
                if (!AppStoreBilling.Purchase(ProductId))
                {
                    throw new Exception("Purchase not paid, product: " + ProductId);
                }

                currencySource = CurrencySource.Iap;
                rewardSource = RewardSource.Iap;
            }
            else
            {
                Cashier.Ref.Pay(step.CurrencyType, step.Cost, CurrencyTarget.ShopPurchase, context.Time);
            }

            List<long> rewardEntryIds = new List<long>();
            for (int i = 0; i < step.Boxes.Count; i++)
            {
                RewardEntry entry = Cashier.Ref.PullGachabox(step.Boxes[i].GachaBoxId, context, currencySource, rewardSource, step.Boxes[i].AmountOfPulls);
                rewardEntryIds.Add(entry.Id);
            }

            item.RewardEntryIds = rewardEntryIds;
            item.TimesBought++;
            item.LastPurchaseTime = context.Time;
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Pegasus, Shop, Cashier};
        }
    }
}
