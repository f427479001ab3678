/*
 * Asset listing the evidence items in a location, looked up by the name of each item's GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace Pegasus.Location
{
    [CreateAssetMenu(fileName = "SpecialEvidenceHolder")]
    public class SpecialEvidenceHolder : AssetHolder<SpecialEvidenceHolder>
    {
        public List<SpecialEvidenceItem> Items;
        public SpecialEvidenceItem GetItemById(string id)
        {
            // Returns the first match, or null when no item has that name.
            return Items.FirstOrDefault(x => x.gameObject.name == id);
        }
    }
}
