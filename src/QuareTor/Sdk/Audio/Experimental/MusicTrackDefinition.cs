/*
 * Serializable settings for one music track: its id, mixer group, part definitions, fade-in and
 * fade-out times, volume and part-selection rules. MusicTrack reads them through its properties.
 * The copy constructor and isDuplicate work field by field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio.Experimental
{
    [Serializable]
    public class MusicTrackDefinition
    {
        public string DefinitionId;

        public AudioMixerGroup AudioMixerGroup;

        public List<MusicPartDefinition> TrackPartDefinitions;

        /// <summary>
        /// A value of 0 makes MusicTrack start at full volume with no fade.
        /// </summary>
        public float InitialFadeIn = 0f;
        public float InitialFadeOut = 1f;
        public float TrackVolume = 1f;
        /// <summary>
        /// When false, ScheduleRandomPart steps past a candidate that is already playing.
        /// </summary>
        public bool AllowConsequtivePlays = true;
        /// <summary>
        /// When true, MusicTrack.SetIntensity ignores every intensity request.
        /// </summary>
        public bool SingleIntensity = false;

        public MusicTrackDefinition()
        {
            TrackPartDefinitions = new List<MusicPartDefinition>();
        }

        public MusicTrackDefinition(MusicTrackDefinition sourceData)
        {
            DefinitionId = sourceData.DefinitionId;
            AudioMixerGroup = sourceData.AudioMixerGroup;
            // The copy shares the same list object, so adding or removing part definitions shows
            // up in both definitions.
            TrackPartDefinitions = sourceData.TrackPartDefinitions;
            InitialFadeIn = sourceData.InitialFadeIn;
            InitialFadeOut = sourceData.InitialFadeOut;
            TrackVolume = sourceData.TrackVolume;
            AllowConsequtivePlays = sourceData.AllowConsequtivePlays;
            SingleIntensity = sourceData.SingleIntensity;
        }


        /// <summary>
        /// The part list is compared by reference, so two definitions with equal but separate lists
        /// are not duplicates. Floats are compared exactly.
        /// </summary>
        public bool isDuplicate(MusicTrackDefinition sourceData)
        {
            if (DefinitionId != sourceData.DefinitionId) return false;
            if (AudioMixerGroup != sourceData.AudioMixerGroup) return false;
            if (TrackPartDefinitions != sourceData.TrackPartDefinitions) return false;
            if (InitialFadeIn != sourceData.InitialFadeIn) return false;
            if (InitialFadeOut != sourceData.InitialFadeOut) return false;
            if (TrackVolume != sourceData.TrackVolume) return false;
            if (AllowConsequtivePlays != sourceData.AllowConsequtivePlays) return false;
            if (SingleIntensity != sourceData.SingleIntensity) return false;
            return true;
        }
    }
}
