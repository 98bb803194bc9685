/*
 * Controls the one-time "event started" screen of the battle pass. UpdateState enables the command
 * only while the event is active, unlocked, needs its start screen and has its offer ready. It
 * runs again when completed levels change, when a social-event update or participation involves a
 * battle pass provider, when a DLC is mounted during an active event, and when the active event
 * changes. ExecuteAsync shows the start status screen, records that it was shown, notifies
 * listeners and recomputes availability.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Levels;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.Tutorials;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;
using SEMComponent = Game.SocialEvents.SEMComponent;

namespace UserInterface.MainMenuCommands
{
    public class ShowSideProgressEventStartedCommand : AsyncCommand, IDisposable
    {
        private readonly LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
        private readonly SideProgressManager sideProgressManager = Root.GetGlobalComponent<SideProgressManager>();
        private readonly BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
        private readonly SEMComponent sem = Root.GetGlobalComponent<SEMComponent>();

        private readonly IDisposable disposables;

        public ShowSideProgressEventStartedCommand()
        {
            // Gives CanExecute its initial value before any of the subscriptions below exist.
            UpdateState();
            var d = new CompositeDisposable();
            d.Add(levelManager.LevelsCompletedChanged.Subscribe(_ => UpdateState()));
            d.Add(sem.UpdatedSocialEvent.Subscribe(SocialEventChanged));
            d.Add(sem.ParticipatedSocialEvent.Subscribe(SocialEventChanged));
            d.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(DlcMounted));
            disposables = d;
            sideProgressManager.PropertyChanged += SideProgressManagerPropertyChanged;
        }

        private void SocialEventChanged(SocialEvent socialEvent)
        {
            bool changed = false;
            // Only events that are, or reward through, a battle pass data provider lead to a
            // recompute. A null event counts as unrelated: the type test fails, and the
            // null-conditional call yields null.
            changed |= socialEvent is IBattlePassDataProvider;
            changed |= socialEvent?.GetRewarding() is IBattlePassDataProvider;
            if(changed)
                UpdateState();
        }
        
        private void DlcMounted(string dlcName)
        {
            // Mounts that happen while no event is active are ignored.
            if(battlePassData.IsEventActive)
            {
                UpdateState();
            }
        }

        public void Dispose()
        {
            disposables.Dispose();
            sideProgressManager.PropertyChanged -= SideProgressManagerPropertyChanged;
        }

        private void LevelsCompletedChanged(object sender, LevelLineChangeEventArgs args)
        {
            if(args.LevelType == LevelType.Campaign)
                UpdateState();
        }

        private void SideProgressManagerPropertyChanged(object sender, string propertyName)
        {
            if(propertyName == "ActiveEvent")
            {
                UpdateState();
            }
        }

        private bool canExecute;

        public override bool CanExecute() => canExecute;

        private void UpdateState()
        {
            // All four flags must hold; if any one of them is false, the command is disabled.
            bool state = battlePassData.IsEventActive && battlePassData.IsUnlocked &&
                         battlePassData.IsStartedScreenRequired && battlePassData.IsOfferReady;
            if(state != canExecute)
            {
                canExecute = state;
                RaiseCanExecuteChanged();
            }
        }

        public override async Task ExecuteAsync()
        {
            var eventStatusScreen = new EventStatus(battlePassData, UserInterface.Screens.EventStatus.EventStatusStates.Start);
            await eventStatusScreen.PushScreenWithBlurAsync();
            // The state is recorded before UpdateState runs, so the recompute sees the new event
            // state.
            battlePassData.SetEventState(EventState.StartScreenShown);
            Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnBattlePassEventStartedShown?.Invoke();
            UpdateState();
        }
    }
}
