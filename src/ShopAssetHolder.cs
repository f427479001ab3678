/*
 * Looks up shop prefabs by name through two parallel serialized lists, ShopPrefabNames and
 * ShopPrefabs, matched by index. If their lengths differ, the lookup throws. Otherwise a name is
 * answered from a static cache, or found by linear scan with the first match winning and added to
 * the cache. An unknown name throws.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuareTor.Sdk.Core;

public class ShopAssetHolder : AssetHolder<ShopAssetHolder>
{
    /// <summary>
    /// Static, so every ShopAssetHolder instance shares it, and cached entries outlive the lists of
    /// the instance that filled them.
    /// </summary>
    private static Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();

    public List<string> ShopPrefabNames = new List<string>();
    public List<GameObject> ShopPrefabs = new List<GameObject>();

    private int _prefabCount = -1;

    private void Init()
    {
        if (ShopPrefabs.Count == ShopPrefabNames.Count)
        {
            _prefabCount = ShopPrefabs.Count;
        }
        else
        {
            throw new Exception(string.Format("Prefab names out of sync, prefab count: {0}, prefab names count: {1}", ShopPrefabs.Count, ShopPrefabNames.Count));
        }
    }

    public GameObject GetPrefabByName(string name)
    {
        if (_prefabCount < ShopPrefabNames.Count)
        {
            Init();
        }

        if (_cache.ContainsKey(name))
            return _cache[name];

        for (int i = 0; i < this._prefabCount; i++)
        {
            if (name == this.ShopPrefabNames[i])
            {
                _cache.Add(name, this.ShopPrefabs[i]);

                return this.ShopPrefabs[i];
            }
        }
        throw new Exception("Prefab name not found, name: " + name);
    }

    public GameObject this[int key] => this.ShopPrefabs[key];

    public GameObject this[string key]
    {
        get
        {
            if (_cache.ContainsKey(key))
                return _cache[key];

            return GetPrefabByName(key);
        }
    }
}
