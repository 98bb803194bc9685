/*
 * Value types built from event template JSON. IrisAssetPath implements ISEMTemplateReadable, so
 * TemplateReader's list and custom getters can construct it and hand it a token to parse.
 * MultilingualString keeps one text per supported language. It converts implicitly to string or
 * LocId by picking the text for the culture currently active in the localization component.
 */
using Game.SocialEvents.TemplateReaders;
using Newtonsoft.Json.Linq;
using System.Linq;
using Ixtarex.Engine;
using Game.Localization;

namespace Game.SocialEvents
{

    public sealed class IrisAssetPath : ISEMTemplateReadable
    {
        public string AssetPath { get; private set; }

        /// <summary>
        /// Reads the _asset field of the first array element. A non-array or an empty array returns
        /// false, which makes the TemplateReader getters discard the object.
        /// </summary>
        bool ISEMTemplateReadable.ParseFromSEM(JToken jToken)
        {
            if (jToken is JArray array)
            {
                JToken item = array.FirstOrDefault();
                if (item != null)
                {
                    this.AssetPath = item.Value<string>("_asset");
                    return true;
                }
            }

            return false;
        }
    }
    
    public class MultilingualString
    {
        private readonly Ixtarex.Engine.LocalizationFormatterComponent localizationFormatter;
        private readonly Ixtarex.Engine.LocalizationComponent localization;

        private readonly System.Collections.Generic.IReadOnlyDictionary<string, string> texts;
        
        /// <summary>
        /// Resolves the formatter and localization components from the running world at
        /// construction, so the game world must exist before templates are read.
        /// </summary>
        public MultilingualString(JObject json)
        {
            localizationFormatter = GameApplication.Instance.World.GetLocalizationFormatter();
            localization = GameApplication.Instance.World.GetGlobalComponent<Ixtarex.Engine.LocalizationComponent>();

            texts = ParseTexts(json);
        }
        
        private System.Collections.Generic.Dictionary<string, string> ParseTexts(JObject json)
        {
            System.Collections.Generic.Dictionary<string, string> texts = new System.Collections.Generic.Dictionary<string, string>();
            
            if (json != null)
            {
                foreach (JProperty item in json.Properties())
                {
                    // Names are normalized before the support check. If two names normalize to the
                    // same code, Dictionary.Add throws.
                    string culture = LanguageCode.Fix(item.Name);
                    
                    if (localizationFormatter.SupportedLanguages.Contains(culture))
                    {
                        texts.Add(culture, item.Value.Value<string>());
                    }
                }
            }

            return texts;
        }
        
        public static implicit operator Ixtarex.Engine.LocId(MultilingualString value) => (string)value;

        /// <summary>
        /// The culture is read at conversion time, so the same instance yields different text after
        /// a language change. A missing translation gives an empty string, while a null instance
        /// gives null.
        /// </summary>
        public static implicit operator string(MultilingualString value)
        {
            if (value == null)
            {
                return null;
            }
            
            value.texts.TryGetValue(value.localization.Culture.CultureCode, out string result);
            
            return result ?? string.Empty;
        }

    }
}
