// Stand-in internals for Unity's serialization rules: which fields Unity would save in a prefab or asset
// (public or [SerializeField], not static/readonly/[NonSerialized], of a type Unity can serialize).
// Used by hydration, Instantiate and JsonUtility.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  internal static class SerializedFields
  {
    private static readonly ConcurrentDictionary<Type, FieldInfo[]> _serialized = new ConcurrentDictionary<Type, FieldInfo[]>();
    private static readonly ConcurrentDictionary<Type, FieldInfo[]> _all = new ConcurrentDictionary<Type, FieldInfo[]>();
    private static readonly ConcurrentDictionary<Type, FieldInfo[]> _copied = new ConcurrentDictionary<Type, FieldInfo[]>();

    /// <summary>True for the stand-in's own base classes, whose fields are bookkeeping, not data.</summary>
    internal static bool IsCoreBase(Type t)
    {
      return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
        || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);
    }

    internal static bool IsEngineType(Type t)
    {
      return t.Assembly == typeof(Object).Assembly;
    }

    /// <summary>The fields Unity serializes, walking base classes (private ones included).</summary>
    internal static FieldInfo[] Fields(Type type)
    {
      return _serialized.GetOrAdd(type, t => AllFields(t).Where(IsSerialized).ToArray());
    }

    /// <summary>The fields Instantiate copies: the serialized ones, and all fields the stand-in's own types declare
    /// (they stand for Unity's native data).</summary>
    internal static FieldInfo[] CopiedFields(Type type)
    {
      return _copied.GetOrAdd(type, t => AllFields(t).Where(f => IsEngineType(f.DeclaringType) || IsSerialized(f)).ToArray());
    }

    /// <summary>Every instance field below the stand-in's core base classes.</summary>
    internal static FieldInfo[] AllFields(Type type)
    {
      return _all.GetOrAdd(type, t =>
      {
        List<FieldInfo> fields = new List<FieldInfo>();
        for (Type current = t; current != null && !IsCoreBase(current); current = current.BaseType)
        {
          fields.AddRange(current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }
        return fields.ToArray();
      });
    }

    private static bool IsSerialized(FieldInfo f)
    {
      if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
      {
        return false;
      }
      bool marked = f.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField" || a.AttributeType.Name == "SerializeReference");
      return (f.IsPublic || marked) && IsSerializableType(f.FieldType);
    }

    internal static bool IsSerializableType(Type t)
    {
      if (t.IsArray)
      {
        return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        return IsElementType(t.GetGenericArguments()[0]);
      }
      return IsElementType(t);
    }

    private static bool IsElementType(Type t)
    {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
      {
        return true;
      }
      if (t.IsArray || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
      {
        return false;
      }
      if (t.IsValueType && IsEngineType(t))
      {
        return true;
      }
      return IsDataClass(t) || (t.IsValueType && IsMarkedSerializable(t) && !IsSystem(t));
    }

    /// <summary>A class Unity serializes by value: [Serializable] (outside System), a UnityEvent, or AnimationCurve.</summary>
    internal static bool IsDataClass(Type t)
    {
      if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t == typeof(string))
      {
        return false;
      }
      return (IsMarkedSerializable(t) && !IsSystem(t)) || IsUnityEvent(t) || t == typeof(AnimationCurve);
    }

    /// <summary>A struct of the game's Unity serializes by value: [Serializable], not an engine or System type.</summary>
    internal static bool IsDataStruct(Type t)
    {
      return t.IsValueType && !t.IsPrimitive && !t.IsEnum && IsMarkedSerializable(t) && !IsEngineType(t) && !IsSystem(t);
    }

    internal static bool IsUnityEvent(Type t)
    {
      return typeof(Events.UnityEventBase).IsAssignableFrom(t);
    }

    private static bool IsMarkedSerializable(Type t)
    {
      return t.IsDefined(typeof(SerializableAttribute), false);
    }

    private static bool IsSystem(Type t)
    {
      return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
    }

    /// <summary>Creates an instance through its parameterless constructor (any visibility), else uninitialized.</summary>
    internal static object New(Type t)
    {
      try
      {
        return Activator.CreateInstance(t, true);
      }
      catch (MissingMethodException)
      {
        return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
      }
    }
  }
}
