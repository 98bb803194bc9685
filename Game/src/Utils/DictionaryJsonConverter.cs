/*
 * Converts generic dictionaries between JSON objects and Dictionary instances with
 * Newtonsoft.Json. Reading builds a Dictionary of the declared key and value types, deserializing
 * each property name as a key and the token after it as the value. Writing emits every key as a
 * property name and writes each value directly, writing Pint values through Get().
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils
{
    public class DictionaryJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType && (objectType.GetGenericTypeDefinition() == typeof(IDictionary<,>) || objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Types that CanConvert rejects fail here before any token is read.
            if (!CanConvert(objectType)) throw new Exception($"This converter is not for { objectType}.");
            // Any token other than an object start, such as a JSON null, yields null.
            if (reader.TokenType == JsonToken.StartObject)
            {
                Type keyType = objectType.GetGenericArguments()[0];
                Type valueType = objectType.GetGenericArguments()[1];

                // A concrete Dictionary is built even when IDictionary was requested, so both
                // accepted shapes receive a usable instance.
                Type resultType = typeof(Dictionary<,>).MakeGenericType(new Type[2] { keyType, valueType });
                IDictionary resultDict = (IDictionary)Activator.CreateInstance(resultType);

                // Each pass starts on a PropertyName token. The key is deserialized from it, then
                // Read moves to the value token. A repeated key makes Add throw.
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    object propertyName = serializer.Deserialize(reader, keyType);
                    reader.Read();
                    object value = serializer.Deserialize(reader, valueType);
                    resultDict.Add(propertyName, value);
                }
                return resultDict;
            }
            else
                return null;
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            IDictionary dictValue = (IDictionary)value;

            writer.WriteStartObject();

            foreach (object key in dictValue.Keys)
            {
                // The key goes through JToken and is read back as a string, so an int key 5
                // becomes the property name "5".
                string propertyName = JToken.FromObject(key).Value<string>();
                writer.WritePropertyName(propertyName);
                if (dictValue[key] is Pint pint)
                {
                    writer.WriteValue(pint.Get());
                }
                else
                {
                    writer.WriteValue(dictValue[key]);
                }
            }

            writer.WriteEndObject();
        }
    }
}
