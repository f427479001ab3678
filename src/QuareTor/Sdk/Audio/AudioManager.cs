/*
 * Keeps one persistent audio root, copies the audio DSP clock into a static property once per
 * frame, and passes mute and snapshot requests to the mixer held by the shared configuration
 * asset. The required components put the component, event and music managers on the same object,
 * and MusicPart compares its scheduled start times against DspTime.
 */
using QuareTor.Sdk.Audio.Experimental;
using QuareTor.Sdk.Core;
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio
{
    [RequireComponent(typeof(AudioComponentManager))]
    [RequireComponent(typeof(AudioEventManager))]
    [RequireComponent(typeof(MusicManager))]
    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
        public static double DspTime { get; private set; }

        private void Awake()
        {
            // A duplicate destroys its whole GameObject, taking its required manager components
            // with it.
            if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(this);
        }

        private void Update()
        {
            // DspTime can lag the real DSP clock by up to one frame.
            DspTime = AudioSettings.dspTime;
        }

        public void SetMute(string parameterName, bool mute)
        {
            // -80 dB is the mixer's quietest setting and 0 dB leaves the level unchanged.
            float mixerValue = mute ? -80f : 0f;
            AssetHolder<AudioConfigurationData>.Instance.AudioMixer.SetFloat(parameterName, mixerValue);
        }

        public void TransitionToSnapshot(string snapshotName, float timeToReach)
        {
            AudioMixerSnapshot snapshot = AssetHolder<AudioConfigurationData>.Instance.AudioMixer.FindSnapshot(snapshotName);
            if (snapshot == null)
            {
                // Throws instead of logging, so a misspelled snapshot name stops the caller.
                throw new InvalidOperationException("AudioManager TransitionToSnapshot could not find snapshot " + snapshotName);
            }

            snapshot.TransitionTo(timeToReach);
        }
    }
}
