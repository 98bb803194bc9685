/*
 * Resolves a pending data conflict with the online component and reports through the parameters
 * object whether the answer means a restart is needed.
 */
using Game.Online;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class HandleDataConflictCommand : Command<HandleDataConflictCommand.DataConflictParameters>
    {
        private EasyOnlineComponent EasyOnline => Root.GetGlobalComponent<EasyOnlineComponent>();

        public override bool CanExecute(DataConflictParameters parameters)
        {
            return EasyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.CONFLICT;
        }

        public override void Execute(DataConflictParameters parameters)
        {
            // Re-checks the conflict status so calling Execute without a pending conflict does
            // nothing.
            if (!CanExecute(parameters))
                return;

            var answer = EasyOnline.AnswerDataConflict();

            // Choosing the remote data sets RequiresRestart, which the caller reads back from the
            // same parameters object after execution.
            if (answer == EasyOnlineComponent.EDataConflictAnswer.REMOTE)
            {
                parameters.RequiresRestart = true;
            }
        }

        public class DataConflictParameters
        {
            public bool RequiresRestart { get; internal set; } = false;
        }
    }
}
