/*
 * Loads a video clip from Resources under Video/ and plays it, closing the popup when the clip
 * ends or, if a target time is given, once playback reaches it. The optional callback is attached
 * to the end-of-clip event and is also invoked directly when the target time is reached.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.Video;

namespace Pegasus.UX.Popup
{
    public class VideoPlayerPopup : PopupBase
    {
        [SerializeField]
        private VideoPlayer _player;

        private VideoPlayer.EventHandler _callback;
        private double _targetTime;
        public void Init(string videoName, VideoPlayer.EventHandler callback = null, double targetTimeSeconds = -1)
        {
            _targetTime = targetTimeSeconds;
            _player.clip = Resources.Load<VideoClip>("Video/" + videoName);
            _player.Play();
            if (_callback != null)
                _player.loopPointReached -= _callback;
            _callback = callback;
            if (callback != null)
            {
                // The earlier callback is detached first, so a reused popup keeps only the current
                // one.
                _player.loopPointReached += callback;
            }

            // Removing before adding keeps exactly one close handler on the player however many
            // times Init runs on the same popup.
            _player.loopPointReached -= OnLoopPointReached;
            _player.loopPointReached += OnLoopPointReached;
        }

        private void OnLoopPointReached(VideoPlayer videoPlayer)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<VideoPlayerPopup>();
        }

        private void Update()
        {
            // A negative target, such as the default -1, turns this check off and leaves only the
            // end-of-clip close.
            if (_targetTime >= 0 && _player.time >= _targetTime)
            {
                if (_callback != null)
                    _callback(_player);
                SingletonMonoBehaviour<PopupManager>.Instance.Close<VideoPlayerPopup>();
            }
        }
    }
}
