/*
 * Serializable link from an event to a component through its GuidHash, carrying a per-reference
 * Delay.
 */
using System;

namespace QuareTor.Sdk.Audio
{
    [Serializable]
    public class AudioComponentReference
    {
        public int GuidHash; 
        public float Delay;

        public AudioComponentReference(int guidHash)
        {
            GuidHash = guidHash;
        }
    }
}
