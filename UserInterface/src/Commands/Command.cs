/*
 * Base class for parameterless commands. The ICommand members ignore their argument and forward to
 * CanExecute(), which returns true by default, and to Execute(). Subclasses call
 * RaiseCanExecuteChanged to notify subscribers.
 */
using System;
using System.Windows.Input;

namespace UserInterface.Commands
{
    public abstract class Command : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => this.CanExecute();

        public void Execute(object parameter) => this.Execute();

        public virtual bool CanExecute() => true;

        public abstract void Execute();

        protected void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
