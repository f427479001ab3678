/*
 * Map tile whose Init shows the sprite at index id in a serialized array; an out-of-range id
 * throws.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Map
{
    public class MapTile : MonoBehaviour
    {
        [SerializeField]
        private Image _tileImage = default;

        [SerializeField]
        private Sprite[] _tileImages = default;

        internal void Init(int id)
        {
            _tileImage.sprite = _tileImages[id];
        }
    }
}
