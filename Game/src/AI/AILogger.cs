/*
 * Writes the log entries of one category to a stream writer, one line per entry with its time and
 * level, followed by any exception text. It flushes after every entry, and Dispose closes the
 * writer.
 */
using Ixtarex.Logs;
using System.IO;

namespace Game.AI
{
    public class AILogger : ILogger
    {
        private StreamWriter writer;
        private string category = "AI";

        public AILogger(string category, StreamWriter writer)
        {
            this.writer = writer;
            this.category = category;
        }

        public void EntryAdded(LogEntry entry)
        {
            // The comparison is ordinal and case-sensitive, and entries of every other category
            // are ignored.
            if (category.Equals(entry.Category))
            {
                writer.WriteLine("[" + entry.Time + "] " + entry.Level + ": " + entry.Message);

                if (entry.Exception != null)
                {
                    writer.WriteLine("" + entry.Exception);
                }

                writer.Flush();
            }
        }

        internal void Dispose()
        {
            writer.Dispose();
        }
    }
}
