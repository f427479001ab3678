// Stands in for Unity's UnityEngine.MonoBehaviour: coroutines, InvokeRepeating by method name.
// The life-cycle messages (Awake, OnEnable, Start, Update, ...) are sent by Lifecycle and Engine.Frame.
using System.Collections;

namespace UnityEngine
{
  public class MonoBehaviour : Behaviour
  {
    internal bool Awoken;
    internal bool Started;

    /// <summary>Starts a coroutine owned by this behaviour; it runs to its first yield at once.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
      if (!gameObject.activeInHierarchy || IsDestroyed)
      {
        Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
        return null;
      }
      return Scheduler.Start(this, routine);
    }

    public void StopCoroutine(IEnumerator routine)
    {
      Scheduler.Stop(this, routine);
    }

    public void StopCoroutine(Coroutine routine)
    {
      Scheduler.Stop(routine);
    }

    /// <summary>Unity stops only coroutines started by name; the game starts none by name, so this stops nothing.</summary>
    public void StopCoroutine(string methodName)
    {
    }

    public void StopAllCoroutines()
    {
      Scheduler.StopAll(this);
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
      Engine.AddInvoke(this, methodName, time, repeatRate);
    }
  }
}
