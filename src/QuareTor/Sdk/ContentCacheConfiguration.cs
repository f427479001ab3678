/*
 * An asset that sets, for each content type name, the maximum number of items to keep cached.
 */
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk
{
    [CreateAssetMenu(fileName = "ContentCacheConfiguration",
        menuName = "Content Cache Configuration")]
    public class ContentCacheConfiguration : AssetHolder<ContentCacheConfiguration>
    {
        public List<ContentTypeConfiguration> ContentTypes;

        [System.Serializable]
        public class ContentTypeConfiguration
        {
            public string ContentType;
            /// <summary>
            /// The cache limit for the content type named in ContentType.
            /// </summary>
            public int MaxCacheItems;
        }
    }
}
