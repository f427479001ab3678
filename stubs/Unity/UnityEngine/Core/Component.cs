// Stands in for Unity's UnityEngine.Component and UnityEngine.Behaviour (enabled, with OnEnable/OnDisable).

namespace UnityEngine
{
  public class Component : Object
  {
    private GameObject _gameObject;

    internal void Attach(GameObject go)
    {
      _gameObject = go;
    }

    public GameObject gameObject
    {
      get { return _gameObject; }
    }

    public Transform transform
    {
      get { return _gameObject.transform; }
    }

    public override string name
    {
      get { return _gameObject != null ? _gameObject.name : base.name; }
      set { _gameObject.name = value; }
    }

    public T GetComponent<T>()
    {
      return _gameObject.GetComponent<T>();
    }

    public T[] GetComponents<T>()
    {
      return _gameObject.GetComponents<T>();
    }

    public T GetComponentInChildren<T>()
    {
      return _gameObject.GetComponentInChildren<T>();
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
      return _gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public T[] GetComponentsInChildren<T>()
    {
      return _gameObject.GetComponentsInChildren<T>();
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      return _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public T GetComponentInParent<T>()
    {
      return _gameObject.GetComponentInParent<T>();
    }

  }

  public class Behaviour : Component
  {
    private bool _enabled = true;

    public bool enabled
    {
      get { return _enabled; }
      set
      {
        if (value == _enabled)
        {
          return;
        }
        _enabled = value;
        if (!IsDestroyed && gameObject != null && gameObject.activeInHierarchy)
        {
          Lifecycle.EnabledChanged(this, value);
        }
      }
    }

    /// <summary>Sets the flag without running OnEnable/OnDisable (used while cloning).</summary>
    internal void SetEnabledQuietly(bool value)
    {
      _enabled = value;
    }

    public bool isActiveAndEnabled
    {
      get { return _enabled && !IsDestroyed && gameObject != null && gameObject.activeInHierarchy; }
    }
  }
}
