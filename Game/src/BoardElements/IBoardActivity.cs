/*
 * Reports whether a board activity is executing and signals each change.
 */
using System;

namespace Game.BoardElements
{
    public interface IBoardActivity
    {
        bool IsExecuting { get; }
        event EventHandler OnExecutingChanged;
    }
}
