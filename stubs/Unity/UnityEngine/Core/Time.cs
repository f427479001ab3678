// Stands in for Unity's UnityEngine.Time. Every frame of Engine.Frame lasts 1/30 s of game time
// (scaled by timeScale); realtimeSinceStartup is the real clock.
using System.Diagnostics;

namespace UnityEngine
{
  public static class Time
  {
    /// <summary>Unscaled length of one frame of the stand-in's loop.</summary>
    internal const float FrameLength = 1f / 30f;

    private static Stopwatch _clock = Stopwatch.StartNew();

    public static float timeScale { get; set; } = 1f;

    public static float time { get; private set; }

    public static float unscaledTime { get; private set; }

    public static float deltaTime
    {
      get { return FrameLength * timeScale; }
    }

    public static float unscaledDeltaTime
    {
      get { return FrameLength; }
    }

    public static float fixedDeltaTime { get; set; } = FrameLength;

    public static float fixedUnscaledDeltaTime
    {
      get { return fixedDeltaTime; }
    }

    public static int frameCount { get; private set; }

    public static float realtimeSinceStartup
    {
      get { return (float)_clock.Elapsed.TotalSeconds; }
    }

    internal static void BeginFrame()
    {
      frameCount++;
    }

    internal static void EndFrame()
    {
      time += deltaTime;
      unscaledTime += unscaledDeltaTime;
    }

    internal static void Reset()
    {
      timeScale = 1f;
      time = 0f;
      unscaledTime = 0f;
      frameCount = 0;
      fixedDeltaTime = FrameLength;
      _clock = Stopwatch.StartNew();
    }
  }
}
