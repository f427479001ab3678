using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NewtonsoftSerializer = Newtonsoft.Json.JsonSerializer;

namespace Brivatec.Sdk.Serializers
{
    /// <summary>
    /// UTF-8 JSON through Json.NET. Serialize writes the object's public fields and properties.
    /// SerializeWithType wraps that in a package naming the type:
    /// {"$type":"Pegasus.Model.ConfigList","$value":[ ... ]}
    /// Inside a payload, "$type" appears only where a value's type differs from the declared one
    /// (an interface, a base class or object). FixedPoint values are plain numbers. Type names
    /// are full names resolved through SdkTypeResolver.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        private const string TypeProperty = "$type";
        private const string ValueProperty = "$value";

        private static readonly Encoding s_encoding = new UTF8Encoding(false);

        private readonly NewtonsoftSerializer _serializer;

        public JsonSerializer()
        {
            _serializer = NewtonsoftSerializer.Create(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new SdkSerializationBinder(),
                // A collection created by a constructor is replaced, not appended to, so a model
                // reads back exactly as it was saved.
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DateParseHandling = DateParseHandling.None,
                ContractResolver = new CallbackIgnoringResolver(),
            });
        }

        public byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, s_encoding))
                {
                    _serializer.Serialize(writer, value);
                }
                return stream.ToArray();
            }
        }

        public T Deserialize<T>(byte[] data)
        {
            return (T)Deserialize(data, typeof(T));
        }

        public List<T> DeserializeList<T>(byte[] data)
        {
            return Deserialize<List<T>>(data);
        }

        public byte[] SerializeWithType(object value)
        {
            return Pack(value.GetType(), Serialize(value));
        }

        public T DeserializeWithType<T>(byte[] data)
        {
            using (var reader = CreateReader(data))
            {
                string typeName = null;
                JToken pendingValue = null;

                ReadToken(reader, JsonToken.StartObject);
                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                {
                    var property = (string)reader.Value;
                    reader.Read();

                    if (property == TypeProperty)
                    {
                        typeName = (string)reader.Value;
                    }
                    else if (property == ValueProperty && typeName != null)
                    {
                        return (T)_serializer.Deserialize(reader, ResolveType(typeName));
                    }
                    else if (property == ValueProperty)
                    {
                        // "$value" written before "$type": kept until the type is known.
                        pendingValue = JToken.ReadFrom(reader);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                if (typeName == null || pendingValue == null)
                {
                    throw new SdkSerializerException("Not a typed package: " + TypeProperty + " or " + ValueProperty + " is missing", typeName, null, null);
                }

                return (T)pendingValue.ToObject(ResolveType(typeName), _serializer);
            }
        }

        /// <summary>
        /// Wraps an already serialized payload with its type name; the payload bytes are kept as
        /// they are, so Pack(type, "{}") gives {"$type":"...","$value":{}}.
        /// </summary>
        public byte[] Pack(Type type, byte[] payload)
        {
            var head = s_encoding.GetBytes("{\"" + TypeProperty + "\":" + JsonConvert.ToString(type.FullName) + ",\"" + ValueProperty + "\":");
            var result = new byte[head.Length + payload.Length + 1];
            Buffer.BlockCopy(head, 0, result, 0, head.Length);
            Buffer.BlockCopy(payload, 0, result, head.Length, payload.Length);
            result[result.Length - 1] = (byte)'}';
            return result;
        }

        /// <summary>
        /// The payload of a package made by Pack or SerializeWithType, for Deserialize.
        /// </summary>
        public byte[] ExtractPayload(byte[] data)
        {
            using (var reader = CreateReader(data))
            {
                ReadToken(reader, JsonToken.StartObject);
                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                {
                    var property = (string)reader.Value;
                    reader.Read();

                    if (property == ValueProperty)
                    {
                        return s_encoding.GetBytes(JToken.ReadFrom(reader).ToString(Formatting.None));
                    }

                    reader.Skip();
                }
            }

            throw new SdkSerializerException("Not a typed package: " + ValueProperty + " is missing");
        }

        private object Deserialize(byte[] data, Type type)
        {
            using (var reader = CreateReader(data))
            {
                return _serializer.Deserialize(reader, type);
            }
        }

        /// <summary>
        /// Reads UTF-8, with or without a byte order mark, as hand-written files may have one.
        /// </summary>
        private static JsonTextReader CreateReader(byte[] data)
        {
            var text = new StreamReader(new MemoryStream(data), s_encoding, true);
            return new JsonTextReader(text) { DateParseHandling = DateParseHandling.None };
        }

        private static void ReadToken(JsonReader reader, JsonToken expected)
        {
            if (!reader.Read() || reader.TokenType != expected)
            {
                throw new SdkSerializerException("Not a typed package: expected " + expected + " at " + reader.Path);
            }
        }

        private static Type ResolveType(string typeName)
        {
            var type = SdkTypeResolver.Resolve(typeName) ?? Type.GetType(typeName);
            if (type == null)
            {
                throw new SdkSerializerException("Unknown type " + typeName, typeName, null, null);
            }

            return type;
        }

        /// <summary>
        /// The callbacks a model holds at run time (delegates, and collections of them) are not
        /// data: they are not written, and keep what the constructor gave them when read.
        /// </summary>
        private class CallbackIgnoringResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var type = property.PropertyType;
                if (typeof(Delegate).IsAssignableFrom(type)
                    || (type.IsGenericType && type.GetGenericArguments().Any(a => typeof(Delegate).IsAssignableFrom(a))))
                {
                    property.Ignored = true;
                }
                return property;
            }
        }
    }
}
