/*
 * Base class for typed commands. The ICommand members cast their object argument to TParameter
 * before forwarding, so the argument must be a TParameter, or null where that type allows null,
 * otherwise the cast throws. CanExecute returns true by default.
 */
using System;
using System.Windows.Input;

namespace UserInterface.Commands
{
    public abstract class Command<TParameter> : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => this.CanExecute((TParameter)parameter);

        public void Execute(object parameter) => this.Execute((TParameter)parameter);

        public virtual bool CanExecute(TParameter parameter) => true;

        public abstract void Execute(TParameter parameter);

        protected void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
