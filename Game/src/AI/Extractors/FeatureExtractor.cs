/*
 * Base for extractors that compute a row of values and append it as one CSV line to
 * Models/<group>/AI_<type name>.csv. Subclasses fill their values in ExtractFeature and format
 * them in FeatureToString.
 */
using System.IO;

namespace Game.AI.Extractors
{
    internal abstract class FeatureExtractor
    {
        private StreamWriter featureWriter;

        public float[] Features { get; protected set; }

        protected FeatureExtractor(string groupName)
        {
            var directory = Directory.CreateDirectory("Models/" + groupName);
            // StreamWriter with a path overwrites any earlier file, so each session restarts the
            // CSV for this group and type.
            featureWriter = new StreamWriter(Path.Combine(directory.FullName, "AI_" + GetType().Name + ".csv"));
        }

        public void Extract()
        {
            ExtractFeature();
            featureWriter.WriteLine(FeatureToString());
            // Flushed after every row so the file stays current while the session runs.
            featureWriter.Flush();
        }

        protected abstract void ExtractFeature();

        protected abstract string FeatureToString();

        internal void Dispose()
        {
            featureWriter.Dispose();
        }
    }
}
