/*
 * Shows a degrading win-streak event's localized title and two reward icons. The left icon shows
 * the rewards for the current progress and the right one shows the previous milestone's rewards.
 * All setup happens on AddedToStage, and leaving the stage cancels the single token source whose
 * token is handed to every icon loader, stopping pending icon loads.
 */
using Game.DataTables;
using Game.Rewards;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using UserInterface.Screens.DegradingWinStreakEventScreen;

namespace UserInterface.MovieClips
{
    public class DegradingWinStreakEventProgressPanel : EventProgressPanel
    {
        #region Disambiguation of MovieClip objects inside a asset

        public MovieClip iconLeft;
        public MovieClip iconRight;

        #endregion

        private readonly DegradingWinStreakEvent degradingWinStreakEvent = null;
        /// <summary>
        /// Re-read from the event on every access rather than cached, so icons reflect progress at
        /// the time they load.
        /// </summary>
        private IReadOnlyCollection<QuantifiedReward> CurrentProgressRewards => degradingWinStreakEvent.Rewarding.GetCurrentProgressReward();
        private IReadOnlyCollection<QuantifiedReward> PreviousProgressRewards
        {
            get
            {
                var rewarding = degradingWinStreakEvent.Rewarding;
                int currentWinStreak = rewarding.Progress - 1;
                // Worked example: Progress 3 gives a win streak of 2 and milestone index 1, so
                // Milestone[1].Reward is shown.
                int previousMilestoneIndex = currentWinStreak - 1;

                // Progress of 1 or less makes the index negative, and an empty list is used
                // instead of indexing out of range.
                var previousRewards = 0 <= previousMilestoneIndex ? rewarding.Milestone[previousMilestoneIndex].Reward : new List<QuantifiedReward>();

                return previousRewards;
            }
        }

        /// <summary>
        /// Shared by both icon loads, so one Cancel on stage removal stops them together.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public DegradingWinStreakEventProgressPanel(DegradingWinStreakEvent degradingWinStreakEvent)
        {
            this.degradingWinStreakEvent = degradingWinStreakEvent;

            cancellationTokenSource = new CancellationTokenSource();

            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        private void OnAddedToStage(object sender, EventArgs args)
        {
            textTitle.AntiSpillType = AntiSpillType.All;
            textTitle.HtmlText = Root.Instance.Localization.FormatString((string)degradingWinStreakEvent.Title);

            LoadIcons();
        }

        private void OnRemovedFromStage(object sender, EventArgs args)
        {
            cancellationTokenSource.Cancel();
        }

        private void LoadIcons()
        {
            LoadIcon(iconLeft, CurrentProgressRewards);

            LoadIcon(iconRight, PreviousProgressRewards);
        }

        /// <summary>
        /// Each call builds a fresh RewardIconLoader with the target clip, rewards and the shared
        /// token, then starts loading.
        /// </summary>
        private void LoadIcon(MovieClip render, IReadOnlyCollection<QuantifiedReward> quantifiedRewards)
        {
            var rewardIconLoader = new RewardIconLoader
            {
                Render = render,
                QuantifiedRewards = quantifiedRewards,
                CancellationToken = cancellationTokenSource.Token
            };

            rewardIconLoader.LoadIcon();
        }
    }
}
