/*
 * Wraps another command and forwards CanExecute, Execute and CanExecuteChanged subscriptions to it
 * unchanged. MenuCommandExecutor unwraps it and lets the inner command bypass tutorial
 * restrictions.
 */
using System;
using System.Windows.Input;

namespace UserInterface.Commands
{
    public class MandatoryCommand : ICommand
    {
        public ICommand DecoratedCommand { get; }

        public MandatoryCommand(ICommand decoratedCommand)
        {
            DecoratedCommand = decoratedCommand;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                DecoratedCommand.CanExecuteChanged += value;
            }
            remove
            {
                DecoratedCommand.CanExecuteChanged -= value;
            }
        }

        public bool CanExecute(object parameter) => DecoratedCommand.CanExecute(parameter);

        public void Execute(object parameter) => DecoratedCommand.Execute(parameter);
    }
}
