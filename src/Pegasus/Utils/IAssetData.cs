/*
 * Requires assets to expose a readable and writable string Id.
 */
using UnityEngine;

namespace Pegasus.Utils
{
    public interface IAssetData
    {
        string Id { get; set; }
    }
}
