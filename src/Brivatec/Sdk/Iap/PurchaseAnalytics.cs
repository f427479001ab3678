using Brivatec.Sdk.Analytics;

namespace Brivatec.Sdk.Iap
{
    public static class PurchaseAnalytics
    {
        /// <summary>
        /// The fields of an iap event: transaction, product, status and the error text of a
        /// failed purchase.
        /// </summary>
        public static Recordable GetPurchaseRecords(AnalyzablePurchase analyzablePurchase)
        {
            var purchase = analyzablePurchase.Purchase;
            var recordable = new Recordable();

            recordable.RecordField("transaction_id", purchase.TransactionId);
            recordable.RecordField("product_id", purchase.Product.StoreProductId);
            recordable.RecordField("status", purchase.Status.ToString());
            recordable.RecordField("exception_info", purchase.ExceptionInfo);

            return recordable;
        }
    }
}
