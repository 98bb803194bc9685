/*
 * Starts ExecuteAsync from the synchronous Execute and does not wait for it to finish.
 */
using System.Threading.Tasks;

namespace UserInterface.Commands
{
    public abstract class AsyncCommand : Command
    {
        public sealed override async void Execute() => await this.ExecuteAsync();

        public abstract Task ExecuteAsync();
    }
}
