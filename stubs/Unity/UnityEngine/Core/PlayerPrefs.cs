// Stands in for Unity's UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath,
// loaded on first use and written on every change and on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    private sealed class Store
    {
      public Dictionary<string, int> Ints = new Dictionary<string, int>();
      public Dictionary<string, string> Strings = new Dictionary<string, string>();
    }

    private static readonly object _lock = new object();
    private static Store _store;
    private static string _file;

    private static Store Current
    {
      get
      {
        string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        if (_store == null || file != _file)
        {
          _file = file;
          _store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
        }
        return _store;
      }
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
      lock (_lock)
      {
        return Current.Ints.TryGetValue(key, out int value) ? value : defaultValue;
      }
    }

    public static string GetString(string key, string defaultValue = "")
    {
      lock (_lock)
      {
        return Current.Strings.TryGetValue(key, out string value) ? value : defaultValue;
      }
    }

    public static void SetInt(string key, int value)
    {
      lock (_lock)
      {
        DeleteKeyLocked(key);
        Current.Ints[key] = value;
        SaveLocked();
      }
    }

    public static void SetString(string key, string value)
    {
      lock (_lock)
      {
        DeleteKeyLocked(key);
        Current.Strings[key] = value;
        SaveLocked();
      }
    }

    public static bool HasKey(string key)
    {
      lock (_lock)
      {
        Store store = Current;
        return store.Ints.ContainsKey(key) || store.Strings.ContainsKey(key);
      }
    }

    public static void DeleteKey(string key)
    {
      lock (_lock)
      {
        DeleteKeyLocked(key);
        SaveLocked();
      }
    }

    public static void Save()
    {
      lock (_lock)
      {
        SaveLocked();
      }
    }

    /// <summary>Drops the cache, so the next call reads the file again (Engine.Reset).</summary>
    internal static void Reset()
    {
      lock (_lock)
      {
        _store = null;
        _file = null;
      }
    }

    private static void DeleteKeyLocked(string key)
    {
      Store store = Current;
      store.Ints.Remove(key);
      store.Strings.Remove(key);
    }

    private static void SaveLocked()
    {
      File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Current, Formatting.Indented));
    }
  }
}
