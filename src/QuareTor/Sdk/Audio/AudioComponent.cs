/*
 * Serializable description of one playable sound: a single clip or a set of clips to choose from,
 * with volume, fade, pitch and pan ranges, play limits, looping and mixer or source-setting
 * overrides. AudioComponentManager plays a fresh copy on each call, writes the chosen Pitch and
 * Pan into that copy, and writes LastStarted back into the stored instance.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio
{
    [Serializable]
    public class AudioComponent
    {
        public string           DefinitionID        ;
        /// <summary>
        /// DSP time of the last accepted play; PlayComponent compares it with MinimumDelay, for
        /// example last start 4.0, MinimumDelay 0.5, now 4.3 means the play is refused.
        /// </summary>
        public double           LastStarted          { get; set; }
        public AudioComponentType Type;
        public AudioClip       Clip;
        public AudioClip[]     Clips;
        public float           Volume;
        public float           FadeIn;               // the time it takes in seconds for sound to fade in 0 for it to play instantly
        public float           FadeOut;              // the time it takes in seconds for sound to fade out 0 for it to stop instantly
        public float           PitchMin;
        public float           PitchMax;
        public float           Pitch;                // for display purposes
        public float           PanMin;
        public float           PanMax;
        public float           Pan;                  // for display purposes
        public int             MaximumInstance;
        public float           MinimumDelay;
        public float           Probability;
        public int             Priority;
        public float           Delay;
        public bool            Loop;
        public bool            RandomizeLoops;
        public float           DelayBetweenLoopsMin;
        public float           DelayBetweenLoopsMax;
        /// <summary>
        /// Each new instance, copies included, gets its own hash from a fresh Guid, and
        /// AudioComponentReference points at a component through this value.
        /// </summary>
        [HideInInspector]
        public int             GuidHash =  Guid.NewGuid().GetHashCode();
        public AudioMixerGroup OverrideMixerGroup;
        public bool            OverrideAudioSourceSettings;
	
        public AudioSourceSettings AudioSourceSettings;
	
        public bool            DynamicUnload;

        /// <summary>
        /// Equal PitchMin and PitchMax of 1 give an unchanged pitch, and Probability 1 never fails
        /// the roll in PlayComponent because the roll never exceeds 1; 128 sits in the middle of
        /// AudioSource's 0 to 256 priority range.
        /// </summary>
        public AudioComponent()
        {
            Volume = 1;
            MaximumInstance = 3;
            MinimumDelay = 0.0f;
            PitchMax = 1.0f;
            PitchMin = 1.0f;
            FadeIn = 0.0f;
            FadeOut = 0.1f;
            Probability = 1.0f;
            Priority = 128;
            Loop = false;
            DynamicUnload = false;
        }

        // Copy constructor
        public AudioComponent(AudioComponent source)
        {
            // GuidHash is not copied, so the copy keeps the new hash from its field initializer;
            // Pitch is also left unset, because PlayComponent fills it in.
            DefinitionID = source.DefinitionID;
            Volume = source.Volume;
            Type = source.Type;
            Clip = source.Clip;
            // The Clips array is shared with the source rather than duplicated, so changing its
            // elements affects both objects.
            Clips = source.Clips;
            MaximumInstance = source.MaximumInstance;
            MinimumDelay = source.MinimumDelay;
            PitchMax = source.PitchMax;
            PitchMin = source.PitchMin;
            PanMax = source.PanMax;
            PanMin = source.PanMin;
            Pan = source.Pan;
            FadeIn = source.FadeIn;
            FadeOut = source.FadeOut;
            Probability = source.Probability;
            Priority = source.Priority;
            Loop = source.Loop;
            RandomizeLoops = source.RandomizeLoops;
            DelayBetweenLoopsMin = source.DelayBetweenLoopsMin;
            DelayBetweenLoopsMax = source.DelayBetweenLoopsMax;
            DynamicUnload = source.DynamicUnload;
            OverrideAudioSourceSettings = source.OverrideAudioSourceSettings;
            AudioSourceSettings = source.AudioSourceSettings;
            OverrideMixerGroup = source.OverrideMixerGroup;
            // Copying LastStarted keeps the MinimumDelay check working when a copy is replayed, as
            // happens with randomized loops.
            LastStarted = source.LastStarted;
        }
    }
}
