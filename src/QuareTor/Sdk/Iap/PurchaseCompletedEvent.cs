/*
 * Carries a completed purchase's identifiers with its price in US dollars and local currency.
 */
using System;

namespace QuareTor.Sdk.Iap
{
    public class PurchaseCompletedEvent
    {
#pragma warning disable
        public Guid ProductId;
        public Guid PurchaseId;
        public string StoreProductId;
        
        public float UsdPrice;
        public float LocalPrice;
        public string LocalCurrencyCode;
    }
}
