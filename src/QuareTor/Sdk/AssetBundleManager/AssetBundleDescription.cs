using System;
using System.Collections.Generic;

namespace QuareTor.Sdk.AssetBundleManager
{
    /// <summary>
    /// One asset bundle of a collection: its name (lower case), where to download it, its size in
    /// bytes and the names of the assets and scenes it holds.
    /// </summary>
    [Serializable]
    public class AssetBundleDescription
    {
        public string Name;
        public string Url;
        public long Size;
        /// <summary>
        /// Shipped with the app under StreamingAssets/AssetBundles, so never downloaded.
        /// </summary>
        public bool InStreamingAssets;
        public List<string> Assets = new List<string>();

        /// <summary>
        /// Set by AssetBundleManager: the bundle has been downloaded to the device.
        /// </summary>
        [NonSerialized]
        public bool Cached;
    }
}
