using System;
using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// Asset listing audio events, looked up by definition id.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioEventHolder", menuName = "Audio/Audio Event Holder", order = 1)]
    public class AudioEventHolder : AssetHolder<AudioEventHolder>, IAudioAssetHolder
    {
        public List<AudioEvent> Events;

        private Dictionary<string, AudioEvent> _eventDictionary;

        public void Init()
        {
            Events = new List<AudioEvent>();
            Events.Add(new AudioEvent());
        }
        public AudioEvent FindEventByDefinitionId(string definitionId)
        {
            // Built once on first lookup; events added to the list later are not found.
            if (_eventDictionary == null)
            {
                _eventDictionary = new Dictionary<string, AudioEvent>();

                foreach (var audioEvent in Events)
                {
                    try
                    {
                        // A null DefinitionID makes Add throw ArgumentNullException, which this
                        // catch does not handle.
                        _eventDictionary.Add(audioEvent.DefinitionID, audioEvent);
                    }
                    catch (ArgumentException)
                    {
                        /*
                         * It should IDEALLY not happen, but if you manually manipulate the name in the GUI you can
                         * actually get the same definitionId twice which will cause an ArgumentException during scene runtime
                         * due to Dictionary.Add not allowing adding two or more keys of the same value.
                        */
                        Debug.LogWarning("AudioEventDatabase has duplicate event names! Duplicates of " + audioEvent.DefinitionID + " are excluded from runtime dictionary.");
                    }
                }
            }

            AudioEvent result = null;
            // Gives null for an unknown id; a null definitionId throws.
            _eventDictionary.TryGetValue(definitionId, out result);
            return result;
        }


        public void AddNewComponentToEvent(int index, int guidHash)
        {
            // Adds a reference only by hash; the hash is not checked against any component here.
            Events[index].Components.Add(new AudioComponentReference(guidHash));
        }
    }
}
