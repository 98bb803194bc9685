/*
 * Shows the ended-status screen for the first expired social event of type TSocialEvent. The
 * command is available only while such an event exists, and each access queries the social event
 * component again.
 */
using Game.SocialEvents;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowSocialEventEndScreenCommand<TSocialEvent> : ShowSocialEventScreenCommand<TSocialEvent>
        where TSocialEvent : SocialEvent
    {
        public override bool CanExecute() => SocialEvent != null;

        protected override UIMenu CreateMenu()
        {
            return new EventStatus(SocialEvent, UserInterface.Screens.EventStatus.EventStatusStates.Ended);
        }

        protected override TSocialEvent SocialEvent
        {
            get { return Sem.FirstExpiredSocialEvent<TSocialEvent>(); }
        }
    }
}
