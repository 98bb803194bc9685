/*
 * Holds one pending account-conflict decision: the SNS info shown to the player, and a task that
 * finishes when Resolve supplies a choice or Cancel cancels it.
 */
using System.Threading.Tasks;
using static Game.Online.AccountLinker;

namespace Game.Online
{
    public class AccountConflict
    {
        /// <summary>
        /// With RunContinuationsAsynchronously, code awaiting Resolution does not run inside the
        /// Resolve or Cancel call. A second Resolve or Cancel throws, because the task is already
        /// complete.
        /// </summary>
        private readonly TaskCompletionSource<EAccountLinkerChoice> completionSource = new TaskCompletionSource<EAccountLinkerChoice>(TaskCreationOptions.RunContinuationsAsynchronously);

        public SnsInfo Info { get; }
        public Task<EAccountLinkerChoice> Resolution => completionSource.Task;

        public AccountConflict(SnsInfo info)
        {
            Info = info;
        }

        public void Resolve(EAccountLinkerChoice choice)
        {
            completionSource.SetResult(choice);
        }

        public void Cancel()
        {
            completionSource.SetCanceled();
        }
    }
}
