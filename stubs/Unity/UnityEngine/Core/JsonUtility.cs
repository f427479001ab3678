// Stands in for Unity's UnityEngine.JsonUtility with Unity's field rules (public fields and [SerializeField]
// private ones; properties and references to Unity objects are left out). Also fills assets from JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
  public static class JsonUtility
  {
    private sealed class UnityFieldsResolver : DefaultContractResolver
    {
      protected override List<MemberInfo> GetSerializableMembers(Type objectType)
      {
        return SerializedFields.Fields(objectType)
          .Where(f => !IsObjectReference(f.FieldType))
          .Cast<MemberInfo>()
          .ToList();
      }

      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
      {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        property.Readable = true;
        property.Writable = true;
        return property;
      }

      private static bool IsObjectReference(Type t)
      {
        Type element = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t;
        return typeof(Object).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(element);
      }
    }

    private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
    {
      ContractResolver = new UnityFieldsResolver(),
      ObjectCreationHandling = ObjectCreationHandling.Replace,
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
    };

    public static T FromJson<T>(string json)
    {
      return (T)FromJson(json, typeof(T));
    }

    public static object FromJson(string json, Type type)
    {
      if (typeof(Object).IsAssignableFrom(type))
      {
        throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
      }
      return JsonConvert.DeserializeObject(json, type, _settings);
    }

    public static void FromJsonOverwrite(string json, object objectToOverwrite)
    {
      JsonConvert.PopulateObject(json, objectToOverwrite, _settings);
    }

    public static string ToJson(object obj)
    {
      return ToJson(obj, false);
    }

    public static string ToJson(object obj, bool prettyPrint)
    {
      return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
    }
  }
}
