/*
 * Scene-wide entry point for the two timeline transitions. It returns each one's length so callers
 * can wait for it to finish.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Pegasus.Location
{
    public class TransitionController : MonoBehaviour
    {
        [SerializeField]
        PlayableDirector EndTransition;
        [SerializeField]
        PlayableDirector StartTransition;

        public static TransitionController Instance;

        private void Awake()
        {
            // The last instance to run Awake becomes the shared one.
            Instance = this;
        }

        public float PlayStartTransition()
        {
            StartTransition.Play();
            // The PlayableDirector duration is in seconds, which fits WaitForSeconds.
            return (float)StartTransition.duration;
        }
        public float PlayEndTransition()
        {
            EndTransition.Play();
            return (float)EndTransition.duration;
        }
    }
}
