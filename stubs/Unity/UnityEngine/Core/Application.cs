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

    /// <summary>Android, the game's main platform.</summary>
    public static RuntimePlatform platform { get; } = RuntimePlatform.Android;

    public static bool isEditor
    {
      get { return false; }
    }

    public static string version { get; } = "1.0.0";

    public static int targetFrameRate { get; set; } = -1;

    public static ThreadPriority backgroundLoadingPriority { get; set; }

    public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;

    public static SystemLanguage systemLanguage { get; } = SystemLanguage.English;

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
