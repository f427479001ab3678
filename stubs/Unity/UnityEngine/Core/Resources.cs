// Stands in for Unity's UnityEngine.Resources. There are no asset files: a ScriptableObject is created and
// filled from "<Root>/<path>.json" when that file exists; a GameObject is a blank prefab named after the path,
// carrying the game's MonoBehaviour of that name if there is one; anything else is a blank placeholder.
// Never null; the same path and type give the same asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
  public static class Resources
  {
    private static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();

    /// <summary>The folder holding the JSON assets: "Resources" beside the program.</summary>
    private static string Root { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");

    public static T Load<T>(string path) where T : Object
    {
      return (T)Load(path, typeof(T));
    }

    public static Object Load(string path)
    {
      return Load(path, typeof(Object));
    }

    public static Object Load(string path, Type systemTypeInstance)
    {
      if (_cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
      {
        return cached;
      }
      Object asset = Create(path, systemTypeInstance);
      _cache[(path, systemTypeInstance)] = asset;
      return asset;
    }

    public static AsyncOperation UnloadUnusedAssets()
    {
      AsyncOperation operation = new AsyncOperation();
      operation.Complete();
      return operation;
    }

    internal static void ClearCache()
    {
      _cache.Clear();
    }

    private static Object Create(string path, Type type)
    {
      string name = path.Split('/').Last();
      if (type == typeof(Object))
      {
        Type named = FindType(name, typeof(ScriptableObject)) ?? FindType(name, typeof(MonoBehaviour));
        type = named != null && typeof(ScriptableObject).IsAssignableFrom(named) ? named : typeof(GameObject);
      }
      if (typeof(ScriptableObject).IsAssignableFrom(type))
      {
        string file = Path.Combine(Root, path + ".json");
        ScriptableObject so = Lifecycle.CreateScriptableObject(Hydrator.Concrete(type), File.Exists(file) ? File.ReadAllText(file) : null);
        so.name = name;
        return so;
      }
      if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
      {
        GameObject prefab = new GameObject(name, false);
        prefab.SetActiveQuietly(false);
        prefab.IsAsset = true;
        prefab.Lenient = true;
        Type behaviour = FindType(name, typeof(MonoBehaviour));
        if (behaviour != null)
        {
          Lifecycle.AddComponent(prefab, behaviour, true);
        }
        return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
      }
      Object blank = (Object)SerializedFields.New(Hydrator.Concrete(type) ?? type);
      blank.name = name;
      return blank;
    }

    /// <summary>A concrete type of the given base named exactly so, from the loaded assemblies.</summary>
    private static Type FindType(string name, Type baseType)
    {
      return AppDomain.CurrentDomain.GetAssemblies()
        .SelectMany(Hydrator.LoadableTypes)
        .FirstOrDefault(t => t.Name == name && !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t));
    }
  }
}
