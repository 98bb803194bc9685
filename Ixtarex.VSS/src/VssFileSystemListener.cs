/*
 * Watches a folder tree for files that match a filter and passes the events to registered
 * handlers. Change and delete events are collected by name and change type and delivered together
 * when a one-second, one-shot timer fires; the timer starts with the first collected event.
 * Renames and errors are forwarded at once. One static lock guards the handler list and the
 * pending events across the watcher and timer threads. Registering a handler turns the watcher on,
 * and removing the last one turns it off and drops pending events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace Ixtarex.VSS
{
    class VssFileSystemListener
    {
        /// <summary>
        /// Static, so it is shared by every listener instance.
        /// </summary>
        private static readonly object m_locker = new object();
        private const double k_timerDuration = 1000; // in milliseconds

        private FileSystemWatcher m_fileSystemWatcher   = null;
        public List<IVssFileSystemChangeHandler >  m_fileSystemChangeHandlersList = null;
        private Timer m_timer = null;
        /// <summary>
        /// Keeps only the first event for each name and change type pair until the timer delivers
        /// the batch; for example, ten writes to one file give one Changed call per handler.
        /// </summary>
        private Dictionary<Tuple<string, WatcherChangeTypes>, FileSystemEventArgs> m_eventsDictionary = null;

        public VssFileSystemListener(string path, string filter)
        {
            m_eventsDictionary        = new Dictionary<Tuple<string, WatcherChangeTypes>, FileSystemEventArgs>();
            m_fileSystemWatcher       = new FileSystemWatcher();
            m_fileSystemChangeHandlersList = new List<IVssFileSystemChangeHandler>();

            m_fileSystemWatcher.Path                  = path;
            // A larger buffer lets more events queue before the watcher overflows and raises
            // Error.
            m_fileSystemWatcher.InternalBufferSize    = 262144; // 256Ko
            m_fileSystemWatcher.IncludeSubdirectories = true; // Should be removed, only usefull to dev
            // FileName covers creation, deletion and renaming, and LastWrite produces Changed;
            // Created events are never subscribed, so new files are not reported.
            m_fileSystemWatcher.NotifyFilter          = (NotifyFilters.FileName | NotifyFilters.LastWrite);
            m_fileSystemWatcher.Filter                = filter;
            m_fileSystemWatcher.Changed              += new FileSystemEventHandler(OnChanged);
            m_fileSystemWatcher.Deleted              += new FileSystemEventHandler(OnChanged);
            m_fileSystemWatcher.Renamed              += new RenamedEventHandler(OnRenamed);
            m_fileSystemWatcher.Error                += new ErrorEventHandler(OnError);

            m_timer = new Timer(k_timerDuration);
            m_timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            // One-shot: OnChanged starts it again when the next batch begins.
            m_timer.AutoReset = false;
        }

        public void RegisterFileSystemChangeHandler(IVssFileSystemChangeHandler fileSystemChangeHandler)
        {
            lock (m_locker)
            {
                m_fileSystemChangeHandlersList.Add(fileSystemChangeHandler);
                m_fileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        public void UnregisterFileSystemChangeHandler(IVssFileSystemChangeHandler fileSystemChangeHandler)
        {
            lock (m_locker)
            {
                m_fileSystemChangeHandlersList.Remove(fileSystemChangeHandler);
                if (m_fileSystemChangeHandlersList.Count == 0)
                    Reset();
            }
        }

        private void Reset()
        {
            m_fileSystemWatcher.EnableRaisingEvents = false;
            m_timer.Stop();
            m_eventsDictionary.Clear();
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            lock (m_locker)
            {
                // Only the first event of a batch starts the timer, so a batch closes one second
                // after its first event, not its last. Example: writes at 0 ms and 600 ms are
                // delivered together at 1000 ms, and a write at 1200 ms starts a new batch.
                if (m_eventsDictionary.Count == 0)
                    m_timer.Start();

                var t = Tuple.Create(e.Name, e.ChangeType);

                if (m_eventsDictionary.ContainsKey(t) == false)
                    m_eventsDictionary.Add(t, e);
            }
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            lock (m_locker)
            {
                // Renames are delivered at once, under the lock and without batching, iterating
                // the live list.
                foreach (IVssFileSystemChangeHandler fileSystemChangeHandler in m_fileSystemChangeHandlersList)
                {
                    fileSystemChangeHandler.OnRenamed(e);
                }
            }
        }

        private void OnError(object source, ErrorEventArgs e)
        {
            lock (m_locker)
            {
                foreach (IVssFileSystemChangeHandler fileSystemChangeHandler in m_fileSystemChangeHandlersList)
                {
                    fileSystemChangeHandler.OnError(e);
                }
            }
        }

        private void OnTimerElapsed(System.Object sender, EventArgs e)
        {
            lock (m_locker)
            {
                // Copies let a handler register or unregister during delivery without breaking the
                // loops, because the lock is re-entrant on this thread.
                IVssFileSystemChangeHandler[] handlers = m_fileSystemChangeHandlersList.ToArray();
                List<FileSystemEventArgs> events = new List<FileSystemEventArgs>(m_eventsDictionary.Values);
                try
                {
                    foreach (IVssFileSystemChangeHandler fileSystemChangeHandler in handlers)
                    {
                        foreach (FileSystemEventArgs ev in events)
                        {
                            fileSystemChangeHandler.OnChanged(ev);
                        }
                    }
                }
                finally
                {
                    // Cleared even if a handler throws, so the next batch starts empty.
                    m_eventsDictionary.Clear();
                }
            }
        }
    }
}
