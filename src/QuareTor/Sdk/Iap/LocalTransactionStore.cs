/*
 * Keeps pending purchase transactions in an in-memory list, each pairing a transaction Guid with
 * its PurchaseProduct. Store throws on a repeated transaction id, Contains checks by id or store
 * product id, and GetAndRemove hands an entry back while dropping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;

namespace QuareTor.Sdk.Iap
{
    public class LocalTransactionStore
    {
#pragma warning disable
        private List<Transaction> _storedTransactions = new List<Transaction>();

        public bool Contains(Guid transactionId)
        {
            return _storedTransactions.Any(x => x.TransactionId == transactionId);
        }

        public bool Contains(string storeProductId)
        {
            return _storedTransactions.Any(x => x.Product.StoreProductId == storeProductId);
        }

        /// <summary>
        /// Takes the earliest entry for the store product id, since several can exist when Store
        /// checks only transaction ids. With no match, Find yields a default Transaction, so both
        /// outputs are default values.
        /// </summary>
        public Guid GetAndRemove(string storeProductId, out PurchaseProduct product)
        {
            var transaction = _storedTransactions.Find(x => x.Product.StoreProductId == storeProductId);
            _storedTransactions.Remove(transaction);

            product = transaction.Product;

            return transaction.TransactionId;
        }

        public void Store(Guid transactionId, PurchaseProduct product)
        {
            if (Contains(transactionId))
            {
                throw new InvalidOperationException("TransactionId already exists");
            }

            _storedTransactions.Add(new Transaction
            {
                TransactionId = transactionId,
                Product = product
            });
        }

        private struct Transaction
        {
            public Guid TransactionId;
            public PurchaseProduct Product;
        }
    }
}
