using QuareTor.Sdk.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio
{
    [Serializable]
    public struct AudioSourceSettings
    {
        public float dopplerLevel;
        public float spread;
        public AudioRolloffMode rolloff;
        public float minDistance;
        public float maxDistance;

        public AudioSourceSettings(float dopplerLevel, float spread, AudioRolloffMode rolloff, float minDistance, float maxDistance)
        {
            this.dopplerLevel = dopplerLevel;
            this.spread = spread;
            this.rolloff = rolloff;
            this.minDistance = minDistance;
            this.maxDistance = maxDistance;
        }
    }

    /// <summary>
    /// Creates and holds a specified amount of audio sources for use when playing sounds.
    /// </summary>
    [Serializable]
    public class AudioSourcePool
    {
        private List<AudioSource> _freeSources = new List<AudioSource>();
        private List<AudioSource> _usedSources = new List<AudioSource>();
        private PoolOverloadMode _overloadMode;
        private GameObject _parent;
        public AudioMixerGroup MixerGroup;
        private AudioListener _listener;

        /// <summary>
        /// Instantiates a new AudioPool
        /// </summary>
        public AudioSourcePool(GameObject parentObject, AudioListener audioListener)
        {
            _parent = parentObject;
            // With Steal mode, GetSource needs at least one used source when none are free, so an
            // empty pool returns null.
            _overloadMode = PoolOverloadMode.Steal; // Determines what to do when a new source is requested but there are no free ones to give. Steal = reuse the oldest active source.
            _listener = audioListener;
        }

        /// <summary>
        /// Instantiates a new AudioPool with the given pool overload mode
        /// </summary>
        /// <param name="overload">Determines what to do when a new source is requested but there are no free ones to give.</param>
        public AudioSourcePool(GameObject parentObject, AudioListener audioListener, PoolOverloadMode overload)
        {
            _parent = parentObject;
            _overloadMode = overload;
            _listener = audioListener;
        }

        /// <summary>
        /// Creates the specified amount of audio sources.
        /// </summary>
        public void CreateSources(int count, AudioMixerGroup mixerGroup, AudioSourceSettings settings)
        {
            if (_parent == null)
            {
                Debug.LogWarning("AudioSourcePool could not create sources, parent object is null!");
                return;
            }

            MixerGroup = mixerGroup;

            for (int i = 0; i < count; i++)
            {
                // Sources are children of the parent, so destroying the parent also removes them.
                GameObject audioSourceObject = new GameObject("AudioSource" + (i + 1));
                audioSourceObject.transform.SetParent(_parent.transform);

                AudioSource source = audioSourceObject.AddComponent<AudioSource>();
                // Stops pooled sources from playing as soon as they are created, before a clip is
                // assigned.
                source.playOnAwake = false;
                source.outputAudioMixerGroup = mixerGroup;
                ApplySettings(source, settings);

                _freeSources.Add(source);
            }
        }

        /// <summary>
        /// Creates the specified amount of audio sources.
        /// </summary>
        public void CreateSources(int count, AudioMixerGroup mixerGroup)
        {
            AudioSourceSettings settings = AssetHolder<AudioConfigurationData>.Instance.AudioSourceSettings;
            CreateSources(count, mixerGroup, settings);
        }

        /// <summary>
        /// Requests a new audio source from the pool.
        /// </summary>
        /// <returns>The requested audio source. Returns null if there were no suitable sources.</returns>
        public AudioSource GetSource()
        {
            AudioSource requestedSource = null;

            // If source is available, remove it from the available sources of the pool
            if (_freeSources.Count > 0)
            {
                // Takes the oldest free source; used sources are kept in the order they were
                // handed out, which lets Steal take the oldest one.
                AudioSource source = _freeSources[0];
                _usedSources.Add(source);
                _freeSources.Remove(source);
                requestedSource = source;
            }
            // Create new source and return it
            else if (_overloadMode == PoolOverloadMode.Expand)
            {
                // Expand grows the pool by one with the stored mixer group and default settings,
                // then recurses if the free list now has the new source.
                CreateSources(1, MixerGroup);
                if (_freeSources.Count > 0)
                {
                    requestedSource = GetSource();
                }
            }
            // Steal a busy source and return it
            else if (_overloadMode == PoolOverloadMode.Steal && _usedSources.Count > 0)
            {
                // Takes the oldest handed-out source but does not stop it; the caller gets a
                // source that may still be playing its old clip.
                ReleaseSource(_usedSources[0]);
                requestedSource = GetSource();
            }

            return requestedSource;
        }

        /// <summary>
        /// Gets a new audio source and applies the given settings to it.
        /// </summary>
        public AudioSource GetSource(AudioSourceSettings settings)
        {
            AudioSource source = GetSource();
            // GetSource can return null, and this would then throw.
            ApplySettings(source, settings);

            return source;
        }

        /// <summary>
        /// Releases the specified audio source and resets it to default settings. Does nothing if null.
        /// </summary>
        public void ReleaseSource(AudioSource source, bool dynamicUnload = false)
        {
            if (source == null)
            {
                return;
            }

            // A source that is already free stays in the free list once, so releasing twice does
            // not add a duplicate.
            if (_usedSources.Contains(source))
            {
                _usedSources.Remove(source);
                _freeSources.Add(source);
            }

            if (source.clip != null && s_countedSources.Remove(source))
            {
                // Removes only one entry per release, so the list counts each clip once per play.
                s_playingClips.Remove(source.clip);

                // Audio data is unloaded only when no other play of the clip is still counted, so
                // a clip shared by several sources stays loaded.
                if (dynamicUnload && !s_playingClips.Contains(source.clip))
                {
                    source.clip.UnloadAudioData();
                }
            }

            if (_listener != null)
            {
                // Moves the source to the listener so leftover sound is not positioned in 3D
                // before spatialBlend is reset.
                source.transform.position = _listener.transform.position;
            }

            source.spatialBlend = 0;
            ApplySettings(source, AssetHolder<AudioConfigurationData>.Instance.AudioSourceSettings); // Set defaults for released source
        }

        /// <summary>
        /// Destroys all sources that are contained in the pool.
        /// </summary>
        public void DestroySources()
        {
            foreach (AudioSource source in _freeSources)
            {
                // Destroys only the AudioSource component; the GameObjects made in CreateSources
                // are kept.
                UnityEngine.Object.Destroy(source);
            }

            foreach (AudioSource source in _usedSources)
            {
                UnityEngine.Object.Destroy(source);
            }

            _freeSources.Clear();
            _usedSources.Clear();
        }

        /// <summary>
        /// Plays given audio source, sets its output to a default mixer if not specified.
        /// </summary>
        public static void PlaySource(AudioSource source, float delay = 0)
        {
            if (source.outputAudioMixerGroup == null && AssetHolder<AudioConfigurationData>.Instance != null)
            {
                source.outputAudioMixerGroup = AssetHolder<AudioConfigurationData>.Instance.DefaultAudioMixerGroup;
            }
            // A delay of exactly 0 uses Play; any other value is passed to PlayDelayed in seconds.
            if (delay == 0)
            {
                source.Play();
            }
            else
            {
                source.PlayDelayed(delay);
            }

            if (source.clip != null)
            {
                // Counted here and removed again in ReleaseSource, so the clip stays loaded while
                // any source still plays it.
                s_playingClips.Add(source.clip);
                s_countedSources.Add(source);
            }
        }

        /// <summary>
        /// Plays given audio source on target
        /// </summary>
        public static void PlaySource(AudioSource source, GameObject target, float delay = 0)
        {
            source.transform.position = target.transform.position;
            // Fully 3D, so distance settings take effect; ReleaseSource resets this to 2D.
            source.spatialBlend = 1;
            PlaySource(source, delay);
        }

        /// <summary>
        /// Plays given audio source scheduled
        /// </summary>
        public static void PlaySourceScheduled(AudioSource source, double time)
        {
            // The time is on the AudioSettings.dspTime clock, not game time, so playback starts
            // exactly on a beat.
            source.PlayScheduled(time);

            if (source.clip != null)
            {
                s_playingClips.Add(source.clip);
                s_countedSources.Add(source);
            }
        }

        /// <summary>
        /// Stops given audio source scheduled
        /// </summary>
        public static void StopSourceScheduled(AudioSource source, double time)
        {
            source.SetScheduledEndTime(time);
        }

        /// <summary>
        /// Applies given AudioSourceSettings
        /// </summary>
        private void ApplySettings(AudioSource source, AudioSourceSettings settings)
        {
            source.dopplerLevel = settings.dopplerLevel;
            source.spread = settings.spread;
            source.rolloffMode = settings.rolloff;
            source.minDistance = settings.minDistance;
            source.maxDistance = settings.maxDistance;
        }

        /// <summary>
        /// Static list for keeping track which clips to unload after the last instance ends
        /// </summary>
        private static List<AudioClip> s_playingClips = new List<AudioClip>();

        /// <summary>
        /// Static list of sources whose play added an entry to s_playingClips
        /// </summary>
        private static List<AudioSource> s_countedSources = new List<AudioSource>();
    }
}
