/*
 * The typed counterpart: Execute(parameter) starts ExecuteAsync(parameter) and does not wait for
 * it to finish.
 */
using System.Threading.Tasks;

namespace UserInterface.Commands
{
    public abstract class AsyncCommand<TParameter> : Command<TParameter>
    {
        public sealed override async void Execute(TParameter parameter) => await this.ExecuteAsync(parameter);

        public abstract Task ExecuteAsync(TParameter parameter);
    }
}
