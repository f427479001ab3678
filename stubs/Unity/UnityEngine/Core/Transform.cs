// Stands in for Unity's UnityEngine.Transform: the hierarchy (parent, children, sibling order) and
// local/world position, rotation and scale composed through the parents.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    internal readonly List<Transform> Children = new List<Transform>();
    private Transform _parent;
    private Vector3 _localPosition = Vector3.zero;
    private Quaternion _localRotation = Quaternion.identity;
    private Vector3 _localScale = Vector3.one;

    public Vector3 localPosition
    {
      get { return _localPosition; }
      set { _localPosition = value; }
    }

    public Quaternion localRotation
    {
      get { return _localRotation; }
      set { _localRotation = value; }
    }

    public Vector3 localScale
    {
      get { return _localScale; }
      set { _localScale = value; }
    }

    public Vector3 localEulerAngles
    {
      get { return _localRotation.eulerAngles; }
      set { _localRotation = Quaternion.Euler(value); }
    }

    public Vector3 position
    {
      get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
      set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
      get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
      set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
    }

    public Vector3 lossyScale
    {
      get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
    }

    public Vector3 forward
    {
      get { return rotation * Vector3.forward; }
    }

    public Transform parent
    {
      get { return _parent; }
      set { SetParent(value, true); }
    }

    public Transform root
    {
      get
      {
        Transform t = this;
        while (t._parent != null)
        {
          t = t._parent;
        }
        return t;
      }
    }

    public int childCount
    {
      get { return Children.Count; }
    }

    /// <summary>A placeholder (prefab content the stand-in cannot know) gets the child it lacks as a new placeholder.</summary>
    public Transform GetChild(int index)
    {
      while (index >= Children.Count && gameObject.Lenient)
      {
        Hydrator.AddChild(gameObject);
      }
      return Children[index];
    }

    public int GetSiblingIndex()
    {
      return _parent == null ? 0 : _parent.Children.IndexOf(this);
    }

    public void SetSiblingIndex(int index)
    {
      if (_parent == null)
      {
        return;
      }
      _parent.Children.Remove(this);
      _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
    }

    public void SetParent(Transform parent)
    {
      SetParent(parent, true);
    }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
      if (parent == _parent || (parent != null && parent.IsChildOf(this)))
      {
        return;
      }
      Vector3 worldPosition = position;
      Quaternion worldRotation = rotation;
      Vector3 worldScale = lossyScale;
      bool wasActive = gameObject.activeInHierarchy;
      if (_parent != null)
      {
        gameObject.SceneHandle = root.gameObject.SceneHandle;
        _parent.Children.Remove(this);
      }
      _parent = parent;
      if (parent != null)
      {
        parent.Children.Add(this);
      }
      if (worldPositionStays)
      {
        position = worldPosition;
        rotation = worldRotation;
        Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
        _localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
      }
      bool isActive = gameObject.activeInHierarchy;
      if (wasActive != isActive)
      {
        Lifecycle.ActiveChanged(gameObject, isActive);
      }
    }

    /// <summary>Drops the link to the parent without any other effect (the object is being destroyed).</summary>
    internal void Unlink()
    {
      if (_parent != null)
      {
        _parent.Children.Remove(this);
        _parent = null;
      }
    }

    public void DetachChildren()
    {
      foreach (Transform child in Children.ToList())
      {
        child.SetParent(null, true);
      }
    }

    public bool IsChildOf(Transform parent)
    {
      for (Transform t = this; t != null; t = t._parent)
      {
        if (t == parent)
        {
          return true;
        }
      }
      return false;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
      Vector3 inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
      return _parent == null ? inParent : _parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
      Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
      Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
      return new Vector3(Divide(v.x, _localScale.x), Divide(v.y, _localScale.y), Divide(v.z, _localScale.z));
    }

    public Vector3 TransformDirection(Vector3 direction)
    {
      return rotation * direction;
    }

    public void LookAt(Transform target)
    {
      Vector3 direction = target.position - position;
      if (direction != Vector3.zero)
      {
        rotation = Quaternion.LookRotation(direction, Vector3.up);
      }
    }

    public IEnumerator GetEnumerator()
    {
      return Children.ToList().GetEnumerator();
    }

    private static float Divide(float a, float b)
    {
      return b == 0f ? 0f : a / b;
    }
  }
}
