// Stand-in for the Ixtarex engine's sequence host and script context (engine library absent).
using System;

namespace Ixtarex.Sequences
{
    public interface IScriptContext
    {
        object GetScriptOwner();
    }

    public interface ISequenceHost : IScriptContext, IDisposable
    {
        Sequence Sequence { get; set; }
        event PropertyChangedEventHandler CurrentSequenceExecutedChanged;
        void SetSequence(Sequence sequence);
        void Update(float dt);
        bool Step();
        void Resume();
    }

    // Holds the running sequence of one script component; nothing is suspended, so Step and Resume have no work.
    public class SequenceHost : ISequenceHost
    {
        private readonly IScriptComponent owner;
        private Sequence sequence;

        public SequenceHost(IScriptComponent owner, IStateMachine stateMachine)
        {
            this.owner = owner;
            StateMachine = stateMachine;
        }

        public IStateMachine StateMachine { get; private set; }

        public event PropertyChangedEventHandler CurrentSequenceExecutedChanged;

        public Sequence Sequence
        {
            get { return sequence; }
            set
            {
                if (sequence == value)
                    return;
                var old = sequence;
                sequence = value;
                CurrentSequenceExecutedChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Sequence), old, value));
            }
        }

        public void SetSequence(Sequence sequence) => Sequence = sequence;

        public object GetScriptOwner() => owner;

        public void Update(float dt)
        {
        }

        public bool Step() => false;

        public void Resume()
        {
        }

        public void Dispose() => Sequence = null;
    }
}
