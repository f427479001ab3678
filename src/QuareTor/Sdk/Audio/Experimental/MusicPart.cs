/*
 * Plays one part of a music track on sources borrowed from a pool, with start times on the DSP
 * clock. Setup must run first because it supplies the parent track and the pool. Schedule takes a
 * source, loads the clip and queues a sample-accurate start. Update then sets volumes from the
 * part volume, the track volume and the fade, and marks the part playing once AudioManager.DspTime
 * reaches the start time. OnBar counts bars only while the part is playing and not stopping. Stop
 * fades the current source out in a coroutine and returns it to the pool. StopScheduled delays
 * that stop, and StopAllImmediate skips the fade.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio.Experimental
{
    public class MusicPart : MonoBehaviour
    {
        public MusicPartDefinition PartData;

        private bool _isPlaying;
        private bool _isPlayingSetRequested;
        private double _isPlayingSetRequestedTime;
        private bool _sourceFlipRequested;
        private bool _stopping;

        /// <summary>
        /// These properties read PartData, so it must be assigned before they are used.
        /// </summary>
        public AudioClip Clip { get { return PartData.Clip; } }
        public float ActiveBars { get { return PartData.ActiveBars; } }
        public float Tempo { get { return PartData.Tempo; } }
        public int BeatsPerBar { get { return PartData.BeatsPerBar; } }
        public PartType PartType { get { return PartData.PartType; } }
        public PartIntensity PartIntensity { get { return PartData.PartIntensity; } }
        public float PartVolume { get { return PartData.PartVolume; } }
        public float FadeOut { get { return PartData.FadeOut; } }
        public float CurrentBar { get; set; }

        private MusicTrack _parentTrack { get; set; }
        private AudioSource _currentSource { get; set; }
        private AudioSource _nextSource { get; set; }
        private AudioMixerGroup _audioMixerGroup { get { if (_parentTrack != null) { return _parentTrack.AudioMixerGroup; } return null; } }

        private AudioSourcePool _sourcePool;

        private float _scheduledTime;
        private float _dspTimeWhenTriggered;

        private float _fadeVolume = 1f;

        public void Setup(MusicTrack parent, AudioSourcePool audioSourcePool)
        {
            if (Clip != null)
            {
                // Unloads the clip at setup, so its data is loaded only when Schedule calls
                // LoadAudioData.
                Clip.UnloadAudioData();
            }

            _parentTrack = parent;
            _sourcePool = audioSourcePool;
        }

        public void Update()
        {
            if (_currentSource != null && _parentTrack != null)
            {
                // Only the current source gets the fade. For example, PartVolume 0.8, track volume
                // 0.5 and fade 0.5 give a volume of 0.2.
                _currentSource.volume = PartVolume * _parentTrack.CurrentVolume * _fadeVolume;
            }

            if (_nextSource != null && _parentTrack != null)
            {
                _nextSource.volume = PartVolume * _parentTrack.CurrentVolume;
            }

            // Playing starts only when the DSP clock reaches the scheduled time, so OnBar does not
            // count bars before the audio is heard.
            if (_isPlayingSetRequested && AudioManager.DspTime >= _isPlayingSetRequestedTime)
            {
                _isPlaying = true;
                _isPlayingSetRequested = false;
            }

            if (_sourceFlipRequested && !_currentSource.isPlaying)
            {
                FlipSources();
                _sourceFlipRequested = false;
            }
        }

        public void Schedule(double time)
        {
            // The source can be stolen from other users in Steal mode and is null if the pool runs
            // dry, so the part is then not scheduled.
            _currentSource = _sourcePool.GetSource();
            if (_currentSource == null)
            {
                return;
            }
            _nextSource = null;

            // Cancels any pending fade or scheduled stop, so an earlier stop cannot end the new
            // playback; the stopping flag and fade volume are reset with it.
            StopAllCoroutines();
            _stopping = false;
            _fadeVolume = 1f;

            CurrentBar = 0;

            if (Clip != null)
            {
                _currentSource.clip = Clip;
            }

            // Loads whatever clip the source holds after the assignment above.
            if (_currentSource.clip != null)
            {
                _currentSource.clip.LoadAudioData();
            }

            // PlaySourceScheduled also records the clip in the pool's tracking, which
            // ReleaseSource later uses to decide on unloading.
            AudioSourcePool.PlaySourceScheduled(_currentSource, time);

            _isPlayingSetRequested = true;
            _isPlayingSetRequestedTime = time;

            // The timing values are stored only when the track draws debug output, and ToString
            // reports them.
            if (_parentTrack.DrawDebug)
            {
                _scheduledTime = (float)time;
                _dspTimeWhenTriggered = (float)AudioManager.DspTime;
            }
        }

        private void FlipSources()
        {
            if (_nextSource != null && _currentSource != null)
            {
                // Swaps the two sources. The next source becomes current, and the old current
                // source becomes the next one with its clip unloaded and cleared.
                AudioSource sourceToRelease = _currentSource;

                _currentSource = _nextSource;
                _nextSource = sourceToRelease;

                if (_nextSource.clip != null)
                {
                    _nextSource.clip.UnloadAudioData();
                }
                _nextSource.clip = null;
            }
        }

        public void OnBar(double nextBar)
        {
            if (!_isPlaying || _stopping)
            {
                return;
            }

            CurrentBar++;
        }

        /// <summary>
        /// Stops playback and fades out the current source over time.
        /// </summary>
        /// <param name="forceUnload">If true, forces the source to unload its audio.</param>
        public void Stop(bool forceUnload)
        {
            // The coroutine keeps its own reference to the source it fades. Clearing _isPlaying
            // right away stops OnBar from counting.
            StartCoroutine(FadeOutCoroutine(_currentSource, forceUnload));
            StopImmediate(_nextSource);
            _nextSource = null;
            _isPlaying = false;
        }

        private IEnumerator FadeOutCoroutine(AudioSource fadingSource, bool forceUnload)
        {
            _fadeVolume = 1f;
            while (_fadeVolume > 0f)
            {
                // Each step subtracts PartVolume * deltaTime / FadeOut. For example, PartVolume 1,
                // FadeOut 0.1 and a 0.02 s frame give 0.2 per step, so five steps. With FadeOut 0
                // the step is infinite and the fade ends at once.
                _fadeVolume -= (PartVolume / (FadeOut / Time.unscaledDeltaTime));
                yield return new WaitForSecondsRealtime(.01f);
            }
            _fadeVolume = 1f;
            _stopping = false;
            _isPlaying = false;
            // Clears _currentSource only if it still refers to the source that was faded.
            if (_currentSource == fadingSource)
            {
                _currentSource = null;
            }
            StopImmediate(fadingSource, forceUnload);
        }

        /// <summary>
        /// Stops playback of the given source immediately and releases it back to the pool.
        /// </summary>
        public void StopImmediate(AudioSource stopSource, bool forceUnload = false)
        {
            if (stopSource != null)
            {
                stopSource.Stop();

                // Data is unloaded when forced, or when the next source holds a different clip. If
                // there is no next source and unloading is not forced, the data stays loaded.
                if (stopSource.clip != null && (forceUnload || (_nextSource != null && _nextSource.clip != stopSource.clip)))
                {
                    stopSource.clip.UnloadAudioData();
                    stopSource.clip = null;
                }
                // ReleaseSource returns the source to the free list and resets its position and
                // settings.
                _sourcePool.ReleaseSource(stopSource);
            }
        }

        public void StopAllImmediate()
        {
            if (_currentSource != null)
            {
                StopImmediate(_currentSource, true);
                _currentSource = null;
            }

            if (_nextSource != null)
            {
                StopImmediate(_nextSource, true);
                _nextSource = null;
            }
        }

        /// <summary>
        /// Schedules the part to stop.
        /// </summary>
        /// <param name="delay">Time delay after which the part will stop.</param>
        /// <param name="forceUnload">If true, forces audio data unload.</param>
        public void StopScheduled(double delay, bool forceUnload = false)
        {
            // The _stopping flag blocks stacked stop coroutines and makes OnBar ignore bars.
            // Schedule or the end of a fade clears it.
            if (!_stopping)
            {
                _stopping = true;
                StartCoroutine(StopCoroutine(delay, forceUnload));
            }
        }

        private IEnumerator StopCoroutine(double delay, bool forceUnload)
        {
            // The delay is in real seconds and is narrowed to float.
            yield return new WaitForSecondsRealtime((float)delay);
            Stop(forceUnload);
        }

        public override string ToString()
        {
            string info = this.PartType + " " + this.PartIntensity + " " + _scheduledTime + " " + _dspTimeWhenTriggered + " Passed bars: " + CurrentBar;
            return info;
        }
    }

    [Serializable]
    public class MusicPartDefinition
    {
        public AudioClip Clip;
        public float ActiveBars;
        public float Tempo;
        /// <summary>
        /// By default a part has 4 beats per bar, full volume and a 0.1 s fade-out.
        /// </summary>
        public int BeatsPerBar = 4;
        public PartType PartType;
        public PartIntensity PartIntensity;
        public float PartVolume = 1;
        public float FadeOut = .1f;
    }
}
