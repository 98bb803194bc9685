/*
 * Runs a list of commands in order through a queue. It pauses at an async command and resumes the
 * rest on the captured SynchronizationContext once that command's task ends. Subclasses gate the
 * whole run with CanContinue, which clears the queue when false, and filter single commands with
 * CanContinueWith. When the executor is idle, a command that raises CanExecuteChanged is run on
 * its own; during an async run it is queued instead. The executor owns its commands: it subscribes
 * to them in the constructor and unsubscribes and disposes them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;

namespace UserInterface.Commands
{
    public class CommandExecutor : IDisposable
    {
        /// <summary>
        /// Captures the calling thread's context, which is later used to resume the queue after an
        /// async command.
        /// </summary>
        public CommandExecutor(IEnumerable<ICommand> commands) 
            : this(commands, SynchronizationContext.Current)
        {
        }
        
        public CommandExecutor(IEnumerable<ICommand> commands, SynchronizationContext synchronizationContext)
        {
            this.commands = commands.ToList();
            this.synchronizationContext = synchronizationContext;

            foreach (var command in commands)
            {
                command.CanExecuteChanged += this.CommandCanExecuteChanged;
            }
        }

        public bool CanExecute()
        {
            // Reports busy while any command is still queued.
            return this.executing.Count == 0 && this.CanContinue();
        }

        public bool Execute()
        {
            foreach (var command in this.commands)
            {
                this.executing.Enqueue(command);
            }

            return this.ProcessQueue();
        }

        public void Dispose() 
        {
            // The disposed flag turns repeated calls into a no-op.
            if (!disposed)
            {
                foreach (var command in commands)
                {
                    command.CanExecuteChanged -= CommandCanExecuteChanged;
                    (command as IDisposable)?.Dispose();
                }

                disposed = true;
            }
        }

        private void CommandCanExecuteChanged(object sender, EventArgs args)
        {
            var command = (ICommand)sender;
            if (this.CanExecute() && this.CanContinue())
            {
                if (isAsyncRunning)
                {
                    // Enqueue when in middle of running an async command
                    // so we can execute when it is done.
                    // This should only happen when a command's CanExecute
                    // happens to check on one of it's inner commands.
                    this.executing.Enqueue(command);
                }
                else if (this.CanContinueWith(command) && command.CanExecute(null))
                {
                    this.Execute(command);
                }
            }
        }

        protected virtual bool CanContinue() => true;

        protected virtual bool CanContinueWith(ICommand command) => true;

        /// <summary>
        /// Dequeues until a command says to stop. For example, with [A sync, B async, C sync], A
        /// runs and returns false so the loop goes on, B starts and returns true, and C waits for
        /// B's continuation. Commands that fail CanExecute or CanContinueWith are dropped from the
        /// queue.
        /// </summary>
        private bool ProcessQueue()
        {
            bool commandExecuted = false;

            while(!commandExecuted && this.executing.Any())
            {
                var command = this.executing.Dequeue();
                if (command.CanExecute(null) && this.CanContinueWith(command))
                {
                    commandExecuted = this.Execute(command);
                }
            }

            return commandExecuted;
        }

        private bool Execute(ICommand command)
        {
            // Only the non-generic AsyncCommand takes this path. isAsyncRunning makes
            // CanExecuteChanged queue commands instead of running them until the continuation
            // clears the flag.
            if (command is AsyncCommand asyncCommand)
            {
                isAsyncRunning = true;

                // ContinueWith runs however the task ends, so the queue resumes even after a
                // failure.
                asyncCommand.ExecuteAsync()
                    .ContinueWith(task => this.TryProcessQueueSynch(asyncCommand));

                return true;
            }
            else
            {
                command.Execute(null);

                // If we should not continue, clear the queue
                // and let the root decide to go back if possible
                if (!this.CanContinue())
                {
                    this.executing.Clear();
                    return true;
                }
                else 
                {
                    return false;
                }
            }
        }

        private void TryProcessQueueSynch(Command command)
        {
             // Send blocks until the delegate has run on the captured context, so the flag reset
             // and the queue processing happen on that thread.
             synchronizationContext.Send(
                state =>
                {
                    isAsyncRunning = false;
                    if (this.CanContinue())
                    {
                        this.ProcessQueue();
                    }
                    else
                    {
                        this.executing.Clear();
                    }
                },
                null);
        }

        private readonly List<ICommand> commands;
        private readonly Queue<ICommand> executing = new Queue<ICommand>();
        private readonly SynchronizationContext synchronizationContext;
        private bool isAsyncRunning = false;
        private bool disposed = false;
    }
}
