namespace Brivatec.Sdk
{
    /// <summary>
    /// The store's proof of a purchase, checked by the server.
    /// </summary>
    public sealed class PurchaseReceipt
    {
        public string Payload;
    }
}
