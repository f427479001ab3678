// Stand-in only (Unity has no such class): the frame loop the host drives, in Unity's order, and the
// registries of live objects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public static class Engine
  {
    /// <summary>As in the Unity player, a failed System.Diagnostics.Debug.Assert is logged, not fatal.</summary>
    private sealed class AssertLogListener : System.Diagnostics.TraceListener
    {
      public override void Write(string message)
      {
      }

      public override void WriteLine(string message)
      {
      }

      public override void Fail(string message, string detailMessage)
      {
        Debug.Assert(false, message);
      }
    }

    static Engine()
    {
      System.Diagnostics.Trace.Listeners.Clear();
      System.Diagnostics.Trace.Listeners.Add(new AssertLogListener());
    }

    private sealed class Timer
    {
      public MonoBehaviour Owner;
      public string Method;
      public Action Action;
      public float Due;
      public float Repeat;
      public bool Cancelled;
    }

    internal static readonly List<GameObject> GameObjects = new List<GameObject>();
    internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
    internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
    private static readonly List<Object> _destroyQueue = new List<Object>();
    private static readonly List<Timer> _timers = new List<Timer>();
    private static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();

    /// <summary>Runs one frame: posted actions, scene loads, Start, Invoke timers, FixedUpdate, Update,
    /// coroutines, LateUpdate, end-of-frame coroutines, deferred Destroy; then advances Time.</summary>
    public static void Frame()
    {
      Time.BeginFrame();
      while (_posted.TryDequeue(out Action action))
      {
        Lifecycle.Guard(action);
      }
      SceneManagement.SceneManager.Process();
      Behaviours.RemoveAll(b => b.IsDestroyed);
      List<MonoBehaviour> behaviours = Behaviours.ToList();
      foreach (MonoBehaviour b in behaviours)
      {
        if (!b.Started && b.isActiveAndEnabled)
        {
          b.Started = true;
          Lifecycle.Send(b, "Start");
        }
      }
      RunTimers();
      SendToStarted(behaviours, "FixedUpdate");
      SendToStarted(behaviours, "Update");
      Scheduler.Run(false);
      SendToStarted(behaviours, "LateUpdate");
      Scheduler.Run(true);
      while (_destroyQueue.Count > 0)
      {
        List<Object> queue = _destroyQueue.ToList();
        _destroyQueue.Clear();
        foreach (Object obj in queue)
        {
          DestroyNow(obj);
        }
      }
      GameObjects.RemoveAll(g => g.IsDestroyed);
      Time.EndFrame();
    }

    /// <summary>Runs frames until done() holds or maxFrames have run; returns done().</summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
      for (int i = 0; i < maxFrames && !done(); i++)
      {
        Frame();
      }
      return done();
    }

    /// <summary>Thread-safe: the action runs on the main thread at the start of the next Frame().</summary>
    public static void Post(Action action)
    {
      _posted.Enqueue(action);
    }

    /// <summary>Sends OnApplicationQuit to every live MonoBehaviour.</summary>
    public static void Quit()
    {
      foreach (MonoBehaviour b in Behaviours.ToList())
      {
        if (!b.IsDestroyed)
        {
          Lifecycle.Send(b, "OnApplicationQuit");
        }
      }
    }

    /// <summary>Sends OnApplicationPause(paused) to every live MonoBehaviour (a host's pause/resume).</summary>
    public static void Pause(bool paused)
    {
      foreach (MonoBehaviour b in Behaviours.ToList())
      {
        if (!b.IsDestroyed)
        {
          Lifecycle.Send(b, "OnApplicationPause", paused);
        }
      }
    }

    /// <summary>Destroys every object at once and clears scenes, queues, timers, the PlayerPrefs cache and Time.</summary>
    public static void Reset()
    {
      // OnDestroy may create objects again (a singleton's Instance), so this repeats until none is left.
      List<GameObject> roots;
      while ((roots = GameObjects.Where(g => !g.IsDestroyed && g.transform.parent == null).ToList()).Count > 0)
      {
        foreach (GameObject go in roots)
        {
          DestroyNow(go);
        }
      }
      foreach (ScriptableObject so in ScriptableObjects.ToList())
      {
        DestroyNow(so);
      }
      GameObjects.Clear();
      ScriptableObjects.Clear();
      Behaviours.Clear();
      _destroyQueue.Clear();
      _timers.Clear();
      while (_posted.TryDequeue(out _))
      {
      }
      Scheduler.Clear();
      SceneManagement.SceneManager.Reset();
      PlayerPrefs.Reset();
      Resources.ClearCache();
      Time.Reset();
    }

    private static void SendToStarted(List<MonoBehaviour> behaviours, string message)
    {
      foreach (MonoBehaviour b in behaviours)
      {
        if (b.Started && b.isActiveAndEnabled)
        {
          Lifecycle.Send(b, message);
        }
      }
    }

    internal static void QueueDestroy(Object obj)
    {
      _destroyQueue.Add(obj);
    }

    internal static void DestroyNow(Object obj)
    {
      Lifecycle.Destroy(obj);
    }

    /// <summary>Runs the action after the given scaled time (used by Destroy(obj, t)).</summary>
    internal static void After(float seconds, Action action)
    {
      _timers.Add(new Timer { Action = action, Due = Time.time + seconds, Repeat = -1f });
    }

    internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
    {
      _timers.Add(new Timer { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
    }

    internal static void CancelInvoke(MonoBehaviour owner)
    {
      foreach (Timer timer in _timers)
      {
        if (timer.Owner == (object)owner)
        {
          timer.Cancelled = true;
        }
      }
    }

    private static void RunTimers()
    {
      foreach (Timer timer in _timers.ToList())
      {
        if (timer.Cancelled || timer.Due > Time.time)
        {
          continue;
        }
        if (timer.Owner is object && timer.Owner.IsDestroyed)
        {
          timer.Cancelled = true;
          continue;
        }
        if (timer.Repeat > 0f)
        {
          timer.Due += timer.Repeat;
        }
        else
        {
          timer.Cancelled = true;
        }
        if (timer.Action != null)
        {
          Lifecycle.Guard(timer.Action);
        }
        else if (!Lifecycle.Send(timer.Owner, timer.Method))
        {
          Debug.LogError("Trying to Invoke method: " + timer.Owner.GetType().Name + "." + timer.Method + " couldn't be called.");
        }
      }
      _timers.RemoveAll(t => t.Cancelled);
    }
  }
}
