/*
 * Serializes DateTimeOffset values as whole Unix seconds and reads them back from any JSON token
 * that converts to a long. Fractions of a second are dropped, and values that are read back carry
 * a zero offset.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Utils.JsonConverters
{
    public class DateTimeOffsetJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTimeOffset);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var offset = (DateTimeOffset)value;
            writer.WriteValue(offset.ToUnixTimeSeconds());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return DateTimeOffset.FromUnixTimeSeconds(token.Value<long>());
        }
    }
}
