using System.Collections.Generic;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// A two level lookup dictionary
    /// </summary>
    /// <typeparam name="TKey1">Variable type for first level key</typeparam>
    /// <typeparam name="TKey2">Variable type for second level key</typeparam>
    /// <typeparam name="TValue">Varaible type for value</typeparam>
    public class TwoLevelDictionary<TKey1, TKey2, TValue>
    {
        private Dictionary<TKey1, Dictionary<TKey2, TValue>> _internalDictionary = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();
        /// <summary>
        /// Mirrors all stored values so they can be enumerated without walking both levels. Only
        /// the copy made in ObjectWatcher.Check is safe while entries change.
        /// </summary>
        private HashSet<TValue> _allItems = new HashSet<TValue>();

        /// <summary>
        /// Get a value from the lookup
        /// </summary>
        /// <param name="key1">First level key</param>
        /// <param name="key2">Second level key</param>
        /// <returns>Value from the lookup</returns>
        public TValue Get(TKey1 key1, TKey2 key2)
        {
            Dictionary<TKey2, TValue> d1;

            if (!_internalDictionary.TryGetValue(key1, out d1))
            {
                // Missing keys give the default value, which is null for reference types, rather
                // than throwing.
                return default(TValue);
            }

            TValue v;
            if (!d1.TryGetValue(key2, out v))
            {
                return default(TValue);
            }

            return v;
        }

        /// <summary>
        /// Add a value to the lookup
        /// </summary>
        /// <param name="key1">First level key</param>
        /// <param name="key2">Second level key</param>
        /// <param name="value">Value to add</param>
        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            // If a value replaces another under the same keys, the old value stays in AllItems.
            _allItems.Add(value);

            Dictionary<TKey2, TValue> d1;

            if (!_internalDictionary.TryGetValue(key1, out d1))
            {
                d1 = new Dictionary<TKey2, TValue>();
                _internalDictionary[key1] = d1;
            }

            d1[key2] = value;
        }

        /// <summary>
        /// Remove a value from the lookup
        /// </summary>
        /// <param name="key1">First level key</param>
        /// <param name="key2">Second level key</param>
        public void Remove(TKey1 key1, TKey2 key2)
        {
            Dictionary<TKey2, TValue> d1;

            if (!_internalDictionary.TryGetValue(key1, out d1))
            {
                return;
            }

            if (!d1.ContainsKey(key2))
            {
                return;
            }

            _allItems.Remove(d1[key2]);
            d1.Remove(key2);

            if (d1.Count == 0)
            {
                // An empty inner dictionary is dropped so that first-level keys do not pile up.
                _internalDictionary.Remove(key1);
            }
        }

        /// <summary>
        /// Get all items as a hashset
        /// </summary>
        public HashSet<TValue> AllItems
        {
            get { return _allItems; }
        }
    }
}
