/*
 * Shows the start-status screen for the latest social event of type TSocialEvent that the player
 * joined. The constructor subscribes to participation notifications filtered to that type. Each
 * notification replaces the stored event and raises CanExecuteChanged. Executing shows the screen
 * and then clears the stored event, so the screen appears again only after the next participation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Components.CampaignMap;
using Game.SideProgress;
using Game.SocialEvents;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowSocialEventStartScreenCommand<TSocialEvent> : ShowSocialEventScreenCommand<TSocialEvent>, IDisposable
        where TSocialEvent : SocialEvent
    {
        private readonly IDisposable subscription;
        private TSocialEvent participatedSocialEvent;

        protected override TSocialEvent SocialEvent => participatedSocialEvent;

        public ShowSocialEventStartScreenCommand()
        {
            var d = new CompositeDisposable();
            d.Add(Sem.ParticipatedSocialEvent.OfType<TSocialEvent>().Subscribe(UpdateSocialEvent));
            subscription = d;
        }

        public void Dispose() => subscription.Dispose();
        /// <summary>
        /// Requires a stored event that is still valid and still active.
        /// </summary>
        public override bool CanExecute() =>
            participatedSocialEvent != null && participatedSocialEvent.IsValid && participatedSocialEvent.IsActive;

        public override async Task ExecuteAsync()
        {
            await base.ExecuteAsync();
            // The stored event is cleared only after the base call returns, and that call awaits
            // the screen's removal from the stage.
            participatedSocialEvent = null;
        }

        protected override UIMenu CreateMenu()
        {
            return new EventStatus(SocialEvent, UserInterface.Screens.EventStatus.EventStatusStates.Start);
        }

        private void UpdateSocialEvent(TSocialEvent socialEvent)
        {
            participatedSocialEvent = socialEvent;
            RaiseCanExecuteChanged();
        }
    }
}
