// Stand-in internals for Unity's life cycle: adding components, Awake/OnEnable/OnDisable/OnDestroy on
// activation changes and destruction, and message methods found by name (private ones too, walking base classes).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  internal static class Lifecycle
  {
    private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> _methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

    /// <summary>Finds a message method on the type or its bases (any visibility), taking no argument or one.</summary>
    private static MethodInfo Find(Type type, string message, int argCount)
    {
      return _methods.GetOrAdd((type, message, argCount), key =>
      {
        for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
        {
          MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .FirstOrDefault(mi => mi.Name == key.Item2 && mi.GetParameters().Length == key.Item3 && !mi.IsGenericMethodDefinition);
          if (m != null)
          {
            return m;
          }
        }
        return null;
      });
    }

    /// <summary>Calls the message method if the object has one (exceptions are logged, as Unity does); false if none.</summary>
    internal static bool Send(Object target, string message, params object[] args)
    {
      MethodInfo method = Find(target.GetType(), message, args.Length);
      if (method == null)
      {
        return false;
      }
      try
      {
        object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        if (result is IEnumerator routine && target is MonoBehaviour mb && message == "Start")
        {
          mb.StartCoroutine(routine);
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
      return true;
    }

    internal static void Guard(Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }

    private static readonly HashSet<(GameObject, Type)> _adding = new HashSet<(GameObject, Type)>();

    internal static Component AddComponent(GameObject go, Type type, bool hydrate)
    {
      if (type == typeof(Transform) || type == typeof(RectTransform))
      {
        return go.transform;
      }
      if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericTypeDefinition)
      {
        Debug.LogError("AddComponent: '" + type.Name + "' is not a concrete component type.");
        return null;
      }
      // Components that require each other: one being added is not added again for the other.
      _adding.Add((go, type));
      try
      {
        foreach (Type required in Hydrator.RequiredComponents(type))
        {
          if (go.FindComponent(required) == null)
          {
            Type concrete = Hydrator.Concrete(required);
            if (concrete != null && !_adding.Contains((go, concrete)))
            {
              AddComponent(go, concrete, hydrate);
            }
          }
        }
      }
      finally
      {
        _adding.Remove((go, type));
      }
      Component c = (Component)Activator.CreateInstance(type, true);
      c.Attach(go);
      go.Components.Add(c);
      if (c is MonoBehaviour mb)
      {
        Engine.Behaviours.Add(mb);
      }
      if (hydrate)
      {
        Hydrator.Hydrate(c);
      }
      if (go.activeInHierarchy && c is MonoBehaviour behaviour)
      {
        Wake(behaviour);
      }
      return c;
    }

    internal static ScriptableObject CreateScriptableObject(Type type, string json)
    {
      ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
      Engine.ScriptableObjects.Add(so);
      if (json != null)
      {
        JsonUtility.FromJsonOverwrite(json, so);
      }
      Hydrator.Hydrate(so);
      Send(so, "Awake");
      Send(so, "OnEnable");
      return so;
    }

    /// <summary>Awake once, then OnEnable if enabled (the object is active).</summary>
    private static void Wake(MonoBehaviour b)
    {
      if (!b.Awoken)
      {
        b.Awoken = true;
        Send(b, "Awake");
      }
      if (b.enabled && !b.IsDestroyed && b.gameObject.activeInHierarchy)
      {
        Send(b, "OnEnable");
      }
    }

    /// <summary>The objects of the subtree that share the root's activation (stopping at inactive children).</summary>
    private static List<GameObject> ActiveSubtree(GameObject root)
    {
      List<GameObject> result = new List<GameObject>();
      Stack<GameObject> stack = new Stack<GameObject>();
      stack.Push(root);
      while (stack.Count > 0)
      {
        GameObject go = stack.Pop();
        result.Add(go);
        for (int i = go.transform.Children.Count - 1; i >= 0; i--)
        {
          GameObject child = go.transform.Children[i].gameObject;
          if (child.activeSelf)
          {
            stack.Push(child);
          }
        }
      }
      return result;
    }

    internal static void ActiveChanged(GameObject root, bool active)
    {
      foreach (GameObject go in ActiveSubtree(root))
      {
        foreach (MonoBehaviour b in go.Components.OfType<MonoBehaviour>().ToList())
        {
          if (b.IsDestroyed)
          {
            continue;
          }
          if (active)
          {
            Wake(b);
          }
          else
          {
            if (b.enabled)
            {
              Send(b, "OnDisable");
            }
            Scheduler.StopAll(b);
          }
        }
      }
    }

    internal static void EnabledChanged(Behaviour behaviour, bool enabled)
    {
      if (behaviour is MonoBehaviour b)
      {
        if (enabled)
        {
          Wake(b);
        }
        else
        {
          Send(b, "OnDisable");
        }
      }
    }

    internal static void Destroy(Object obj)
    {
      if (obj.IsDestroyed)
      {
        return;
      }
      if (obj is GameObject go)
      {
        if (go.activeInHierarchy)
        {
          ActiveChanged(go, false);
        }
        go.transform.Unlink();
        DestroyTree(go);
      }
      else if (obj is Transform)
      {
        Debug.LogError("Destroying the transform component is not allowed.");
      }
      else if (obj is Component c)
      {
        if (c is MonoBehaviour b)
        {
          if (b.isActiveAndEnabled)
          {
            Send(b, "OnDisable");
          }
          EndBehaviour(b);
        }
        c.IsDestroyed = true;
        c.gameObject.Components.Remove(c);
      }
      else
      {
        obj.IsDestroyed = true;
        if (obj is ScriptableObject so)
        {
          Send(so, "OnDisable");
          Send(so, "OnDestroy");
          Engine.ScriptableObjects.Remove(so);
        }
      }
    }

    private static void DestroyTree(GameObject go)
    {
      foreach (Component c in go.Components.ToList())
      {
        if (c is MonoBehaviour b)
        {
          EndBehaviour(b);
        }
        c.IsDestroyed = true;
      }
      go.IsDestroyed = true;
      foreach (Transform child in go.transform.Children.ToList())
      {
        DestroyTree(child.gameObject);
      }
    }

    private static void EndBehaviour(MonoBehaviour b)
    {
      Scheduler.StopAll(b);
      Engine.CancelInvoke(b);
      if (b.Awoken)
      {
        Send(b, "OnDestroy");
      }
    }
  }
}
