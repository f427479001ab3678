/*
 * An asset holding the list of music track definitions, with a lookup by definition id.
 */
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk.Audio.Experimental
{
    [CreateAssetMenu(fileName = "MusicTrackHolder", menuName = "Audio/Music Track Holder", order = 1)]
    public class MusicTrackHolder : AssetHolder<MusicTrackHolder>, IAudioAssetHolder
    {
        #region Properties

        public List<MusicTrackDefinition> Tracks;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Replaces any existing tracks with a single default definition.
        /// </summary>
        public void Init()
        {
            Tracks = new List<MusicTrackDefinition>();
            Tracks.Add(new MusicTrackDefinition());
        }

        #endregion

        #region Methods
        /// <summary>
        /// Linear search; the first track with a matching id wins, and it returns null when none
        /// matches.
        /// </summary>
        public MusicTrackDefinition FindTrackByDefinitionId(string trackId)
        {
            foreach (var track in Tracks)
            {
                if (track.DefinitionId == trackId)
                    return track;
            }

            return null;
        }

        #endregion
    }
}
