/*
 * Holds a purchase receipt's store, transaction id and payload as strings.
 */
namespace QuareTor.Sdk.Iap
{
    public class UnityPurchaseReceipt
    {
#pragma warning disable
        public string Store;
        public string TransactionID;
        public string Payload;
    }
}
