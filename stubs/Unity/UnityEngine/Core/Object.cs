// Stands in for Unity's UnityEngine.Object: names, "fake null" for destroyed objects,
// Destroy (end of frame), Instantiate (clones a hierarchy), DontDestroyOnLoad and FindObject(s)OfType.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
  public class Object
  {
    private static int _lastId;
    private readonly int _instanceId = Interlocked.Increment(ref _lastId);
    private string _name = "";

    /// <summary>True once the object is destroyed: it then compares equal to null.</summary>
    internal bool IsDestroyed;

    /// <summary>True while a Destroy is queued for the end of the frame.</summary>
    internal bool DestroyQueued;

    public virtual string name
    {
      get { return _name; }
      set { _name = value; }
    }

    public override string ToString()
    {
      return name + " (" + GetType().FullName + ")";
    }

    /// <summary>As ==: a destroyed object equals null and any other destroyed object.</summary>
    public override bool Equals(object other)
    {
      if (other != null && !(other is Object))
      {
        return false;
      }
      return this == (Object)other;
    }

    public override int GetHashCode()
    {
      return _instanceId;
    }

    private static bool IsNull(Object o)
    {
      return (object)o == null || o.IsDestroyed;
    }

    public static bool operator ==(Object a, Object b)
    {
      bool aNull = IsNull(a), bNull = IsNull(b);
      if (aNull || bNull)
      {
        return aNull && bNull;
      }
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b)
    {
      return !(a == b);
    }

    public static implicit operator bool(Object o)
    {
      return !IsNull(o);
    }

    public static void Destroy(Object obj)
    {
      Destroy(obj, 0f);
    }

    /// <summary>Destroys the object at the end of the frame, or after t seconds of scaled time.</summary>
    public static void Destroy(Object obj, float t)
    {
      if (IsNull(obj))
      {
        return;
      }
      if (t > 0f)
      {
        Engine.After(t, () => Destroy(obj));
        return;
      }
      if (!obj.DestroyQueued)
      {
        obj.DestroyQueued = true;
        Engine.QueueDestroy(obj);
      }
    }

    public static void DontDestroyOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      if (go != null)
      {
        go.transform.root.gameObject.SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
      }
    }

    public static T Instantiate<T>(T original) where T : Object
    {
      return (T)Cloner.Clone(original, null, false, null, null);
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
      return (T)Cloner.Clone(original, parent, false, null, null);
    }

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
      return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
      return (T)Cloner.Clone(original, null, false, position, rotation);
    }


    public static T FindObjectOfType<T>() where T : Object
    {
      return (T)FindObjectOfType(typeof(T));
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
      return (T[])FindObjectsOfType(typeof(T));
    }

    public static Object FindObjectOfType(Type type)
    {
      return FindAll(type).FirstOrDefault();
    }

    /// <summary>Returns an array of the asked element type (so "as T[]" works), like Unity.</summary>
    public static Object[] FindObjectsOfType(Type type)
    {
      List<Object> found = FindAll(type).ToList();
      Array result = Array.CreateInstance(type, found.Count);
      for (int i = 0; i < found.Count; i++)
      {
        result.SetValue(found[i], i);
      }
      return (Object[])result;
    }

    /// <summary>Live objects of the type: components on active game objects, active game objects, scriptable objects.</summary>
    private static IEnumerable<Object> FindAll(Type type)
    {
      foreach (GameObject go in Engine.GameObjects.ToList())
      {
        if (go.IsDestroyed || !go.activeInHierarchy)
        {
          continue;
        }
        if (type.IsInstanceOfType(go))
        {
          yield return go;
        }
        foreach (Component c in go.Components.ToList())
        {
          if (!c.IsDestroyed && type.IsInstanceOfType(c))
          {
            yield return c;
          }
        }
      }
      if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
      {
        foreach (ScriptableObject so in Engine.ScriptableObjects.ToList())
        {
          if (!so.IsDestroyed && type.IsInstanceOfType(so))
          {
            yield return so;
          }
        }
      }
    }
  }
}
