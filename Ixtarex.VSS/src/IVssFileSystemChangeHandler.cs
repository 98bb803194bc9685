/*
 * Receives file system watcher change, rename and error notifications.
 */
using System.IO;

namespace Ixtarex.VSS
{
    public interface IVssFileSystemChangeHandler
    {
        void OnChanged(FileSystemEventArgs e);
        void OnRenamed(RenamedEventArgs e);
        void OnError(ErrorEventArgs e);
    }
}
