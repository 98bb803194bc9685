/*
 * Configures the shared battle-pass event-state command for the Completed state, with its own rule
 * for when the screen may show.
 */
using Game.Characters;
using Game.DataTables;
using Ixtarex.Aspects;
using JetBrains.Annotations;
using UserInterface.MainMenuCommands;
using UserInterface.Screens;

namespace UserInterface.Screens
{
    [UsedImplicitly]
    public class ShowBattlePassEventCompletedCommand : ShowBattlePassEventStateCommand
    {
        protected override Game.SideProgress.EventState EventState => Game.SideProgress.EventState.Completed;

        protected override EventStatus.EventStatusStates EventStatusState => EventStatus.EventStatusStates.Completed;

        bool IsEventStarted => BattlePassData.EventState == Game.SideProgress.EventState.Started;

        /// <summary>
        /// The screen shows only while the event is active, still recorded as Started rather than a
        /// later state, and completed.
        /// </summary>
        protected override bool CanShowScreen => BattlePassData.IsEventActive && IsEventStarted && BattlePassData.IsEventCompleted;
    }
}
