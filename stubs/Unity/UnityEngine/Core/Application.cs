// Stands in for Unity's UnityEngine.Application. The data paths are settable by the host (stand-in only):
// persistentDataPath defaults to "PersistentData" under the working directory, streamingAssetsPath to
// "StreamingAssets" beside the program.
using System;
using System.IO;

namespace UnityEngine
{
  public static class Application
  {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    private static string _persistentDataPath;

    /// <summary>Raised for every Debug message (any thread), like Unity's.</summary>
    public static event LogCallback logMessageReceived;

    public static string persistentDataPath
    {
      get
      {
        if (_persistentDataPath == null)
        {
          _persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        }
        Directory.CreateDirectory(_persistentDataPath);
        return _persistentDataPath;
      }
      set { _persistentDataPath = value; }
    }

    public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

    /// <summary>Settable by the host (stand-in only); Android by default, the game's main platform.</summary>
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

    public static bool isEditor
    {
      get { return false; }
    }

    /// <summary>Settable by the host (stand-in only).</summary>
    public static string version { get; set; } = "1.0.0";

    public static int targetFrameRate { get; set; } = -1;

    public static ThreadPriority backgroundLoadingPriority { get; set; }

    /// <summary>Settable by the host (stand-in only).</summary>
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

    /// <summary>Settable by the host (stand-in only).</summary>
    public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

    public static void OpenURL(string url)
    {
      Debug.Log("OpenURL: " + url);
    }

    internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
    {
      logMessageReceived?.Invoke(condition, stackTrace, type);
    }
  }
}
