namespace Brivatec.Sdk
{
    /// <summary>
    /// The product a purchase is for, by its store id.
    /// </summary>
    public sealed class PurchaseProduct
    {
        public string StoreProductId;

        public PurchaseProduct()
        {
        }

        public PurchaseProduct(StoreProduct product)
        {
            StoreProductId = product.Id;
        }
    }
}
