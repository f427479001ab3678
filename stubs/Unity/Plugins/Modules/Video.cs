// Stand-in for UnityEngine.Video (Unity's video player): nothing is shown; a playing video's time
// advances with the frames and reaching the clip's end raises loopPointReached.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>Length in seconds; a blank clip has none.</summary>
        public double length { get; internal set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Raised when playback reaches the end of the clip.</summary>
        public event EventHandler loopPointReached;

        private bool _ticking;

        public VideoClip clip { get; set; }

        /// <summary>Playback position in seconds.</summary>
        public double time { get; set; }

        public bool isPlaying { get; private set; }

        /// <summary>Plays from the current time; the time advances from the next frame.</summary>
        public void Play()
        {
            isPlaying = true;
            if (!_ticking)
            {
                _ticking = true;
                Engine.After(0f, Tick);
            }
        }

        private void Tick()
        {
            _ticking = false;
            if (!isPlaying || this == null)
            {
                return;
            }
            double length = clip != null ? clip.length : 0;
            time = System.Math.Min(time + Time.deltaTime, length);
            if (time >= length)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
                return;
            }
            _ticking = true;
            Engine.After(0f, Tick);
        }
    }
}
