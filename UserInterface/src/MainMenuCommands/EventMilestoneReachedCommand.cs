/*
 * Opens the screen for a social event whose milestone rewarding still holds unclaimed rewards.
 * CanExecute and TryShowScreen apply the same test to the running milestone rewardings, so a true
 * CanExecute means Execute finds a rewarding. Execute switches on the concrete type of that
 * rewarding's social event. A progress event gets its own screen, a collection saga map event gets
 * a milestone map, and a ten-level challenge is handed to another command. Any other event type
 * shows nothing, and Execute then restores UI input.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using System.Linq;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Rewarding;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class EventMilestoneReachedCommand : Command
    {
        /// <summary>
        /// The component is fetched from Root on every access rather than cached, so each call sees
        /// the current global instance.
        /// </summary>
        private SEMComponent SEMComponent => Root.GetGlobalComponent<SEMComponent>();

        public override bool CanExecute() => AnyEventReachedMilestone();

        public override void Execute()
        {
            var successfullyShown = TryShowScreen();
            // When the event type has no screen, UI input is restored.
            if (!successfullyShown)
            {
                FlashTools.DisableUiInput(false);
            }
        }

        private bool TryShowScreen()
        {
            // The first running milestone rewarding with unclaimed rewards is chosen; CanExecute
            // guarantees that at least one exists.
            var rewarding = SEMComponent.RunningRewardings<MilestoneRewarding>().FirstOrDefault(rewarding => rewarding.AllUnclaimedRewards.Any());
            var socialEvent = rewarding.SocialEvent;

            // The type checks run in a fixed order, and the first match wins.
            if (socialEvent is ProgressEvent progressEvent)
            {
                ShowProgressEventScreen(progressEvent);
                return true;
            }

            if (socialEvent is CollectionSagaMapEvent milestoneEvent)
            {
                ShowMilestoneEventMap(milestoneEvent);
                return true;
            }

            if (socialEvent is TenLevelChallengeEvent tlcEvent)
            {
                // The ten-level challenge goes through
                // RedirectToTenLevelChallengeEventMainCommand, which is created and run directly
                // and is not given the matched event.
                ShowTenLevelChallengeEventScreen();
                return true;
            }

            // Any other event type gets no screen here.
            return false;
        }

        private void ShowProgressEventScreen(ProgressEvent progressEvent)
        {
            var menu = new ProgressEventScreen(progressEvent);
            ShowScreen(menu);
        }

        private void ShowMilestoneEventMap(Game.SocialEvents.ConcreteEvents.CollectionSagaMapEvent collectionSagaMapEvent)
        {
            var menu = new MilestoneEventMap(collectionSagaMapEvent);
            ShowScreen(menu);
        }

        private void ShowTenLevelChallengeEventScreen()
        {
            var showTenLevelChallengeEventMainCommand = new RedirectToTenLevelChallengeEventMainCommand();
            showTenLevelChallengeEventMainCommand.Execute();
        }

        /// <summary>
        /// The push is not awaited, so Execute returns before the screen has finished showing.
        /// </summary>
        private void ShowScreen(UIMenu screen) => MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(screen));

        /// <summary>
        /// A rewarding counts only when its AllUnclaimedRewards has at least one entry. With no
        /// running milestone rewardings this returns false.
        /// </summary>
        private bool AnyEventReachedMilestone()
        {
            return SEMComponent.RunningRewardings<MilestoneRewarding>().Any(r => r.AllUnclaimedRewards.Any());
        }
    }
}
