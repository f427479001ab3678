// Stands in for Unity's UnityEngine.GameObject: components, active state (OnEnable/OnDisable), layer, tag, scene.
// Every game object's transform is a RectTransform, so "transform as RectTransform" always works.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public sealed class GameObject : Object
  {
    internal readonly List<Component> Components = new List<Component>();
    private bool _activeSelf = true;
    private Transform _transform;

    /// <summary>Scene the object belongs to when it is a root (0: none, i.e. an asset such as a prefab).</summary>
    internal int SceneHandle;

    /// <summary>Made by hydration (or cloned from such): GetComponent adds a missing component instead of returning null.</summary>
    internal bool Lenient;

    /// <summary>Acts as an asset (a prefab placeholder): its clones are active.</summary>
    internal bool IsAsset;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, true)
    {
    }

    internal GameObject(string name, bool inActiveScene)
    {
      this.name = name;
      _transform = new RectTransform();
      _transform.Attach(this);
      Components.Add(_transform);
      if (inActiveScene)
      {
        SceneHandle = SceneManagement.SceneManager.ActiveHandle;
      }
      Engine.GameObjects.Add(this);
    }

    public Transform transform
    {
      get { return _transform; }
    }

    public GameObject gameObject
    {
      get { return this; }
    }

    public int layer { get; set; }

    public string tag { get; set; } = "Untagged";

    public bool CompareTag(string tag)
    {
      return this.tag == tag;
    }

    public SceneManagement.Scene scene
    {
      get { return new SceneManagement.Scene(transform.root.gameObject.SceneHandle); }
    }

    public bool activeSelf
    {
      get { return _activeSelf; }
    }

    public bool activeInHierarchy
    {
      get
      {
        if (IsDestroyed)
        {
          return false;
        }
        Transform parent = _transform.parent;
        return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
      }
    }

    public void SetActive(bool value)
    {
      if (value == _activeSelf)
      {
        return;
      }
      bool before = activeInHierarchy;
      _activeSelf = value;
      bool after = activeInHierarchy;
      if (before != after)
      {
        Lifecycle.ActiveChanged(this, after);
      }
    }

    /// <summary>Sets activeSelf without running OnEnable/OnDisable (building placeholders and clones).</summary>
    internal void SetActiveQuietly(bool value)
    {
      _activeSelf = value;
    }

    public T AddComponent<T>() where T : Component
    {
      return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type componentType)
    {
      return Lifecycle.AddComponent(this, componentType, true);
    }

    public T GetComponent<T>()
    {
      return (T)(object)GetComponent(typeof(T));
    }

    public Component GetComponent(Type type)
    {
      Component found = FindComponent(type);
      return found == null && Lenient ? Hydrator.AddMissing(this, type) : found;
    }

    /// <summary>GetComponent without the placeholders' leniency.</summary>
    internal Component FindComponent(Type type)
    {
      foreach (Component c in Components)
      {
        if (!c.IsDestroyed && type.IsInstanceOfType(c))
        {
          return c;
        }
      }
      return null;
    }

    public T[] GetComponents<T>()
    {
      return Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();
    }

    public T GetComponentInChildren<T>()
    {
      return GetComponentInChildren<T>(false);
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
      T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
      if (found == null && Lenient && (includeInactive || activeInHierarchy))
      {
        found = (T)(object)Hydrator.AddMissing(this, typeof(T));
      }
      return found;
    }

    public T[] GetComponentsInChildren<T>()
    {
      return GetComponentsInChildren<T>(false);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      List<T> results = new List<T>();
      // A prefab asset is kept inactive here only so its behaviours do not run; as in Unity, it is searched as active.
      Collect(this, includeInactive || IsAsset, results);
      return results.ToArray();
    }

    private static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
    {
      if (!includeInactive && !go.activeInHierarchy)
      {
        return;
      }
      results.AddRange(go.GetComponents<T>());
      foreach (Transform child in go.transform.Children.ToList())
      {
        Collect(child.gameObject, includeInactive, results);
      }
    }

    public T GetComponentInParent<T>()
    {
      for (Transform t = transform; t != null; t = t.parent)
      {
        if (t.gameObject.activeInHierarchy)
        {
          T[] found = t.gameObject.GetComponents<T>();
          if (found.Length > 0)
          {
            return found[0];
          }
        }
      }
      return default(T);
    }
  }
}
