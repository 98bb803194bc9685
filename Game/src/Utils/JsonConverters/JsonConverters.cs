/*
 * Newtonsoft.Json converters for game types. The polymorphic readers for inbox messages, quests
 * and social events load the token, pick a concrete type from a field in it, create that instance
 * and fill it from the same JSON; they are read-only and throw NotSupportedException on write.
 * Inventory items, Pint and vectors are written in compact forms (a string, an integer, a number
 * array) and read back from those forms. LoggedConverter wraps another converter and forwards to
 * it.
 */
using System;
using System.Linq;
using Game.Boosters;
using Game.Components;
using Game.Firebase;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Quests;
using Game.SocialEvents;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Game.SaveData;
using Enum = System.Enum;
using Game.Items;
using Game.Inventories;
using Game.PostProgress;

namespace Game.Utils.JsonConverters
{
    public class InboxMessageConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(InboxMessage);
        }

        /// <summary>
        /// With CanWrite false, Json.NET serializes InboxMessage in its default way and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            InboxMessage message = null;

            JToken jsonValues = JToken.Load(reader);
            // A missing "type" yields null and TryParse fails; any unparsed or unlisted type
            // leaves the result null rather than throwing.
            var typeStr = jsonValues.Value<string>("type");
            if(Enum.TryParse(typeStr, out InboxMessageType type))
            {
                switch(type)
                {
                    // CanConvert matches only the exact InboxMessage type, so ToObject on a
                    // subclass does not re-enter this converter.
                    case InboxMessageType.TunaGift: message = jsonValues.ToObject<TunaInboxMessage>(); break;
                    case InboxMessageType.AlterDataCenter: message = jsonValues.ToObject<DataCenterMessage>(); break;
                }
            }

            return message;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class InventoryItemConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IInventoryItem).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IInventoryItem item = null;

            // An integer token, or a property name (an item as a dictionary key), is also accepted
            // and goes through the same string parser as a string token.
            if(reader.TokenType == JsonToken.String || reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.PropertyName)
            {
                item = InventoryItemParser.FromStr(reader.Value?.ToString());
            }
            // Any other token, such as an object or null, or a string the parser rejects, ends in
            // the exception below.
            if(item == null)
            {
                throw new Exception($"This converter is not for Type:{reader.TokenType} Value:{reader.Value}.");
            }
            return item;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Items are written as one JSON string value, which ReadJson accepts as a String
            // token.
            writer.WriteValue(InventoryItemParser.ToStr((IInventoryItem)value));
        }
    }

    /// <summary>
    /// Forwards every member to the wrapped converter, which the constructor requires to be
    /// non-null.
    /// </summary>
    public class LoggedConverter : JsonConverter
    {
        private readonly JsonConverter innerConverter;

        public LoggedConverter(JsonConverter innerConverter)
        {
            this.innerConverter = innerConverter ?? throw new ArgumentNullException(nameof(innerConverter));
        }

        public override bool CanRead => this.innerConverter.CanRead;

        public override bool CanWrite => this.innerConverter.CanWrite;

        public override bool CanConvert(Type objectType) => this.innerConverter.CanConvert(objectType);


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return this.innerConverter.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch
            {
                // The bare throw rethrows the inner converter's exception unchanged and keeps its
                // stack trace.
                throw;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => this.innerConverter.WriteJson(writer, value, serializer);
    }

    public class PintConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Pint);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken jv = JToken.Load(reader);
            // The explicit JToken-to-int cast reads the token as an integer, the same form
            // WriteJson writes.
            return new Pint((int)jv);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vp = (Pint)value;
            int ip = vp.Get();
            // The wrapped value is written as a plain JSON integer taken from Get().
            writer.WriteValue(vp.Get());
        }
    }

    public class PostProgressStateEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // An empty string maps to None; any other value goes to StringEnumConverter's normal
            // name lookup.
            if (string.IsNullOrEmpty(reader.Value.ToString())) return PostProgressState.None;

            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }

    public class QuestConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (typeof(Quest).IsAssignableFrom(objectType));
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Quest newQuest = null;

            JToken jsonValues = JToken.Load(reader);
            if (jsonValues.Type == JTokenType.Object)
            {
                // Both ids are needed for the factory to build the quest before its other fields
                // can be filled.
                var questId = jsonValues["QuestId"].Value<string>();
                var characterId = jsonValues["CharacterId"].Value<string>();

                var questManager = GameApplication.Instance.World.GetGlobalComponent<QuestManager>();
                // The QuestManager must already be among the world's global components, and its
                // factory must be a QuestFactory; otherwise, or for a non-object token, null is
                // returned.
                if (questManager.QuestFactory.Value is QuestFactory questFactory)
                {
                    newQuest = questFactory.CreateInstance(characterId, questId);

                    //Now we can use the default JSON reader
                    if(newQuest != null)
                    {
                        // Populate copies the remaining JSON properties onto the factory-made
                        // instance, so the concrete type comes from the factory, not the JSON.
                        jsonValues.Populate(newQuest);
                    }
                }
            }

            return newQuest;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class SocialEventConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (typeof(SocialEvent).IsAssignableFrom(objectType));
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            SocialEvent newSocialEvent = null;

            // Loading the token first lets the type field be read before any instance exists.
            JToken jsonValues = JToken.Load(reader);
            if (jsonValues.Type == JTokenType.Object)
            {
                // The null-conditional turns a missing "Type" field into null, and both null and
                // empty return null.
                var socialEventType = jsonValues["Type"]?.Value<string>();
                if (!string.IsNullOrEmpty(socialEventType))
                {
                    // SEMComponent picks and creates the concrete SocialEvent for the type name; a
                    // null result is returned as it is.
                    newSocialEvent = GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().TryToInstantiate(socialEventType);
                    if (newSocialEvent != null)
                    {
                        jsonValues.Populate(newSocialEvent);
                    }
                }
            }

            return newSocialEvent;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class Vector2Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector = (Vector2)value;

            // Written as [x, y], with each number going through the serializer so its float
            // settings apply.
            writer.WriteStartArray();
            serializer.Serialize(writer, vector.X);
            serializer.Serialize(writer, vector.Y);
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JToken.Load consumes the whole value, so the reader has moved past it even when null
            // is returned.
            JToken jv = JToken.Load(reader);
            if (jv.Type == JTokenType.Array)
            {
                var jArray = (JArray)jv;
                // Every element must be a Float token, so [1, 2] with integer tokens, or any other
                // shape, returns null.
                if (jArray.Count == 2 && jArray.All(token => token.Type == JTokenType.Float))
                {
                    return new Vector2(jArray[0].Value<float>(), jArray[1].Value<float>());
                }
            }

            return null;
        }
    }

    public class Vector3Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken jv = JToken.Load(reader);
            if (jv.Type == JTokenType.Array)
            {
                var jArray = (JArray)jv;
                // As for Vector2, exactly three Float tokens are required; [1.0, 2.0, 3] returns
                // null because the last one is an Integer token.
                if (jArray.Count == 3 && jArray.All(token => token.Type == JTokenType.Float))
                {
                    return new Vector3(jArray[0].Value<float>(), jArray[1].Value<float>(), jArray[2].Value<float>());
                }
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector = (Vector3)value;

            // Written as [x, y, z], the form ReadJson accepts.
            writer.WriteStartArray();
            serializer.Serialize(writer, vector.X);
            serializer.Serialize(writer, vector.Y);
            serializer.Serialize(writer, vector.Z);
            writer.WriteEndArray();
        }
    }
}
