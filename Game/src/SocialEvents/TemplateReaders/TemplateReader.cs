/*
 * Fills template-driven objects from event template JSON by reflection. Populate walks an object's
 * public properties. For each one carrying an SEMTemplateAttribute, it picks the container (the
 * ParentName child or the whole token) and has GetValue resolve the path via GetPropName and
 * convert it. GetValue dispatches on the attribute's kind to a typed getter, and list and custom
 * kinds go through GetGeneric, which closes the matching generic getter over ListItemType. Typed
 * getters accept a node only when its type field names the expected kind; otherwise they return 0,
 * null, an empty list or a default TimeSpan.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Game.SocialEvents.TemplateReaders
{
    public class TemplateReader
    {
        [Obsolete]
        public JToken JToken { get; }
    
        public TemplateReader(JToken jToken)
        {
            this.JToken = jToken;
        }

        /// <summary>
        /// Only the first SEMTemplateAttribute on a property is used; properties without one are
        /// left untouched.
        /// </summary>
        public static void Populate(JToken jToken, object obj)
        {
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();

            foreach (System.Reflection.PropertyInfo p in properties)
            {
                SEMTemplateAttribute attr = p.GetCustomAttributes(true).OfType<SEMTemplateAttribute>().FirstOrDefault();
                
                if (attr != null)
                {
                    // When the parent child is missing, the attribute is looked up in the whole
                    // token instead.
                    var container = jToken[attr.ParentName] ?? jToken;
                    
                    if (p.CanWrite)
                    {
                        p.SetValue(obj, GetValue(attr, container));
                    }
                    else
                    {
                        p.DeclaringType.GetProperty(p.Name).SetValue(obj, GetValue(attr, container));
                    }
                }
            }
        }

        /// <summary>
        /// Expects a node like {"type": "range", "value": 7} and returns 7. GetFloat reads the same
        /// range shape.
        /// </summary>
        public static int GetInt(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "range") is JToken value)
            {
                return value.Value<int>("value");
            }

            return 0;
        }

        public static float GetFloat(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "range") is JToken value)
            {
                return value.Value<float>("value");
            }

            return 0.0f;
        }

        public static MultilingualString GetText(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "text") is JToken value)
            {
                return new MultilingualString(value["value"] as JObject);
            }

            return null;
        }

        /// <summary>
        /// Expects value to be an object holding a text_plain string, so the string sits one level
        /// deeper than in the range kinds.
        /// </summary>
        public static string GetPlainText(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "text_plain") is JToken value)
            {
                return value["value"].Value<string>("text_plain");
            }

            return null;
        }
        
        /// <summary>
        /// value.time is read as hours, minutes and seconds, so [1, 30, 0] becomes 01:30:00. Fewer
        /// than three entries throws.
        /// </summary>
        public static System.TimeSpan GetTime(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "time") is JToken value)
            {
                System.Collections.Generic.List<int> timeValues = value["value"]["time"].Select(x => x.Value<int>()).ToList();
                return new System.TimeSpan(timeValues[0], timeValues[1], timeValues[2]);
            }
            
            return default(System.TimeSpan);
        }
        
        /// <summary>
        /// value.duration is a count of seconds, so 90 becomes 00:01:30.
        /// </summary>
        public static System.TimeSpan GetDuration(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "duration") is JToken value)
            {
                System.Int32 timeValue = value["value"].Value<int>("duration");
                return System.TimeSpan.FromSeconds(timeValue);
            }

            return default(System.TimeSpan);
        }

        public static int GetCounter(string propName, JToken jToken)
        {
            if (TryGet(propName, jToken, "counter") is JToken value)
            {
                return value.Value<int>("value");
            }

            return 0;
        }

        /// <summary>
        /// Hands the node's value to the item's ParseFromSEM and returns default when it reports
        /// failure.
        /// </summary>
        public static T GetSingleList<T>(string propName, JToken jToken) where T : ISEMTemplateReadable, new()
        {
            if (TryGet(propName, jToken, "list_single") is JToken value)
            {
                var obj = new T();
                if (obj.ParseFromSEM(value["value"]))
                {
                    return obj;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Each element of value is parsed separately and failures are skipped, so the list may be
        /// shorter than the JSON array.
        /// </summary>
        public static System.Collections.Generic.List<T> GetMultiList<T>(string propName, JToken jToken) where T : ISEMTemplateReadable, new()
        {
            var results = new System.Collections.Generic.List<T>();

            if (TryGet(propName, jToken, "list_multi") is JToken token)
            {
                foreach (JToken item in token["value"])
                {
                    var obj = new T();
                    if (obj.ParseFromSEM(item))
                    {
                        results.Add(obj);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Works like GetMultiList but accepts the list_append type tag.
        /// </summary>
        public static System.Collections.Generic.List<T> GetAppendList<T>(string propName, JToken jToken) where T : ISEMTemplateReadable, new()
        {
            var results = new System.Collections.Generic.List<T>();

            if (TryGet(propName, jToken, "list_append") is JToken token)
            {
                foreach (JToken item in token["value"])
                {
                    var obj = new T();
                    if (obj.ParseFromSEM(item))
                    {
                        results.Add(obj);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Looks the getter up by name among TemplateReader's public methods and closes it over
        /// typ. typ must satisfy the ISEMTemplateReadable and new() constraints or
        /// MakeGenericMethod throws, so attributes of list and custom kinds need ListItemType set.
        /// </summary>
        public static object GetGeneric(string propName, JToken jToken, System.Type typ, string methodName)
        {
            System.Reflection.MethodInfo method = typeof(TemplateReader).GetMethod(methodName);
            System.Reflection.MethodInfo reflectedMethodInfo = method.MakeGenericMethod(typ);

            return reflectedMethodInfo.Invoke(null, new object[] { propName, jToken });
        }

        /// <summary>
        /// Unlike the other getters, skips the type-tag check and passes the whole node found at
        /// the path to ParseFromSEM. A missing path or a failed parse gives default.
        /// </summary>
        public static T GetCustom<T>(string propName, JToken jToken) where T : ISEMTemplateReadable, new()
        {
            T result = default(T);
            
            if (jToken.SelectToken(propName) is JToken value)
            {
                result = new T();
                
                if (!result.ParseFromSEM(value))
                {
                    result = default(T);
                }
            }

            return result;
        }

        /// <summary>
        /// Results go straight into PropertyInfo.SetValue, so each kind's return type must match
        /// the tagged property's type, e.g. Integer for int and Duration for TimeSpan.
        /// </summary>
        public static object GetValue(SEMTemplateAttribute attr, JToken jToken)
        {
            // not expected "" prop name in this method
            string propName = GetPropName(attr, jToken);
            
            switch (attr.Type)
            {
                case SEMTemplateAttribute.EventTemplateType.Integer:
                    return GetInt(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.Float:
                    return GetFloat(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.Text:
                    return GetText(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.PlainText:
                    return GetPlainText(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.Time:
                    return GetTime(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.Duration:
                    return GetDuration(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.Counter:
                    return GetCounter(propName, jToken);
                case SEMTemplateAttribute.EventTemplateType.SingleList:
                    return GetGeneric(propName, jToken, attr.ListItemType, "GetSingleList");
                case SEMTemplateAttribute.EventTemplateType.MultiList:
                    return GetGeneric(propName, jToken, attr.ListItemType, "GetMultiList");
                case SEMTemplateAttribute.EventTemplateType.AppendList:
                    return GetGeneric(propName, jToken, attr.ListItemType, "GetAppendList");
                case SEMTemplateAttribute.EventTemplateType.Custom:
                    return GetGeneric(propName, jToken, attr.ListItemType, "GetCustom");
            }

            // Reached only for an enum value without a case above.
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Example: if Name is absent but FallbackName is present in the container, the fallback
        /// path is used for the lookup.
        /// </summary>
        static string GetPropName(SEMTemplateAttribute attr, JToken jToken)
        {
            if (jToken.SelectToken(attr.Name) != null)
            {
                return attr.Name;
            }
            else if (jToken.SelectToken(attr.FallbackName) != null)
            {
                return attr.FallbackName;
            }

            return "";
        }

        /// <summary>
        /// If the path does not resolve, the container itself becomes the candidate and is accepted
        /// only if it carries the expected type tag.
        /// </summary>
        static JToken TryGet(string propName, JToken jToken, string typeStr)
        {
            JToken valueObj = null;

            JToken prop = jToken.SelectToken(propName) ?? jToken;
            
            if (prop != null)
            {
                string type = prop.Value<string>("type");

                bool isExpectedType = type == typeStr;

                if (isExpectedType)
                {
                    valueObj = prop;
                }
            }

            return valueObj;
        }
    }
}
