/*
 * Configures the shared battle-pass event-state command for the End state. Its screen shows once
 * the event's end time has passed and the player has checked the event.
 */
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Ixtarex.Aspects;
using JetBrains.Annotations;
using UserInterface.MainMenuCommands;
using UserInterface.Screens;

namespace UserInterface.Screens
{
    [UsedImplicitly]
    public class ShowBattlePassEventEndCommand : ShowBattlePassEventStateCommand
    {
        protected override Game.SideProgress.EventState EventState => Game.SideProgress.EventState.End;

        protected override EventStatus.EventStatusStates EventStatusState => EventStatus.EventStatusStates.Ended;

        protected override bool CanShowScreen => BattlePassData.IsEventActive && IsBattlePassEventExpired && BattlePassData.IsEventCheckedByPlayer;

        /// <summary>
        /// Strict comparison: an end time equal to the current timestamp does not count as expired
        /// yet.
        /// </summary>
        bool IsBattlePassEventExpired => BattlePassData.GetEventEndTime() < TimeManager.GetTimeStamp();

        /// <summary>
        /// Looked up from Root on every access rather than cached.
        /// </summary>
        TimeManager TimeManager => Root.GetGlobalComponent<TimeManager>();
    }

}
