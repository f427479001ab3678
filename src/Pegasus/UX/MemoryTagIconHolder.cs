using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pegasus.UX
{
    [CreateAssetMenu(fileName = "MemoryTagIconHolder")]
    public class MemoryTagIconHolder : QuareTor.Sdk.Core.AssetHolder<MemoryTagIconHolder>
    {
        [Serializable]
        public class SpriteIdPair
        {
            public string Id;
            public Sprite Sprite;
        }

        [SerializeField] private List<SpriteIdPair> Icons;

        /// <summary>
        /// Returns the icon for the specified ID, or null if it is not there.
        /// </summary>
        public Sprite GetIconById(string id)
        {
            // Linear search; when several entries share an id the first one in list order wins,
            // and an unknown id returns null.
            var obj = Icons.FirstOrDefault(x => x.Id == id);
            return obj == null ? null : obj.Sprite;
        }
    }
}
