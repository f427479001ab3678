namespace Brivatec.Sdk
{
    /// <summary>
    /// The shared model that holds a player's wallet, created on first use by
    /// ModelCommandContext.LoadOrCreateWallet.
    /// </summary>
    public class WalletModel : SharedModel
    {
    }
}
