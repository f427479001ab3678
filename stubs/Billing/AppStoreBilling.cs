// Stand-in for the app store's billing (the in-app purchase service of Google Play / the App
// Store) that charges the player real money for a shop product. There is no store here, so a
// purchase is answered unpaid, unless a test's own call has marked the product as paid.
using System.Collections.Generic;

namespace Billing
{
    public static class AppStoreBilling
    {
        private static readonly Dictionary<string, int> s_paidPurchases = new Dictionary<string, int>();

        /// <summary>
        /// Test hook: the store will answer the next purchase of this product as paid.
        /// </summary>
        public static void SetPaid(string productId)
        {
            int count;
            s_paidPurchases.TryGetValue(productId, out count);
            s_paidPurchases[productId] = count + 1;
        }

        /// <summary>
        /// Asks the store to charge the player for one purchase of the product; true only when it
        /// was paid. Each paid answer is used up by the purchase that gets it.
        /// </summary>
        public static bool Purchase(string productId)
        {
            int count;
            if (!s_paidPurchases.TryGetValue(productId, out count) || count <= 0)
            {
                return false;
            }

            s_paidPurchases[productId] = count - 1;
            return true;
        }
    }
}
