namespace Brivatec.Sdk.Iap
{
    /// <summary>
    /// A purchase as analytics sees it.
    /// </summary>
    public sealed class AnalyzablePurchase
    {
        public AnalyzablePurchase(Purchase purchase)
        {
            Purchase = purchase;
        }

        public Purchase Purchase { get; private set; }
    }
}
