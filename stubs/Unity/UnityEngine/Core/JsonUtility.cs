// Stands in for Unity's UnityEngine.JsonUtility reading JSON, with Unity's field rules (public fields and
// [SerializeField] private ones; properties are left out). Also fills assets from JSON. A JSON string in a
// field of a Unity object type (or in a list/array of them) names a Resources path, loaded with
// Resources.Load(path, fieldType), as an asset file names the assets it refers to.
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
          .Cast<MemberInfo>()
          .ToList();
      }

      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
      {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        property.Readable = true;
        property.Writable = true;
        Type type = ((FieldInfo)member).FieldType;
        if (IsObjectReference(type))
        {
          if (typeof(Object).IsAssignableFrom(type))
          {
            property.Converter = ResourcePathConverter.Instance;
          }
          else
          {
            property.ItemConverter = ResourcePathConverter.Instance;
          }
        }
        return property;
      }

      private static bool IsObjectReference(Type t)
      {
        Type element = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t;
        return typeof(Object).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(element);
      }
    }

    /// <summary>Reads a Resources path (a JSON string) as the asset it names; null stays null.</summary>
    private sealed class ResourcePathConverter : JsonConverter
    {
      internal static readonly ResourcePathConverter Instance = new ResourcePathConverter();

      public override bool CanConvert(Type objectType)
      {
        return typeof(Object).IsAssignableFrom(objectType);
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        if (reader.TokenType == JsonToken.String)
        {
          return Resources.Load((string)reader.Value, objectType);
        }
        reader.Skip();
        return null;
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        throw new NotSupportedException();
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
  }
}
