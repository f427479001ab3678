namespace Pegasus.Model.Shop
{
    /// <summary>
    /// CanPurchase is zero; every other value names why buying is blocked.
    /// </summary>
    public enum ItemAvailability
    {
        CanPurchase,
        NotInCurrentGed,
        NotCurrentlyAvailable,
        NoPurchasesLeft,
        RepurchaseNotYetAvailable,
        NotEnoughFunds,

        // Older names of CanPurchase, still read by the test shop tiles.
        Visible = CanPurchase,
        Now = CanPurchase,
        Available = CanPurchase
    }
}
