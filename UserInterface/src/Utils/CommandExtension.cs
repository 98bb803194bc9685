/*
 * Extension helpers for the command types: AsMandatory wraps any ICommand in a MandatoryCommand,
 * and each TryExecute variant asks CanExecute first and runs the command only when it answers
 * true. A disallowed call is skipped silently, with no error raised.
 */
using System.Threading.Tasks;
using UserInterface.Commands;
using System.Windows.Input;

namespace UserInterface.Utils
{
    public static class CommandExtension
    {
        public static MandatoryCommand AsMandatory(this ICommand command) => new MandatoryCommand(command);

        public static void TryExecute(this Command command)
        {
            if (command.CanExecute())
            {
                command.Execute();
            }
        }

        public static void TryExecute<TParameter>(this Command<TParameter> command, TParameter parameter)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        public static async Task TryExecuteAsync(this AsyncCommand command)
        {
            if (command.CanExecute())
            {
                await command.ExecuteAsync();
            }
        }

        /// <summary>
        /// The returned task completes at once when CanExecute(parameter) is false; otherwise it
        /// finishes when ExecuteAsync does.
        /// </summary>
        public static async Task TryExecuteAsync<TParameter>(this AsyncCommand<TParameter> command, TParameter parameter)
        {
            if (command.CanExecute(parameter))
            {
                await command.ExecuteAsync(parameter);
            }
        }
    }
}
