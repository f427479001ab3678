using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace Pegasus.Location
{
    /// <summary>
    /// The evidence item prefabs that LocationController places on the spots of a location.
    /// </summary>
    [CreateAssetMenu(fileName = "EvidenceHolder")]
    public class EvidenceHolder : AssetHolder<EvidenceHolder>
    {
        public List<EvidenceItem> Items;

        /// <summary>
        /// A random item made for the given kind of spot, or null when there is none.
        /// </summary>
        public EvidenceItem GetRandomItem(string spot)
        {
            List<EvidenceItem> items = Items.Where(x => x.Spot == spot).ToList();
            if (items.Count == 0)
            {
                return null;
            }

            return items[Random.Range(0, items.Count)];
        }
    }
}
