/*
 * Declares an internal exception type that carries no message or data.
 */
using Ixtarex.Logs;

namespace Game.Exceptions
{
    using System;

    internal class SaveNullifyException : Exception
    {
        public SaveNullifyException()
        {
        }
    }
}
