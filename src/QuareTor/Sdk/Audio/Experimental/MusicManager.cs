/*
 * Keeps the list of playing music tracks. Each one is started as a new child GameObject carrying a
 * MusicTrack, and tracks are stopped by definition id. StartTrack can first stop the other tracks,
 * and it never starts a second track whose id is already listed. SetIntensity without a track
 * targets the last entry in the list, which is the most recently started track because StartTrack
 * appends.
 */
using QuareTor.Sdk.Core;
using System.Collections.Generic;
using UnityEngine;

namespace QuareTor.Sdk.Audio.Experimental
{
    public class MusicManager : SingletonMonoBehaviour<MusicManager>
    {
        private List<MusicTrack> _playingTracks = new List<MusicTrack>();
        public List<MusicTrack> PlayingTracks { get { return _playingTracks; } }

        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        public void SetIntensity(PartIntensity intensity, bool rapidChange = false, MusicTrack track = null)
        {
            if (_playingTracks.Count == 0)
            {
                return;
            }

            if (track == null)
            {
                track = _playingTracks[_playingTracks.Count - 1];
            }

            if (track != null)
            {
                track.SetIntensity(intensity, rapidChange);
            }
        }

        public void StartTrack(string definitionId, bool stopOthers = false, bool dontStopIfSame = false)
        {
            if (stopOthers && SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks != null)
            {
                // Walks backwards because StopTrack removes entries from the list. Removing index
                // i leaves the lower indices in place.
                for (int i = SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks.Count - 1; i >= 0; i--)
                {
                    // For example, with A and B playing, StartTrack("A", true, true) stops only B,
                    // and the check below then returns, so A keeps playing without a restart.
                    if (dontStopIfSame && PlayingTracks[i].DefinitionId.Equals(definitionId))
                    {
                        continue;
                    }

                    StopTrack(PlayingTracks[i].DefinitionId);
                }
            }

            for (int i = 0; i < _playingTracks.Count; i++)
            {
                if (_playingTracks[i].DefinitionId == definitionId)
                {
                    return;
                }
            }

            GameObject go = new GameObject(definitionId);
            MusicTrack instance = go.AddComponent<MusicTrack>();

            MusicTrackDefinition trackData = AssetHolder<MusicTrackHolder>.Instance.FindTrackByDefinitionId(definitionId);
            if (instance != null)
            {
                if (trackData != null)
                {
                    instance._trackData = trackData;
                    instance.Setup();
                }
                else
                {
                    // A missing definition only logs a warning. The track is still parented,
                    // listed and started, just without Setup.
                    Debug.LogWarning("Music track '" + definitionId + "' could not be found!");
                }

                instance.transform.SetParent(this.transform);
                _playingTracks.Add(instance);
                instance.StartTrack();
            }
            else
            {
                Debug.LogWarning("Failed to start track '" + definitionId + "'!");
            }
        }

        public void StopTrack(string definitionId)
        {
            // Matches are collected first and removed afterwards, because removing from a list
            // inside a foreach over it throws InvalidOperationException.
            List<MusicTrack> tracksToRemove = new List<MusicTrack>();
            foreach (MusicTrack musicTrack in _playingTracks)
            {
                if (musicTrack.DefinitionId == definitionId)
                {
                    musicTrack.StopTrack();
                    tracksToRemove.Add(musicTrack);
                }
            }

            foreach (MusicTrack musicTrack in tracksToRemove)
            {
                _playingTracks.Remove(musicTrack);
            }
        }
    }
}
