using System;
using System.Collections.Generic;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// Asset that lists every AudioComponent definition, searchable by definition id or by
    /// GuidHash.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioComponentHolder", menuName = "Audio/Audio Component Holder", order = 1)]
    public class AudioComponentHolder : AssetHolder<AudioComponentHolder>, IAudioAssetHolder
    {
        public List<AudioComponent> Components;
        private Dictionary<int, AudioComponent> _componentDictionary;

        public void Init()
        {
            Components = new List<AudioComponent>();
            Components.Add(new AudioComponent());
        }
        /// <summary>
        /// Linear search returning the first match, or null when no component has that id.
        /// </summary>
        public AudioComponent FindComponentByDefinitionId(string definitionId)
        {
            foreach (var component in Components)
            {
                if (component.DefinitionID == definitionId)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Find an component through the given GUID
        /// </summary>
        /// <param name="guidHash"></param>
        /// <returns></returns>
        public AudioComponent FindComponentByGuidHash(int guidHash)
        {
            // Built once on first lookup; components added to the list later are never found by
            // hash.
            if (_componentDictionary == null)
            {
                _componentDictionary = new Dictionary<int, AudioComponent>();

                foreach (var component in Components)
                {
                    try
                    {
                        _componentDictionary.Add(component.GuidHash, component);
                    }
                    catch (ArgumentException)
                    {
                        /*
                         * It should IDEALLY not happen, but if you manually manipulate the GUID in the GUI you can
                         * actually get the same GUID twice which will cause an ArgumentException during scene runtime
                         * due to Dictionary.Add not allowing adding two or more keys of the same value.
                        */
                        Debug.LogWarning("AudioComponentDatabase has duplicate GUIDs. Duplicates of " + component.GuidHash + " are excluded from runtime dictionary.");
                    }
                }
            }

            AudioComponent result = null;
            // Leaves result null when the hash is absent.
            _componentDictionary.TryGetValue(guidHash, out result);
            return result;
        }

        public AudioComponent GetRandomComponent()
        {
            // Integer Range excludes the upper bound, so any index can be picked; an empty list
            // throws.
            return Components[Random.Range(0, Components.Count)];
        }
    }
}
