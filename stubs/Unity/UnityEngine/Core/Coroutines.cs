// Stands in for Unity's coroutine types: YieldInstruction, Coroutine, WaitForSeconds (scaled time),
// WaitForSecondsRealtime, WaitUntil, WaitForEndOfFrame and CustomYieldInstruction.
using System;
using System.Collections;

namespace UnityEngine
{
  public class YieldInstruction
  {
  }

  /// <summary>A running coroutine; yielding it waits until it ends. Nested IEnumerators run on its stack.</summary>
  public sealed class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour Owner;
    internal readonly IEnumerator Routine;
    internal readonly System.Collections.Generic.Stack<IEnumerator> Stack = new System.Collections.Generic.Stack<IEnumerator>();
    internal bool Stopped;
    internal object Wait;
    internal int WaitFrame;
    internal float ResumeAt;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      Owner = owner;
      Routine = routine;
      Stack.Push(routine);
    }
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float Seconds;

    public WaitForSeconds(float seconds)
    {
      Seconds = seconds;
    }
  }

  /// <summary>Resumes the coroutine in the same frame, after LateUpdate.</summary>
  public sealed class WaitForEndOfFrame : YieldInstruction
  {
  }

  public abstract class CustomYieldInstruction : IEnumerator
  {
    public abstract bool keepWaiting { get; }

    public object Current
    {
      get { return null; }
    }

    public bool MoveNext()
    {
      return keepWaiting;
    }

    public virtual void Reset()
    {
    }
  }

  /// <summary>Waits unscaled time; the stand-in counts it in frames of unscaled time (Time.unscaledTime).</summary>
  public class WaitForSecondsRealtime : CustomYieldInstruction
  {
    private float _until = -1f;

    public WaitForSecondsRealtime(float time)
    {
      waitTime = time;
    }

    public float waitTime { get; set; }

    public override bool keepWaiting
    {
      get
      {
        if (_until < 0f)
        {
          _until = Time.unscaledTime + waitTime;
        }
        bool wait = Time.unscaledTime < _until;
        if (!wait)
        {
          _until = -1f;
        }
        return wait;
      }
    }

    public override void Reset()
    {
      _until = -1f;
    }
  }

  public sealed class WaitUntil : CustomYieldInstruction
  {
    private readonly Func<bool> _predicate;

    public WaitUntil(Func<bool> predicate)
    {
      _predicate = predicate;
    }

    public override bool keepWaiting
    {
      get { return !_predicate(); }
    }
  }
}
