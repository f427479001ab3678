/*
 * A purchase outcome where CanPurchase is 0, so default(ItemAvailability) reads as purchasable.
 */
namespace Pegasus.Model.Shop
{
    public enum ItemAvailability
    {
        CanPurchase,
        NotInCurrentGed,
        NotCurrentlyAvailable,
        NoPurchasesLeft,
        RepurchaseNotYetAvailable,
        NotEnoughFunds
    }
}
