// Stands in for Unity's AudioListener (the "ears" of the scene) and AudioSettings.dspTime, the audio
// clock: seconds since the program started, from a monotonic clock.
using System.Diagnostics;

namespace UnityEngine
{
  public sealed class AudioListener : Behaviour
  {
  }

  public static class AudioSettings
  {
    private static readonly Stopwatch s_clock = Stopwatch.StartNew();

    public static double dspTime { get { return s_clock.Elapsed.TotalSeconds; } }
  }
}
