// Stand-in internals for Unity's Instantiate: rebuilds the hierarchy with the same components, copies the
// serialized fields (data by value, lists and serializable classes as new copies) and points references into
// the source hierarchy at their clones; then activates the clone (Awake/OnEnable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  internal static class Cloner
  {
    internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
    {
      if (original == null)
      {
        throw new ArgumentException("The Object you want to instantiate is null.");
      }
      if (!(original is GameObject) && !(original is Component))
      {
        return CloneAsset(original);
      }
      GameObject source = original as GameObject ?? ((Component)original).gameObject;
      Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      List<(GameObject, bool)> actives = new List<(GameObject, bool)>();
      GameObject clone = CopyTree(source, map, actives);
      foreach (KeyValuePair<object, object> pair in map)
      {
        if (pair.Key is Component from && !(from is Transform))
        {
          CopyFields(from, pair.Value, map);
        }
      }
      foreach ((GameObject go, bool active) in actives)
      {
        go.SetActiveQuietly(active);
      }
      clone.name = source.name + "(Clone)";
      clone.SetActiveQuietly(false);
      clone.SceneHandle = SceneManagement.SceneManager.ActiveHandle;
      if (parent == null || worldPositionStays)
      {
        clone.transform.position = source.transform.position;
        clone.transform.rotation = source.transform.rotation;
        clone.transform.localScale = source.transform.lossyScale;
        worldPositionStays = true;
      }
      if (parent != null)
      {
        clone.transform.SetParent(parent, worldPositionStays);
      }
      if (position.HasValue)
      {
        clone.transform.position = position.Value;
        clone.transform.rotation = rotation.Value;
      }
      clone.SetActive(source.IsAsset || source.activeSelf);
      return original is GameObject ? clone : (Object)map[original];
    }

    /// <summary>Creates the objects and components (without life-cycle calls), all quietly inactive for now.</summary>
    private static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(GameObject, bool)> actives)
    {
      GameObject go = new GameObject(source.name, false);
      go.SetActiveQuietly(false);
      actives.Add((go, source.activeSelf));
      go.layer = source.layer;
      go.tag = source.tag;
      go.Lenient = source.Lenient;
      map[source] = go;
      map[source.transform] = go.transform;
      CopyTransform(source.transform, go.transform);
      foreach (Component component in source.Components)
      {
        if (component is Transform || component.IsDestroyed)
        {
          continue;
        }
        Component copy = (Component)SerializedFields.New(component.GetType());
        copy.Attach(go);
        go.Components.Add(copy);
        if (copy is Behaviour behaviour)
        {
          behaviour.SetEnabledQuietly(((Behaviour)component).enabled);
        }
        if (copy is MonoBehaviour mb)
        {
          Engine.Behaviours.Add(mb);
        }
        map[component] = copy;
      }
      foreach (Transform child in source.transform.Children)
      {
        if (!child.gameObject.IsDestroyed)
        {
          CopyTree(child.gameObject, map, actives).transform.SetParent(go.transform, false);
        }
      }
      return go;
    }

    private static void CopyTransform(Transform from, Transform to)
    {
      to.localPosition = from.localPosition;
      to.localRotation = from.localRotation;
      to.localScale = from.localScale;
      if (from is RectTransform f && to is RectTransform t)
      {
        t.anchorMin = f.anchorMin;
        t.anchorMax = f.anchorMax;
        t.pivot = f.pivot;
        t.sizeDelta = f.sizeDelta;
      }
    }

    /// <summary>Game types: the serialized fields. The stand-in's own types: all their fields.</summary>
    private static void CopyFields(object from, object to, Dictionary<object, object> map)
    {
      foreach (FieldInfo field in SerializedFields.CopiedFields(from.GetType()))
      {
        field.SetValue(to, CopyValue(field.GetValue(from), map, 0));
      }
    }

    private static object CopyValue(object value, Dictionary<object, object> map, int depth)
    {
      if (value == null || value is string || value.GetType().IsValueType || value is Delegate)
      {
        return value;
      }
      if (value is Object obj)
      {
        return map.TryGetValue(obj, out object mapped) ? mapped : obj;
      }
      Type type = value.GetType();
      if (type.IsArray && type.GetArrayRank() == 1)
      {
        Array source = (Array)value;
        Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
        for (int i = 0; i < source.Length; i++)
        {
          copy.SetValue(CopyValue(source.GetValue(i), map, depth + 1), i);
        }
        return copy;
      }
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
      {
        IList copy = (IList)Activator.CreateInstance(type);
        foreach (object item in (IList)value)
        {
          copy.Add(CopyValue(item, map, depth + 1));
        }
        return copy;
      }
      if (SerializedFields.IsUnityEvent(type))
      {
        return SerializedFields.New(type);
      }
      if (SerializedFields.IsDataClass(type) && depth < 8)
      {
        object copy = SerializedFields.New(type);
        foreach (FieldInfo field in SerializedFields.CopiedFields(type))
        {
          field.SetValue(copy, CopyValue(field.GetValue(value), map, depth + 1));
        }
        return copy;
      }
      return value;
    }

    /// <summary>Clones an asset (scriptable object, sprite, ...): a new instance with the same field values.</summary>
    private static Object CloneAsset(Object original)
    {
      Object copy = (Object)SerializedFields.New(original.GetType());
      CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
      copy.name = original.name + "(Clone)";
      if (copy is ScriptableObject so)
      {
        Engine.ScriptableObjects.Add(so);
        Lifecycle.Send(so, "Awake");
        Lifecycle.Send(so, "OnEnable");
      }
      return copy;
    }
  }
}
