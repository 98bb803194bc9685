// Stand-in for the Ixtarex engine's loaded-template cache (engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtarex.Templates
{
    public class TemplateManager
    {
        private readonly Dictionary<string, TObject> templates = new Dictionary<string, TObject>(StringComparer.OrdinalIgnoreCase);

        public static TemplateManager Default { get; } = new TemplateManager();

        // Where template files are read from; the engine may point it at its asset streams.
        public Func<string, Stream> OpenFile { get; set; } = path => File.Exists(path) ? File.OpenRead(path) : null;

        public IEnumerable<TObject> Templates
        {
            get { lock (templates) return templates.Values.ToList(); }
        }

        public bool Exists(string fileName)
        {
            using (var stream = string.IsNullOrEmpty(fileName) ? null : OpenFile(fileName))
                return stream != null;
        }

        public TObject Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            lock (templates)
                if (templates.TryGetValue(fileName, out var cached))
                    return cached;

            TObject template;
            using (var stream = OpenFile(fileName))
            {
                if (stream == null)
                    return TemplateActivator.DefaultErrorHandler.OnTemplateFileNotFound(fileName);
                try
                {
                    using (var reader = new StreamReader(stream))
                        template = TemplateReader.Parse(reader.ReadToEnd(), fileName);
                }
                catch (Exception e)
                {
                    template = new TObject { SourceName = fileName, Error = TemplateError.ParseError };
                    TemplateActivator.DefaultErrorHandler.OnTemplateException(template, fileName, e);
                }
            }
            lock (templates)
                templates[fileName] = template;
            return template;
        }

        public void ReleaseTemplate(TObject template)
        {
            lock (templates)
                foreach (var key in templates.Where(p => p.Value == template).Select(p => p.Key).ToList())
                    templates.Remove(key);
        }
    }
}
