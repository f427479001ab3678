using System;
using Newtonsoft.Json;

namespace Brivatec.Sdk.Math
{
    /// <summary>
    /// Writes a FixedPoint as a plain JSON number (raw 98304 as 1.5) and reads any JSON number
    /// back, so data files can hold ordinary numbers. The written decimal is exact, so a value
    /// reads back to the same raw bits.
    /// </summary>
    public sealed class FixedPointJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FixedPoint) || objectType == typeof(FixedPoint?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((FixedPoint)value).ToDecimal());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return objectType == typeof(FixedPoint) ? (object)FixedPoint.Zero : null;

                case JsonToken.Integer:
                    return (FixedPoint)Convert.ToInt64(reader.Value);

                case JsonToken.Float:
                    if (reader.Value is decimal)
                    {
                        return FixedPoint.FromDecimal((decimal)reader.Value);
                    }
                    return FixedPoint.FromDouble(Convert.ToDouble(reader.Value));

                default:
                    throw new JsonSerializationException("Unexpected token " + reader.TokenType + " for FixedPoint at " + reader.Path);
            }
        }
    }
}
