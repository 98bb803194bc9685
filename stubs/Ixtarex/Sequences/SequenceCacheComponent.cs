// Stand-in for the Ixtarex engine's per-world cache of sequence documents (engine library absent).
using System.Collections.Generic;
using System.Xml.Linq;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    public class SequenceCacheComponent : Component
    {
        private readonly Dictionary<string, XDocument> documents = new Dictionary<string, XDocument>();

        public static SequenceCacheComponent FromWorld(World world)
        {
            return world.Root.GetComponent<SequenceCacheComponent>() ?? world.Root.AddComponent<SequenceCacheComponent>();
        }

        public XDocument GetXml(string path, bool replaceSequenceCache = false)
        {
            lock (documents)
            {
                if (!replaceSequenceCache && documents.TryGetValue(path, out var cached))
                    return cached;
                XDocument document;
                using (var stream = AssetStream.OpenRead(path, false))
                    document = XDocument.Load(stream);
                documents[path] = document;
                return document;
            }
        }
    }
}
