// Stand-in internals for Unity's coroutine scheduler: runs each coroutine to its next yield and resumes it
// when what it waits on is over (a frame, scaled seconds, end of frame, another coroutine, an AsyncOperation,
// or a nested IEnumerator run on the coroutine's own stack).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  internal static class Scheduler
  {
    private static readonly List<Coroutine> _running = new List<Coroutine>();

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
      Coroutine co = new Coroutine(owner, routine);
      _running.Add(co);
      Step(co);
      return co;
    }

    /// <summary>Advances the coroutine until it yields something to wait on, or ends.</summary>
    private static void Step(Coroutine co)
    {
      while (!co.Stopped)
      {
        IEnumerator top = co.Stack.Peek();
        bool more;
        try
        {
          more = top.MoveNext();
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          co.Stopped = true;
          return;
        }
        if (co.Stopped)
        {
          return;
        }
        if (!more)
        {
          co.Stack.Pop();
          if (co.Stack.Count == 0)
          {
            co.Stopped = true;
            return;
          }
          continue;
        }
        object yielded = top.Current;
        if (yielded is IEnumerator nested)
        {
          co.Stack.Push(nested);
          continue;
        }
        co.Wait = yielded;
        co.WaitFrame = Time.frameCount;
        if (yielded is WaitForSeconds seconds)
        {
          co.ResumeAt = Time.time + seconds.Seconds;
        }
        return;
      }
    }

    private static bool Ready(Coroutine co, bool endOfFrame)
    {
      switch (co.Wait)
      {
        case WaitForEndOfFrame _:
          return endOfFrame;
        case WaitForSeconds _:
          return !endOfFrame && co.WaitFrame < Time.frameCount && Time.time >= co.ResumeAt;
        case Coroutine other:
          return !endOfFrame && other.Stopped;
        case AsyncOperation operation:
          return !endOfFrame && operation.isDone;
        default:
          return !endOfFrame && co.WaitFrame < Time.frameCount;
      }
    }

    /// <summary>Resumes the coroutines whose wait is over: the main pass after Update, or the end-of-frame pass.</summary>
    internal static void Run(bool endOfFrame)
    {
      foreach (Coroutine co in _running.ToList())
      {
        if (co.Stopped)
        {
          continue;
        }
        if (co.Owner.IsDestroyed || !co.Owner.gameObject.activeInHierarchy)
        {
          co.Stopped = true;
          continue;
        }
        if (Ready(co, endOfFrame))
        {
          Step(co);
        }
      }
      _running.RemoveAll(c => c.Stopped);
    }

    internal static void Stop(MonoBehaviour owner, IEnumerator routine)
    {
      foreach (Coroutine co in _running)
      {
        if (co.Owner == (object)owner && co.Routine == routine)
        {
          co.Stopped = true;
        }
      }
    }

    internal static void Stop(Coroutine co)
    {
      if (co != null)
      {
        co.Stopped = true;
      }
    }

    internal static void StopAll(MonoBehaviour owner)
    {
      foreach (Coroutine co in _running)
      {
        if (co.Owner == (object)owner)
        {
          co.Stopped = true;
        }
      }
    }

    internal static void Clear()
    {
      foreach (Coroutine co in _running)
      {
        co.Stopped = true;
      }
      _running.Clear();
    }
  }
}
