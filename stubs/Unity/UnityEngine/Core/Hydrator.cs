// Stand-in internals for what Unity's prefabs and scenes would supply (there are none): before Awake, every
// serialized field left null gets what Unity would give it — "" for strings, empty data lists, new()
// serializable classes and UnityEvents, the null members of serializable structs, and placeholder objects for
// references to Unity objects (a child carrying the component, an inactive unparented prefab placeholder, a
// blank asset); arrays and lists of Unity objects or serializable classes/structs get ArrayLength such elements.
// Placeholders are lenient: a component or child asked of them is added.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  internal static class Hydrator
  {
    /// <summary>Number of elements put in an array or list of Unity objects or serializable data.</summary>
    internal const int ArrayLength = 8;

    private const int MaxDepth = 4;

    private static readonly Dictionary<string, string> _preferred = new Dictionary<string, string>
    {
      { "TMP_Text", "TextMeshProUGUI" },
      { "Graphic", "Image" },
      { "MaskableGraphic", "Image" },
      { "Selectable", "Button" },
      { "UIBehaviour", "Image" },
      { "Renderer", "MeshRenderer" },
      { "Texture", "Texture2D" },
    };

    private static readonly ConcurrentDictionary<Type, Type> _concrete = new ConcurrentDictionary<Type, Type>();
    private static readonly ConcurrentDictionary<Type, Type[]> _required = new ConcurrentDictionary<Type, Type[]>();

    [ThreadStatic]
    private static List<Type> _chain;

    /// <summary>Fills the null serialized fields of a new component or scriptable object.</summary>
    internal static void Hydrate(Object target)
    {
      List<Type> chain = _chain ?? (_chain = new List<Type>());
      chain.Add(target.GetType());
      try
      {
        Fill(target, (target as Component)?.gameObject, 0);
      }
      finally
      {
        chain.RemoveAt(chain.Count - 1);
      }
    }

    /// <summary>The lenient GetComponent of placeholders: adds a missing component (hydrated).</summary>
    internal static Component AddMissing(GameObject go, Type type)
    {
      if (!typeof(Component).IsAssignableFrom(type))
      {
        return null;
      }
      Type concrete = Concrete(type);
      return concrete == null ? null : Lifecycle.AddComponent(go, concrete, true);
    }

    private static void Fill(object target, GameObject owner, int dataDepth)
    {
      foreach (FieldInfo field in SerializedFields.Fields(target.GetType()))
      {
        if (SerializedFields.IsDataStruct(field.FieldType) && dataDepth < MaxDepth)
        {
          object boxed = field.GetValue(target);
          Fill(boxed, owner, dataDepth + 1);
          field.SetValue(target, boxed);
          continue;
        }
        if (field.FieldType.IsValueType || field.GetValue(target) != null)
        {
          continue;
        }
        if (SerializedFields.IsEngineType(field.DeclaringType) && (typeof(Object).IsAssignableFrom(field.FieldType) || ElementType(field.FieldType) != null && typeof(Object).IsAssignableFrom(ElementType(field.FieldType))))
        {
          continue;
        }
        object value = Make(field.FieldType, field.Name, owner, dataDepth);
        if (value != null)
        {
          field.SetValue(target, value);
        }
      }
    }

    private static Type ElementType(Type t)
    {
      if (t.IsArray)
      {
        return t.GetElementType();
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        return t.GetGenericArguments()[0];
      }
      return null;
    }

    private static object Make(Type t, string name, GameObject owner, int dataDepth)
    {
      if (t == typeof(string))
      {
        return "";
      }
      Type element = ElementType(t);
      if (element != null)
      {
        bool objects = typeof(Object).IsAssignableFrom(element) && _chain.Count <= MaxDepth;
        bool data = (SerializedFields.IsDataClass(element) || SerializedFields.IsDataStruct(element)) && dataDepth < MaxDepth;
        int length = objects || data ? ArrayLength : 0;
        IList list = t.IsArray ? Array.CreateInstance(element, length) : (IList)Activator.CreateInstance(t);
        for (int i = 0; i < length; i++)
        {
          object item = objects ? MakeObject(element, name + i, owner) : MakeData(element, owner, dataDepth);
          if (t.IsArray)
          {
            list[i] = item;
          }
          else
          {
            list.Add(item);
          }
        }
        return list;
      }
      if (typeof(Object).IsAssignableFrom(t))
      {
        return _chain.Count <= MaxDepth ? MakeObject(t, name, owner) : null;
      }
      if (SerializedFields.IsDataClass(t) && dataDepth < MaxDepth)
      {
        return MakeData(t, owner, dataDepth);
      }
      return null;
    }

    /// <summary>A new serializable class or struct (boxed) with its own serialized fields filled.</summary>
    private static object MakeData(Type t, GameObject owner, int dataDepth)
    {
      object data = SerializedFields.New(t);
      Fill(data, owner, dataDepth + 1);
      return data;
    }

    private static bool IsPrefabName(string name)
    {
      return name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
        || name.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0
        || name.IndexOf("Prototype", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static Object MakeObject(Type t, string name, GameObject owner)
    {
      bool asset = owner == null || IsPrefabName(name);
      if (t == typeof(GameObject))
      {
        return Placeholder(name, owner, asset);
      }
      if (typeof(Component).IsAssignableFrom(t))
      {
        if (t == typeof(Transform) || t == typeof(RectTransform))
        {
          return Placeholder(name, owner, asset).transform;
        }
        Type concrete = Concrete(t);
        if (concrete == null)
        {
          return null;
        }
        if (!asset && RequiredComponents(_chain[_chain.Count - 1]).Contains(t))
        {
          return owner.FindComponent(t);
        }
        if (_chain.Contains(concrete))
        {
          return asset ? null : FindInParents(owner, concrete);
        }
        return Lifecycle.AddComponent(Placeholder(name, owner, asset), concrete, true);
      }
      if (typeof(ScriptableObject).IsAssignableFrom(t))
      {
        Type concrete = Concrete(t);
        if (concrete == null || _chain.Contains(concrete))
        {
          return null;
        }
        ScriptableObject so = Lifecycle.CreateScriptableObject(concrete, null);
        so.name = name;
        return so;
      }
      Type assetType = t == typeof(Object) ? null : Concrete(t);
      if (assetType == null)
      {
        return null;
      }
      Object blank = (Object)SerializedFields.New(assetType);
      blank.name = name;
      return blank;
    }

    private static Component FindInParents(GameObject go, Type type)
    {
      for (Transform t = go.transform; t != null; t = t.parent)
      {
        Component found = t.gameObject.FindComponent(type);
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }

    /// <summary>The lenient GetChild of placeholders: adds a placeholder child, as the prefab would hold one.</summary>
    internal static void AddChild(GameObject parent)
    {
      Placeholder("Child" + parent.transform.childCount, parent, false);
    }

    /// <summary>A lenient placeholder: a child of the owner, or an inactive unparented asset (a prefab).</summary>
    private static GameObject Placeholder(string name, GameObject owner, bool asset)
    {
      GameObject go = new GameObject(name, !asset);
      go.Lenient = true;
      if (asset)
      {
        go.IsAsset = true;
        go.SetActiveQuietly(false);
      }
      else
      {
        go.transform.SetParent(owner.transform, false);
      }
      return go;
    }

    /// <summary>The type itself when concrete, else a concrete subclass from the loaded assemblies (null if none).</summary>
    internal static Type Concrete(Type t)
    {
      return _concrete.GetOrAdd(t, type =>
      {
        if (!type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters)
        {
          return type;
        }
        List<Type> candidates = AppDomain.CurrentDomain.GetAssemblies()
          .SelectMany(LoadableTypes)
          .Where(c => c.IsClass && !c.IsAbstract && !c.ContainsGenericParameters && type.IsAssignableFrom(c))
          .OrderBy(c => c.FullName, StringComparer.Ordinal)
          .ToList();
        Type preferred = _preferred.TryGetValue(type.Name, out string name) ? candidates.FirstOrDefault(c => c.Name == name) : null;
        return preferred ?? candidates.FirstOrDefault(c => c.Assembly == type.Assembly) ?? candidates.FirstOrDefault();
      });
    }

    internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException e)
      {
        return e.Types.Where(t => t != null);
      }
    }

    /// <summary>The component types named by [RequireComponent] on the type or its bases.</summary>
    internal static Type[] RequiredComponents(Type type)
    {
      return _required.GetOrAdd(type, t =>
      {
        List<Type> types = new List<Type>();
        foreach (RequireComponent attribute in t.GetCustomAttributes<RequireComponent>(true))
        {
          foreach (Type required in new[] { attribute.m_Type0, attribute.m_Type1 })
          {
            if (required != null && !types.Contains(required))
            {
              types.Add(required);
            }
          }
        }
        return types.ToArray();
      });
    }
  }
}
