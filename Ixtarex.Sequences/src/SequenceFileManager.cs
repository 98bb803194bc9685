/*
 * Opens files for reading through File.OpenRead, as ISequenceFileManager requires.
 */
using System.IO;

namespace Ixtarex.Sequences
{
    public class SequenceFileManager : ISequenceFileManager
    {
        public Stream GetFileStreamRead(string path)
        {
            return File.OpenRead(path);
        }
    }
}
