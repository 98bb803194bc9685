// Stand-in for the Ixtarex engine's template object node (engine library absent).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Ixtarex.Templates
{
    public enum TemplateError
    {
        NoErrors,
        FileNotFound,
        ParseError
    }

    public class TObject : TNode
    {
        public TObject()
        {
            Name = TName.PropertyName("$default");
        }

        public string ExtendedType { get; set; }

        internal TemplateError Error { get; set; }

        public TemplateError GetError() => Error;

        public static TObject FromFile(string fileName, TemplateContext context = null) => TemplateManager.Default.Load(fileName);

        public static Task<TObject> FromFileAsync(string fileName, TemplateContext context = null) => Task.Run(() => FromFile(fileName, context));

        public static TObject FromObject(object instance, TemplateContext context = null) => TemplateActivator.CreateTemplate(instance, context) as TObject;

        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName))
            using (var writer = TemplateWriter.FromStream(stream, fileName))
                writer.WriteDefaultTemplate(this, null);
        }

        public T ToObject<T>(TemplateContext context = null) => TemplateActivator.CreateInstance(this, typeof(T), context) is T t ? t : default(T);

        public object ToObject(Type type, TemplateContext context = null) => TemplateActivator.CreateInstance(this, type ?? typeof(object), context);
    }
}
