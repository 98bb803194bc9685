/*
 * Shows the daily login screens and claims the day's reward. CanExecute holds while the component
 * has reward data. Execute starts a fire-and-forget sequence that pushes the weekly login screen
 * and then, once that push completes, a reward summary. It then claims the reward and sets
 * Executed. The constructor subscribes to the component's reward-acquired event, and Dispose
 * removes that handler once.
 */
using Game.DailyLogin;
using Game.Rewards;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.SideProgress;
using UserInterface.Commands;
using UserInterface.Screens;
using UserInterface.Screens.RewardSummaries;

namespace UserInterface.MainMenuCommands
{
    public class HandleDailyLoginCommand : Command, IDisposable
    {
        private readonly DailyLoginComponent dailyLoginComponent;
        /// <summary>
        /// Makes Dispose idempotent, so a second call does not unsubscribe again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Set even though the screens are still showing, because they run fire-and-forget.
        /// </summary>
        public bool Executed { get; private set; }

        public HandleDailyLoginCommand(DailyLoginComponent dailyLoginComponent)
        {
            // Rejects a null component at construction, so later members can use it without
            // checks.
            this.dailyLoginComponent = dailyLoginComponent ?? throw new ArgumentNullException(nameof(dailyLoginComponent));

            dailyLoginComponent.OnRewardAcquired += RewardAcquired;
        }

        public override bool CanExecute()
        {
            return dailyLoginComponent.RewardData != null;
        }

        public override void Execute()
        {
            // Starts the screens with the current reward data before claiming, since the claim may
            // change that data.
            MoreAsync.FireAndForgetTask(ShowRewardsAsync(dailyLoginComponent.RewardData));
            dailyLoginComponent.ClaimReward();
            // Set only after ClaimReward returns, so an exception from the claim leaves Executed
            // false.
            Executed = true;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                dailyLoginComponent.OnRewardAcquired -= RewardAcquired;
                disposed = true;
            }
        }

        private async Task ShowRewardsAsync(DailyRewardData rewardData)
        {
            // The summary screen is pushed only after the weekly login screen's push completes.
            await ShowWeeklyRewardAsync(rewardData);
            // A continuous week uses the continuous title key, and every other week type uses the
            // streak key.
            var locId = rewardData.WeekType == EWeekType.Continous ? "UI.DailyLoginTitleContinous" : "UI.DailyLoginTitleStreak";
            // Day is a zero-based index into the week's rewards, while the login screen receives
            // Day + 1 for display.
            var rewardDaily = rewardData.CurrentWeekRewards[rewardData.Day];
            ShowReward(rewardData.Gifts, rewardDaily, locId);
        }

        private async Task ShowWeeklyRewardAsync(DailyRewardData rewardData)
        {
            var dailyLoginScreen = new DailyLogin(rewardData.CurrentWeekRewards, rewardData.WeekType, (rewardData.Day + 1), rewardData.NextWeekRewards);
            await FlashTools.PushScreenWithBlurAsync(dailyLoginScreen);
        }

        private void ShowReward(IReadOnlyList<QuantifiedReward> rewards, RewardImageData imageData, string locId)
        {
            var summaryData = new Data()
            {
                EntryId = string.Empty,
                ImageData = imageData,
                Rewards = rewards,
                TitleId = locId
            };

            var screen = RewardScreenFactory.CreateFromData(summaryData);
            // The summary is pushed straight onto the menu stack, without the blur used for the
            // weekly screen.
            Root.Instance.MenuStack.Push(screen);
        }

        private void RewardAcquired(object sender, EventArgs args)
        {
            // Readiness is re-raised only when the main menu is on top and no side progress event
            // is active. For example, if another menu is on top, the acquired reward triggers no
            // refresh.
            if (!((Root.Instance.MenuStack.Top is MainMenu mainMenu) && (Root.GetGlobalComponent<SideProgressManager>().ActiveEvent == null)))
                return;
            RaiseCanExecuteChanged();
        }
    }

}
