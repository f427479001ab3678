/*
 * Validates purchases for a transaction and updates their status. The two-argument
 * UpdatePurchaseStatus is obsolete in favor of the overload that takes a message.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IIapService
    {
        void Validate(Guid transactionId, PurchaseProduct product, PurchaseReceipt receipt);

        [Obsolete("Using deprecated version of UpdatePurchaseStatus. Add message parameter.")]
        void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status);

        void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status, string message);
    }
}
