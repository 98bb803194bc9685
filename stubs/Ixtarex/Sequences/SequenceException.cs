// Stand-in for the Ixtarex engine's sequence exception (engine library absent).
using System;

namespace Ixtarex.Sequences
{
    public class SequenceException : Exception
    {
        public SequenceException(string message) : base(message) { }
        public SequenceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
