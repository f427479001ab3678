/*
 * Extends IAssetData so that an asset also carries a settable Sprite icon.
 */
using UnityEngine;

namespace Pegasus.Utils
{
    public interface IIconData : IAssetData
    {
        Sprite Icon { get; set; }
    }
}
