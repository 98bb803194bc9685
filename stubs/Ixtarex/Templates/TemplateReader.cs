// Stand-in for the Ixtarex engine's template reader (engine library absent); reads the JSON form that TemplateWriter writes.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Templates
{
    public static class TemplateReader
    {
        public static bool FileExists(string fileName) => TemplateManager.Default.Exists(fileName);

        public static TObject Parse(string text, string sourceName)
        {
            var root = FromToken(JToken.Parse(text)) as TObject ?? throw new TemplateException("Template root must be an object: " + sourceName);
            root.SourceName = sourceName;
            return root;
        }

        // Keys: "@type" is the type name, "@base" a base template file, "/x" a child, "@x" an attribute, others properties.
        static TNode FromToken(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var node = new TObject();
                    foreach (var property in obj.Properties())
                    {
                        if (property.Name == "@type")
                            node.ExtendedType = (string)property.Value;
                        else if (property.Name == "@base")
                            node.DeclaredBase = TObject.FromFile((string)property.Value);
                        else
                            node.SetNode(TName.Parse(property.Name), FromToken(property.Value));
                    }
                    return node;
                case JArray array:
                    var list = new TArray();
                    for (int i = 0; i < array.Count; i++)
                        list.SetNode(TName.IndexName(i.ToString(CultureInfo.InvariantCulture)), FromToken(array[i]));
                    return list;
                default:
                    return new TValue(((JValue)token).Value);
            }
        }
    }
}
