// Stand-in for UnityEngine.Playables (Unity's timeline director): nothing is animated; a playing
// director's time advances with the frames and holds at its duration.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private bool _ticking;
        private bool _playing;

        /// <summary>Position in seconds.</summary>
        public double time { get; set; }

        /// <summary>Length of the timeline in seconds; a director without one has none.</summary>
        public double duration { get; internal set; }

        /// <summary>Plays from the current time; the time advances from the next frame.</summary>
        public void Play()
        {
            _playing = true;
            if (!_ticking)
            {
                _ticking = true;
                Engine.After(0f, Tick);
            }
        }

        public void Pause()
        {
            _playing = false;
        }

        private void Tick()
        {
            _ticking = false;
            if (!_playing || this == null)
            {
                return;
            }
            time = System.Math.Min(time + Time.deltaTime, duration);
            if (time >= duration)
            {
                _playing = false;
                return;
            }
            _ticking = true;
            Engine.After(0f, Tick);
        }
    }
}
