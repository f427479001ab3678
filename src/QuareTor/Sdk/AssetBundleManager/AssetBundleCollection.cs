using System;
using System.Collections.Generic;

namespace QuareTor.Sdk.AssetBundleManager
{
    /// <summary>
    /// The asset bundles of one platform, as listed by the collection file.
    /// </summary>
    [Serializable]
    public class AssetBundleCollection
    {
        public List<AssetBundleDescription> Descriptions = new List<AssetBundleDescription>();
    }
}
