// Stand-in for UnityEngine.Audio (Unity's audio mixer assets): a mixer keeps the exposed
// parameters set on it; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();

        /// <summary>Stores the value of an exposed parameter; always succeeds.</summary>
        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        /// <summary>The value last set under this name; false when none was set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return _parameters.TryGetValue(name, out value);
        }

        /// <summary>
        /// The snapshot of this name. The mixer asset is absent, so it holds every snapshot the
        /// game names.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!_snapshots.TryGetValue(name, out AudioMixerSnapshot snapshot))
            {
                snapshot = new AudioMixerSnapshot(this) { name = name };
                _snapshots[name] = snapshot;
            }
            return snapshot;
        }

        /// <summary>The snapshot last transitioned to.</summary>
        internal AudioMixerSnapshot CurrentSnapshot { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        private readonly AudioMixer _audioMixer;

        internal AudioMixerSnapshot(AudioMixer audioMixer)
        {
            _audioMixer = audioMixer;
        }

        public void TransitionTo(float timeToReach)
        {
            _audioMixer.CurrentSnapshot = this;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
