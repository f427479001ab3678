/*
 * Holds a root object and margin setting for a map item.
 */
using UnityEngine;

namespace Pegasus.Map
{
    public class MapItem : MonoBehaviour
    {
        public GameObject RootObject;
        public float SafeMargin = 0.5f;
    }
}
