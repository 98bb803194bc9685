// Stand-in for the Ixtarex engine's template writer (engine library absent); writes templates as JSON.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Templates
{
    public class TemplateWriter : IDisposable
    {
        private readonly TextWriter writer;

        private TemplateWriter(TextWriter writer)
        {
            this.writer = writer;
        }

        public static TemplateWriter FromStream(Stream stream, string fileFilter)
        {
            return new TemplateWriter(new StreamWriter(stream, new UTF8Encoding(false), 4096, true));
        }

        public void WriteDefaultTemplate(TObject template, TemplateContext context)
        {
            writer.Write(ToToken(template).ToString(Formatting.Indented));
        }

        static JToken ToToken(TNode node)
        {
            switch (node)
            {
                case TValue value:
                    return value.Value == null ? JValue.CreateNull() : JToken.FromObject(value.Value);
                case TArray array:
                    var list = new JArray();
                    foreach (var item in array.Nodes())
                        list.Add(ToToken(item));
                    return list;
                default:
                    var obj = new JObject();
                    if (node is TObject tobject && tobject.ExtendedType != null)
                        obj["@type"] = tobject.ExtendedType;
                    if (node.Base?.SourceName != null)
                        obj["@base"] = node.Base.SourceName;
                    foreach (var child in node.Nodes())
                        obj[child.Name.ToString(true, false)] = ToToken(child);
                    return obj;
            }
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
