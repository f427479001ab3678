// Stands in for Unity's UnityEngine.ScriptableObject: CreateInstance fills the serialized fields (hydration)
// and sends Awake and OnEnable like Unity.
using System;

namespace UnityEngine
{
  public class ScriptableObject : Object
  {
    public static T CreateInstance<T>() where T : ScriptableObject
    {
      return (T)CreateInstance(typeof(T));
    }

    public static ScriptableObject CreateInstance(Type type)
    {
      return Lifecycle.CreateScriptableObject(type, null);
    }
  }
}
