/*
 * Host interface the sequence system calls for instance name lists, for data-path and
 * relative-path resolution, and for loading a macro block's contents from a file into a sequence.
 */
using System.Collections.Generic;
using Ixtarex.Logs;
using Ixtarex.Sequences.Blocks;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public interface IGame
    {
        IEnumerable<string> GetInstancesList(string typ, bool showEditorOnly);

        string GetDataPath();
        string GetRelativePath(string fullPath);

        void LoadMacro(MacroBlock macroBlock, string filePath, Sequence sequence, System.Func<System.Drawing.SizeF> resizeFunction = null);
    }
}
