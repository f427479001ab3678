using System;
using System.Collections.Generic;

namespace Brivatec.Sdk
{
    /// <summary>
    /// The player's wallet, a shared model kept by the server; Guid.Empty as WalletId means none
    /// exists yet.
    /// </summary>
    public interface IWalletService
    {
        Guid WalletId { get; }

        void Create(byte[] data);

        void Send(byte[] payload);

        List<Purchase> GetPendingPurchases();

        void ValidatePurchase(Guid transactionId, Guid productId);
    }
}
