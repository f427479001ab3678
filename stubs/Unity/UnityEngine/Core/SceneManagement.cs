// Stands in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode, SceneUtility).
// There are no scene files: loading records the scene (it holds no objects), a Single load destroys the roots
// of the other scenes except DontDestroyOnLoad ones, and the AsyncOperation ends on a later frame
// (progress 0.9 while allowSceneActivation is false; activations happen in request order).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
  public enum LoadSceneMode
  {
    Single,
    Additive
  }

  public struct Scene : IEquatable<Scene>
  {
    private readonly int _handle;

    internal Scene(int handle)
    {
      _handle = handle;
    }

    public int handle
    {
      get { return _handle; }
    }

    public string name
    {
      get { return SceneManager.Data(_handle)?.Name; }
    }

    public bool isLoaded
    {
      get { return SceneManager.Data(_handle)?.Loaded ?? false; }
    }

    /// <summary>The live root objects of the scene (those the game created while it was active).</summary>
    public GameObject[] GetRootGameObjects()
    {
      int handle = _handle;
      return handle == 0 ? new GameObject[0] : Engine.GameObjects
        .Where(go => !go.IsDestroyed && go.transform.parent == null && go.SceneHandle == handle)
        .ToArray();
    }

    public bool Equals(Scene other)
    {
      return _handle == other._handle;
    }

    public override bool Equals(object obj)
    {
      return obj is Scene other && Equals(other);
    }

    public override int GetHashCode()
    {
      return _handle;
    }
  }

  public static class SceneManager
  {
    internal sealed class SceneData
    {
      public int Handle;
      public string Name;
      public int BuildIndex;
      public bool Loaded;
    }

    private sealed class Request
    {
      public string Name;
      public LoadSceneMode Mode;
      public bool Unload;
      public AsyncOperation Operation;
      public int Frame;
    }

    internal const int DontDestroyOnLoadHandle = -1;

    private static readonly SceneData _dontDestroyOnLoad = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
    private static readonly List<SceneData> _loaded = new List<SceneData>();
    private static readonly List<Request> _requests = new List<Request>();
    private static int _activeHandle;
    private static int _lastHandle;

    /// <summary>The scene names in build order (index = build index), in the order they were first named.</summary>
    private static List<string> BuildScenes { get; } = new List<string>();

    /// <summary>Stand-in only: the name of the scene most recently asked to load.</summary>
    public static string LastLoadedSceneName { get; private set; }

    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    public static event Action<Scene> sceneUnloaded;

    public static int sceneCount
    {
      get
      {
        EnsureStarted();
        return _loaded.Count;
      }
    }

    /// <summary>The active scene's handle; the first call opens the first scene (build index 0, "Main" if none is listed).</summary>
    internal static int ActiveHandle
    {
      get
      {
        EnsureStarted();
        return _activeHandle;
      }
    }

    public static Scene GetActiveScene()
    {
      return new Scene(ActiveHandle);
    }

    public static Scene GetSceneAt(int index)
    {
      EnsureStarted();
      return new Scene(_loaded[index].Handle);
    }

    public static Scene GetSceneByName(string name)
    {
      EnsureStarted();
      return new Scene(_loaded.FirstOrDefault(s => s.Name == name || s.Name == Path.GetFileNameWithoutExtension(name))?.Handle ?? 0);
    }

    public static Scene GetSceneByBuildIndex(int buildIndex)
    {
      EnsureStarted();
      return new Scene(_loaded.FirstOrDefault(s => s.BuildIndex == buildIndex)?.Handle ?? 0);
    }

    public static void LoadScene(string sceneName)
    {
      LoadSceneAsync(sceneName, LoadSceneMode.Single);
    }

    public static AsyncOperation LoadSceneAsync(string sceneName)
    {
      return LoadSceneAsync(sceneName, LoadSceneMode.Single);
    }

    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
    {
      return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
    }

    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
    {
      if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildScenes.Count)
      {
        Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
        return null;
      }
      return LoadSceneAsync(NameOf(BuildScenes[sceneBuildIndex]), mode);
    }

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
    {
      EnsureStarted();
      string name = NameOf(sceneName);
      LastLoadedSceneName = name;
      Request request = new Request { Name = name, Mode = mode, Operation = new AsyncOperation(), Frame = Time.frameCount };
      _requests.Add(request);
      return request.Operation;
    }

    public static AsyncOperation UnloadSceneAsync(string sceneName)
    {
      return Unload(GetSceneByName(sceneName));
    }

    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
      return Unload(scene);
    }

    private static AsyncOperation Unload(Scene scene)
    {
      if (!scene.isLoaded || scene.handle == DontDestroyOnLoadHandle)
      {
        return null;
      }
      Request request = new Request { Name = scene.name, Unload = true, Operation = new AsyncOperation(), Frame = Time.frameCount };
      _requests.Add(request);
      return request.Operation;
    }

    internal static SceneData Data(int handle)
    {
      if (handle == DontDestroyOnLoadHandle)
      {
        return _dontDestroyOnLoad;
      }
      return handle == 0 ? null : _loaded.FirstOrDefault(s => s.Handle == handle);
    }

    internal static int BuildIndexOf(string name)
    {
      int index = BuildScenes.FindIndex(s => s == name || NameOf(s) == name);
      if (index < 0)
      {
        BuildScenes.Add(name);
        index = BuildScenes.Count - 1;
      }
      return index;
    }

    private static string NameOf(string pathOrName)
    {
      return Path.GetFileNameWithoutExtension(pathOrName);
    }

    private static void EnsureStarted()
    {
      if (_activeHandle == 0)
      {
        SceneData first = Add(BuildScenes.Count > 0 ? NameOf(BuildScenes[0]) : "Main");
        _activeHandle = first.Handle;
      }
    }

    private static SceneData Add(string name)
    {
      SceneData data = new SceneData { Handle = ++_lastHandle, Name = name, BuildIndex = BuildIndexOf(name), Loaded = true };
      _loaded.Add(data);
      return data;
    }

    /// <summary>Runs at the start of each frame: loads asked for in an earlier frame reach 0.9, then activate in order.</summary>
    internal static void Process()
    {
      foreach (Request request in _requests.ToList())
      {
        if (request.Frame >= Time.frameCount)
        {
          continue;
        }
        if (request.Unload)
        {
          _requests.Remove(request);
          DoUnload(request);
        }
        else
        {
          request.Operation.progress = Math.Max(request.Operation.progress, 0.9f);
        }
      }
      while (_requests.Count > 0 && !_requests[0].Unload && _requests[0].Frame < Time.frameCount && _requests[0].Operation.allowSceneActivation)
      {
        Request request = _requests[0];
        _requests.RemoveAt(0);
        Activate(request);
      }
    }

    private static void Activate(Request request)
    {
      if (request.Mode == LoadSceneMode.Single)
      {
        foreach (GameObject root in Engine.GameObjects.Where(go => !go.IsDestroyed && go.transform.parent == null && go.SceneHandle > 0).ToList())
        {
          Lifecycle.Destroy(root);
        }
        List<SceneData> old = _loaded.ToList();
        _loaded.Clear();
        foreach (SceneData data in old)
        {
          data.Loaded = false;
          sceneUnloaded?.Invoke(new Scene(data.Handle));
        }
      }
      SceneData scene = Add(request.Name);
      if (request.Mode == LoadSceneMode.Single)
      {
        _activeHandle = scene.Handle;
      }
      request.Operation.Complete();
      sceneLoaded?.Invoke(new Scene(scene.Handle), request.Mode);
    }

    private static void DoUnload(Request request)
    {
      SceneData data = _loaded.FirstOrDefault(s => s.Name == request.Name);
      if (data != null)
      {
        foreach (GameObject root in Engine.GameObjects.Where(go => !go.IsDestroyed && go.transform.parent == null && go.SceneHandle == data.Handle).ToList())
        {
          Lifecycle.Destroy(root);
        }
        _loaded.Remove(data);
        data.Loaded = false;
        if (_activeHandle == data.Handle && _loaded.Count > 0)
        {
          _activeHandle = _loaded[0].Handle;
        }
        sceneUnloaded?.Invoke(new Scene(data.Handle));
      }
      request.Operation.Complete();
    }

    /// <summary>Forgets every scene and request (Engine.Reset); BuildScenes stays.</summary>
    internal static void Reset()
    {
      _loaded.Clear();
      _requests.Clear();
      _activeHandle = 0;
      LastLoadedSceneName = null;
      sceneLoaded = null;
      sceneUnloaded = null;
    }
  }

  public static class SceneUtility
  {
    /// <summary>The build index of the scene (by its file name); an unknown scene is appended to BuildScenes.</summary>
    public static int GetBuildIndexByScenePath(string scenePath)
    {
      return SceneManager.BuildIndexOf(Path.GetFileNameWithoutExtension(scenePath));
    }
  }
}
