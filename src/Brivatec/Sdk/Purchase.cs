/*
 * Holds one purchase as public fields; the Create factories set only TransactionId and Product, so
 * Status, Receipt and ExceptionInfo keep their defaults until other code assigns them.
 */
namespace Brivatec.Sdk {
    using System;

    public sealed class Purchase {

        public Purchase() { }

        public Guid TransactionId;
        public PurchaseProduct Product;
        public PurchaseStatus Status;
        public PurchaseReceipt Receipt;
        public string ExceptionInfo;

        public static Purchase Create(StoreProduct product) {
            return Create(new PurchaseProduct(product), Guid.NewGuid());
        }

        [Obsolete()]
        public static Purchase Create(PurchaseProduct product) {
            return Create(product, Guid.NewGuid());
        }

        /// <summary>
        /// Both other Create overloads end here, each passing a new id from Guid.NewGuid.
        /// </summary>
        public static Purchase Create(PurchaseProduct product, Guid transactionId) {
            return new Purchase {TransactionId = transactionId, Product = product};
        }
    }
}
