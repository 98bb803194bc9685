/*
 * A plain struct that pairs a block property's name and value with a Scripted flag.
 */
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Sequences.Blocks;

namespace Ixtarex.Sequences
{
    #region Structs

    public struct BlockPropertyInfo
    {
        public string Name;
        public object Value;
        public bool Scripted;
    }

    #endregion

}
