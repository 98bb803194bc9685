/*
 * Shows the completed-status screen for the first completed social event of type TSocialEvent. The
 * command is available only while such an event exists, and the event is looked up again on every
 * access.
 */
using Game.SocialEvents;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowSocialEventCompleteScreenCommand<TSocialEvent> : ShowSocialEventScreenCommand<TSocialEvent>
        where TSocialEvent : SocialEvent
    {
        public override bool CanExecute() => SocialEvent != null;

        protected override UIMenu CreateMenu()
        {
            return new EventStatus(SocialEvent, UserInterface.Screens.EventStatus.EventStatusStates.Completed);
        }

        protected override TSocialEvent SocialEvent => Sem.FirstCompletedSocialEvent<TSocialEvent>();
    }
}
