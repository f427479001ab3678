/*
 * Tracks one audio event: its definition ID, component references, the source/component pairs now
 * playing, and current and target volume, pitch and pan. Both constructors reset every field
 * through Init. The copy constructor then takes only the ID and components, so the copy starts
 * with nothing playing. Callers record each started pair with SetComponentStarted and report stops
 * with SetComponentStopped, which raises OnEventStopped once no pair remains.
 */
using UnityEngine;

namespace QuareTor.Sdk.Audio {
    [System.Serializable]
    public class AudioEvent {
        #region Inspector data

        public string DefinitionID;

        public System.Collections.Generic.List<AudioComponentReference> Components;

        public System.Collections.Generic.List<AudioSourceAndComponent> PlayingComponents;

        #region Spazial Settings
        public GameObject Target;
        #endregion
        #endregion

        #region Unity
        public AudioEvent() {
            Init();
        }

        public AudioEvent(AudioEvent sourceEvent) {
            Init();

            DefinitionID = sourceEvent.DefinitionID;
            // A new list is built, so later adds or removes on either event's list do not touch
            // the other.
            Components = new System.Collections.Generic.List<AudioComponentReference>(sourceEvent.Components);
        }

        #endregion
        #region Feedback management

        public event EventStoppedHandler OnEventStopped;

        #endregion
        #region Volume, Pitch and Pan parameters

        public float Volume { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }

        public System.Collections.Generic.List<RuntimeParameter> ActiveParameters { get; set; }

        private float _targetVolume;
        public float TargetVolume {
            get { return _targetVolume; }
            // Kept within 0 to 1; for example, assigning 1.5 stores 1.
            set { _targetVolume = Mathf.Clamp(value, 0f, 1f); }
        }
        public float TargetVolumeSeek { get; set; }

        private float _targetPitch;
        public float TargetPitch {
            get { return _targetPitch; }
            // Kept within -3 to 3.
            set { _targetPitch = Mathf.Clamp(value, -3f, 3f); }
        }
        public float TargetPitchSeek { get; set; }

        private float _targetPan;
        public float TargetPan {
            get { return _targetPan; }
            // Kept within -1 to 2.
            set { _targetPan = Mathf.Clamp(value, -1f, 2f); }
        }
        public float TargetPanSeek { get; set; }
        #endregion

        public bool Stopping;

        /// <summary>
        /// Runs first in both constructors, so any values copied afterwards overwrite these
        /// defaults.
        /// </summary>
        private void Init() {
            Components = new System.Collections.Generic.List<AudioComponentReference>();
            PlayingComponents = new System.Collections.Generic.List<AudioSourceAndComponent>();

            ActiveParameters = new System.Collections.Generic.List<RuntimeParameter>();

            Volume = 1f;
            Pitch = 1f;
            Pan = 1f;

            TargetVolume = 1f;
            TargetVolumeSeek = 1f;
            TargetPitch = 1f;
            TargetPitchSeek = 1f;
            TargetPan = 1f;
            TargetPanSeek = 1f;

            Stopping = false;
        }

        public void SetComponentStarted(AudioSourceAndComponent source) {
            PlayingComponents.Add(source);
        }

        /// <summary>
        /// With null, nothing is removed, but the stop event still fires if no pair is playing,
        /// which ends an event that never started.
        /// </summary>
        public void SetComponentStopped(AudioSourceAndComponent source = null) {
            if (source != null) {
                PlayingComponents.Remove(source);
            }

            if (PlayingComponents.Count < 1) {
                // Copying the delegate to a local keeps the null check and the call on the same
                // handler list.
                EventStoppedHandler stopEvent = OnEventStopped;
                if (stopEvent != null)
                    stopEvent(this);
            }
        }
    }
}
