/*
 * A string-keyed state machine that announces transitions through events, each raised with Owner
 * as sender. ChangeState ignores a repeat of the current state and forbids re-entrant changes. It
 * fires ChangingState, then ExitState for a non-empty old state, stores the new state, then fires
 * EnterState for a non-empty new state. After the guard is released it fires SequenceStart and
 * PostEnterState, whose handlers may change state again. The empty string stands for no state, and
 * Start only raises SequenceStart.
 */
using System;

namespace Ixtarex.Sequences
{
    // Events Args
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(string previousState, string newState)
        {
            this.PreviousState = previousState;
            this.NewState = newState;
        }

        public string PreviousState { get; private set; }
        public string NewState { get; private set; }
    }

    public class SubStateMachineEventArgs : EventArgs
    {
        public SubStateMachineEventArgs(string state)
        {
            this.State = state;
        }

        public string State { get; private set; }
    }

    public class StateMachine : IStateMachine
    {
        public static string ENTER_STATE_TXT = "EnterState";
        public static string EXIT_STATE_TXT = "ExitState";
        public static string UPDATE_STATE_TXT = "UpdateState";

        private string state = "";

        /// <summary>
        /// True only while the ChangingState, ExitState and EnterState handlers run; the finally
        /// block clears it even when a handler throws.
        /// </summary>
        private bool isChangingState = false;

        /// <summary>
        /// Owner defaults to the machine itself and is the sender of every event.
        /// </summary>
        public StateMachine(object owner = null)
        {
            // If the owner is not specified, it's the state machine itself
            this.Owner = owner ?? this;
            state = "";
            isChangingState = false;
        }

        public event StateChangedDelegate EnterState;
        public event StateChangedDelegate PostEnterState;
        public event StateChangedDelegate ExitState;
        public event StateChangedDelegate ChangingState;
        public event EventHandler SequenceStart;

        protected virtual void OnEnterState(string previousState, string newState)
        {
            if (EnterState != null)
            {
                EnterState(Owner, new StateChangedEventArgs(previousState, newState));
            }
        }

        protected virtual void OnChangingState(string previousState, string newState)
        {
            if (ChangingState != null)
            {
                ChangingState(Owner, new StateChangedEventArgs(previousState, newState));
            }
        }

        protected virtual void OnExitState(string previousState, string newState)
        {
            if (ExitState != null)
            {
                ExitState(Owner, new StateChangedEventArgs(previousState, newState));
            }
        }

        public void ChangeState(string newState)
        {
            if (state == newState)
            {
                return;
            }

            // Throws when a ChangingState, ExitState or EnterState handler asks for a different
            // state; asking for the same state returns earlier without error.
            if (isChangingState)
            {
                throw new SequenceException("A ChangeState was called in a ChangeState, this is forbidden");
            }

            isChangingState = true;

            string previousState = state;
            try
            {
                OnChangingState(previousState, newState);

                if (!string.IsNullOrEmpty(previousState))
                {
                    OnExitState(previousState, newState);
                }

                // State is updated before EnterState so its handlers read the new value, while
                // ExitState handlers still see the old one.
                state = newState;
                if (!string.IsNullOrEmpty(newState))
                {
                    OnEnterState(previousState, newState);
                }
            }
            finally
            {
                isChangingState = false;
            }

            // Runs after the guard is cleared, so these handlers may call ChangeState. If an
            // earlier handler throws, the state may already have changed and these are skipped.
            if (SequenceStart != null)
            {
                SequenceStart(Owner, EventArgs.Empty);
            }

            if (PostEnterState != null)
            {
                PostEnterState(Owner, new StateChangedEventArgs(previousState, newState));
            }
        }

        public void Start()
        {
            if (SequenceStart != null)
            {
                SequenceStart(Owner, EventArgs.Empty);
            }
        }

        public object Owner { get; private set; }

        public string State
        {
            get { return state; }
            // Assigning State runs the full ChangeState sequence of events.
            set { ChangeState(value); }
        }
    }
}
