// Stands in for Unity's AudioSource: a sound player as data. Nothing is heard; a source counts as playing
// from Play (or PlayDelayed/PlayScheduled) until Stop, or until the end time given by SetScheduledEndTime.
using UnityEngine.Audio;

namespace UnityEngine
{
  public enum AudioRolloffMode
  {
    Linear = 1,
  }

  public class AudioSource : Behaviour
  {
    private bool _playing;
    private double _scheduledEnd = double.PositiveInfinity;

    public AudioClip clip { get; set; }
    public AudioMixerGroup outputAudioMixerGroup { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;
    public float panStereo { get; set; }
    public float spatialBlend { get; set; }
    public bool playOnAwake { get; set; } = true;
    public bool loop { get; set; }
    public int priority { get; set; } = 128;
    public float dopplerLevel { get; set; } = 1f;
    public float spread { get; set; }
    public AudioRolloffMode rolloffMode { get; set; }
    public float minDistance { get; set; } = 1f;
    public float maxDistance { get; set; } = 500f;

    public bool isPlaying
    {
      get { return _playing && AudioSettings.dspTime < _scheduledEnd; }
    }

    public void Play()
    {
      _playing = true;
      _scheduledEnd = double.PositiveInfinity;
    }

    public void PlayDelayed(float delay)
    {
      Play();
    }

    public void PlayScheduled(double time)
    {
      Play();
    }

    /// <summary>The source stops playing once AudioSettings.dspTime reaches time.</summary>
    public void SetScheduledEndTime(double time)
    {
      _scheduledEnd = time;
    }

    public void Stop()
    {
      _playing = false;
    }
  }
}
