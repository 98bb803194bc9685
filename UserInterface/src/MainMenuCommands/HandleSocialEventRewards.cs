/*
 * Pays out rewards for an expired social event of type TSocialEvent. The command is enabled while
 * the SEM component has such an event. Execution first awaits the optional ended-screen command,
 * then expires the event to collect its rewards. When there are any rewards, a reward screen is
 * pushed, titled with the event's title or its name.
 */
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Commands;
using UserInterface.Screens;
using Game.SocialEvents;
using UserInterface.Screens.RewardSummaries;

namespace UserInterface.MainMenuCommands
{
    public class HandleSocialEventRewards<TSocialEvent> : AsyncCommand where TSocialEvent : SocialEvent
    {
        private SEMComponent sem;
        private AsyncCommand endedScreenCommand;

        public HandleSocialEventRewards(AsyncCommand endedScreenCommand)
        {
            this.endedScreenCommand = endedScreenCommand;
            sem = Root.GetGlobalComponent<SEMComponent>();
        }

        public override bool CanExecute() => sem.FirstExpiredSocialEvent<TSocialEvent>() != null;

        public override async Task ExecuteAsync()
        {
            // The expired event is looked up again at execution rather than cached from
            // CanExecute.
            var se = (SocialEvent)sem.FirstExpiredSocialEvent<TSocialEvent>();
            var socialEventM = se as IShowableEventContent;
            // Events that implement IShowableEventContent supply their EventTitle; others fall
            // back to Name.
            string rewardTitle = socialEventM?.EventTitle ?? se.Name;

            if (endedScreenCommand != null)
            {
                await endedScreenCommand.ExecuteAsync();
            }

            // Input is toggled on the flasher tools around the awaited expiry and the reward push,
            // and toggled back afterwards.
            FlashTools.DisableUiInput(true);
            var rewards = await sem.ExpireSocialEvent(se);
            // A null or empty reward list pushes no screen.
            if (rewards != null && rewards.Any())
            {
                
                RewardScreen reward = RewardScreenFactory.CreateFromData(new Data() {EntryId = null, Rewards = rewards.ToList(), LocalizedTitle = rewardTitle});
                Root.Instance.MenuStack.Push(reward);
            }

            FlashTools.DisableUiInput(false);
        }
    }
}
