/*
 * Turns an Installation's OnFinished event into an awaitable Task. It returns at once if the
 * installation has already finished; otherwise it subscribes, completes on the first
 * FinishedEventData, and the token can cancel the wait.
 */
namespace Game.DLC
{
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using System.Threading.Tasks;
    using Manhattan;

    public static class InstallationExtensions
    {
        public static async Task WhenInstalled(this Installation installation, CancellationToken cancellationToken)
        {
            if (!installation.IsFinished)
            {
                await Observable
                    .FromEventPattern<Installation.FinishedEventData>(
                        h => installation.OnFinished += h, 
                        h => installation.OnFinished -= h)
                    .FirstAsync()
                    .ToTask(cancellationToken);
            }
        }
    }
}
