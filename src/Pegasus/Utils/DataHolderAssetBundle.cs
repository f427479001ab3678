/*
 * Gives a serialized list of id-keyed entries a lookup by id. A dictionary built from _data on the
 * first indexer or Exists call serves the lookups. Null, empty or unknown ids return _missingData
 * from the indexer and false from Exists.
 */
using QuareTor.Sdk.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Utils
{
    public class DataHolderAssetBundle<T, T2> : AssetHolderBundle<T> where T : DataHolderAssetBundle<T, T2>
                                                                     where T2 : IAssetData
    {
        [SerializeField]
        protected List<T2> _data = new List<T2>();
        private Dictionary<string, T2> _cache = new Dictionary<string, T2>();

        [SerializeField]
        protected T2 _missingData = default(T2);

        public T2 this[string id]
        {
            get
            {
                if (string.IsNullOrEmpty(id)) { return _missingData; }

                // The cache is built only while it is empty, so entries added to _data after the
                // first lookup are not seen. With empty _data every lookup rescans the list.
                if (_cache.Count == 0) { InitCache(); }

                if (_cache.ContainsKey(id))
                {
                    return _cache[id];
                }

                return _missingData;
            }
        }

        public bool Exists(string id)
        {
            if (string.IsNullOrEmpty(id)) { return false; }

            if (_cache.Count == 0) { InitCache(); }

            if (_cache.ContainsKey(id))
            {
                return true;
            }

            return false;
        }

        private void InitCache()
        {
            for (int i = 0; i < _data.Count; i++)
            {
                // With duplicate ids the first entry in _data wins, and later duplicates are
                // skipped rather than throwing.
                if (!_cache.ContainsKey(_data[i].Id))
                {
                    var d = _data[i];
                    _cache.Add(d.Id, d);
                }
            }
        }
    }
}
