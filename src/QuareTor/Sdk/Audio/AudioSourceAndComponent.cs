/*
 * Pairs one played AudioComponent copy with its AudioSource, the event that started it, and fade
 * flags that the manager's fade coroutines read and clear. EndTime tells the manager when a
 * one-shot pair is finished; Stop stops the source and fixes EndTime at the current DSP time.
 */
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    public class AudioSourceAndComponent
    {
        public bool IsFadingIn;
        public bool IsFadingOut;
        private double _endTime;

        public AudioSourceAndComponent(AudioComponent audioComponent, AudioSource audioSource, double started, AudioEvent instigator)
        {
            Component = audioComponent;
            Source = audioSource;
            StartedTime = started;
            // An instigator is stored only when it is non-null, and it is told about this pair
            // during construction.
            if (instigator != null)
            {
                Instigator = instigator;
                instigator.SetComponentStarted(this);
            }
        }

        /// <summary>
        /// This overload leaves StartedTime at 0 and has no instigator.
        /// </summary>
        public AudioSourceAndComponent(AudioComponent audioComponent, AudioSource audioSource)
        {
            Component = audioComponent;
            Source = audioSource;
        }


        public AudioComponent Component { get; private set; }
        public AudioSource Source { get; private set; }
        public AudioEvent Instigator { get; private set; }
        public double StartedTime { get; private set; }
        public double EndTime
        {
            get
            {
                // A nonzero _endTime, set only by Stop, wins. Otherwise the start plus the clip
                // length is returned (10.5 + 2 = 12.5), or just the start when there is no clip.
                if (_endTime != 0.0)
                {
                    return _endTime;
                }

                if (Source.clip != null)
                {
                    return StartedTime + Source.clip.length;
                }

                return StartedTime;
            }
            private set { _endTime = value; }
        }

        public void Stop()
        {
            Source.Stop();
            _endTime = AudioManager.DspTime;
        }

        public bool IsFading { get { return IsFadingIn || IsFadingOut; } }
    }
}
