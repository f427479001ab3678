using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// Plays audio events by name, for animation events to call.
    /// </summary>
    public class PlayAnimationAudio : MonoBehaviour
    {
        /// <summary>
        /// Plays the event without a position.
        /// </summary>
        public virtual void PlayAudio(string eventAudio)
        {
            AudioEventManager.Instance.PlayEvent(eventAudio);
        }

        /// <summary>
        /// Plays the event on this object, so it sounds from its position.
        /// </summary>
        public virtual void PlayPositionalAudio(string eventName)
        {
            AudioEventManager.Instance.PlayEvent(eventName, gameObject);
        }
    }
}
