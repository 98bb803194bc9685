// Stand-in for the Ixtarex engine's entity file loading helpers (engine library absent).
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Templates
{
    public class ParseOptions
    {
        public bool SupportsCApi { get; set; }
        public bool UsesCamelCase { get; set; }
        public string TemplateExtensionOverride { get; set; }
    }

    public static class FileHelper
    {
        public static Task<TObject> RetrieveEntity2FromFileAsync(string path, bool loadFromFile, string generatedFilesPath, ParseOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => TObject.FromFile(path), cancellationToken);
        }

        public static Task<TObject> RetrieveEntity2FromTextAsync(string data, ParseOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() => TemplateReader.Parse(data, options?.TemplateExtensionOverride), cancellationToken);
        }
    }

    public static class EntityLoader
    {
        public static Task<TObject> GetEntityAsync(string path) => TObject.FromFileAsync(path);
    }
}
