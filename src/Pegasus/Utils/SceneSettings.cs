/*
 * Per-scene render settings: a skybox material, and fog on or off with its colour and its start
 * and end distances.
 */
using System;
using UnityEngine;

namespace Pegasus.Utils
{
    [Serializable]
    public struct SceneSettings
    {
        public Material skybox;
        public bool fogOn;
        public Color fogColor;
        public float fogStartDistance;
        public float fogEndDistance;
    }
}
