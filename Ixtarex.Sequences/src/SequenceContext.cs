/*
 * Keeps one shared context per sequence file path in a static concurrent dictionary, and holds
 * global variables for every user of that path. Callers get or create a context by path, then
 * count their use with AddRef and RemoveRef. When the count returns to zero, the variables are
 * cleared and the entry is removed. A rename moves an entry to its new key.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    public class SequenceContext
    {
        public static ConcurrentDictionary<string, SequenceContext> SequenceContextDict = new ConcurrentDictionary<string, SequenceContext>();

        /// <summary>
        /// Returns the context already registered for the path, or registers a new one. A new
        /// context starts with refCount at zero, so callers must AddRef.
        /// </summary>
        public static SequenceContext CreateContext(string sequenceFilePath)
        {
            SequenceContext context;
            if (SequenceContextDict.ContainsKey(sequenceFilePath))
            {
                context = SequenceContextDict[sequenceFilePath];
            }
            else
            {
                context = new SequenceContext();
                SequenceContextDict.TryAdd(sequenceFilePath, context);
            }
            return context;
        }

        /// <summary>
        /// Nothing happens when oldName is null, empty or not registered.
        /// </summary>
        public static void OnSequenceFileNameChanged(string newName, string oldName)
        {
            SequenceContext context;
            if (!string.IsNullOrEmpty(oldName) && SequenceContextDict.ContainsKey(oldName))
            {
                if (SequenceContextDict.TryRemove(oldName, out context))
                {
                    SequenceContextDict.TryAdd(newName, context);
                }
            }
        }
        private int refCount;

        public void AddRef()
        {
            refCount++;
        }
        /// <summary>
        /// When the count reaches zero, this finds its own key by scanning the values, so a later
        /// CreateContext for that path builds a fresh context.
        /// </summary>
        public void RemoveRef()
        {
            refCount--;
            if (refCount == 0)
            {
                GlobalVariables.Clear();
                string contextPath = SequenceContextDict.FirstOrDefault(s => s.Value == this).Key;
                if (!string.IsNullOrEmpty(contextPath))
                {
                    SequenceContext sequence;
                    SequenceContextDict.TryRemove(contextPath, out sequence);
                }
            }
        }

        public Dictionary<string, object> GlobalVariables { get; private set; } = new Dictionary<string, object>();
    }
}
