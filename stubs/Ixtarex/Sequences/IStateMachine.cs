// Stand-in for the Ixtarex engine's sequence state machine and file manager interfaces (engine library absent).
using System;
using System.IO;

namespace Ixtarex.Sequences
{
    public interface IStateMachine
    {
        event StateChangedDelegate EnterState;
        event StateChangedDelegate PostEnterState;
        event StateChangedDelegate ExitState;
        event StateChangedDelegate ChangingState;
        event EventHandler SequenceStart;

        object Owner { get; }
        string State { get; set; }

        void ChangeState(string newState);
        void Start();
    }

    public interface ISequenceFileManager
    {
        Stream GetFileStreamRead(string path);
    }
}
