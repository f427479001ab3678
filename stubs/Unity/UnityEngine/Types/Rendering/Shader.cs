// Stands in for Unity's Shader: a named shader asset, property ids, and the global shader properties
// (kept as data; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
  public sealed class Shader : Object
  {
    private static readonly object s_lock = new object();
    private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
    private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
    private static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();

    /// <summary>The shader of that name; one is made up for a name not seen before, so Find never returns null.</summary>
    public static Shader Find(string name)
    {
      lock (s_lock)
      {
        if (!s_shaders.TryGetValue(name ?? "", out Shader shader))
        {
          shader = new Shader { name = name ?? "" };
          s_shaders[shader.name] = shader;
        }
        return shader;
      }
    }

    /// <summary>A number for a property name, the same for the same name during a run.</summary>
    public static int PropertyToID(string name)
    {
      lock (s_lock)
      {
        if (!s_ids.TryGetValue(name ?? "", out int id))
        {
          id = s_ids.Count + 1;
          s_ids[name ?? ""] = id;
        }
        return id;
      }
    }

    private static void SetGlobal(int nameID, object value)
    {
      lock (s_lock)
      {
        s_globals[nameID] = value;
      }
    }

    private static T GetGlobal<T>(int nameID)
    {
      lock (s_lock)
      {
        return s_globals.TryGetValue(nameID, out object value) && value is T t ? t : default(T);
      }
    }

    public static void SetGlobalFloat(string name, float value) { SetGlobal(PropertyToID(name), value); }
    public static void SetGlobalFloat(int nameID, float value) { SetGlobal(nameID, value); }
    public static void SetGlobalColor(string name, Color value) { SetGlobal(PropertyToID(name), value); }
    public static void SetGlobalVector(string name, Vector4 value) { SetGlobal(PropertyToID(name), value); }
    public static void SetGlobalTexture(int nameID, Texture value) { SetGlobal(nameID, value); }
    public static Texture GetGlobalTexture(int nameID) { return GetGlobal<Texture>(nameID); }
  }
}
