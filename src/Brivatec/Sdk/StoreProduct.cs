namespace Brivatec.Sdk
{
    /// <summary>
    /// A product as the app store lists it.
    /// </summary>
    public sealed class StoreProduct
    {
        public string Id;
    }
}
