/*
 * Drives a main-menu button for a battle pass progress event. Each status refresh reads the global
 * BattlePassDataProvider, shows the life element only for the Tle pass type, updates the
 * notification mark, flags content that is not ready and reloads the event icon. The notification
 * mark is also refreshed whenever main menu buttons are shown and whenever the current event's
 * score changes. The score subscription follows the event through EventChanged, and DLC mounts
 * re-check whether the event's content is ready.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Game;
using Game.Scripts.Events;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    public class ButtonTLE : SocialEventButton<BattlePassProgressEvent>
    {
        public MovieClip hitzone;
        public MovieClip iconContainer;
        public MovieClip iconNotification;
        public MovieClip iconDLC;
        public MovieClip fxAnim;
        public ButtonEventLife life;

        private bool locked;
        private IDisposable scoreChangedSubscription;

        static ButtonTLE()
        {
            //#NSAspects
        }

        public ButtonTLE()
        {
            // Keeps the effect clip from taking mouse input over the button.
            fxAnim.MouseEnabled = false;

            LayoutBegin += ButtonTLE_LayoutBegin;
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnMainMenuButtonsShown += OnMainMenuButtonsShown;

            // Covers only the event present at construction; later events are subscribed through
            // OnEventChanged.
            SubscribeOnScoreChanged(Event);

            EventChanged += OnEventChanged;
            // Added to disposables so it is released with the button's other subscriptions; the
            // mounted DLC name passed in is ignored by UpdateDLCStatus.
            disposables.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(UpdateDLCStatus));
        }

        private void ButtonTLE_LayoutBegin(object sender, EventArgs e)
        {
            fxAnim.GotoAndPlay(0);
        }

        private void OnEventChanged(BattlePassProgressEvent @event)
        {
            // Takes the previous event's subscription out of disposables before the new event's
            // subscription is tracked.
            UnsubscribeOnScoreChanged();
            SubscribeOnScoreChanged(@event);
        }

        private void SubscribeOnScoreChanged(BattlePassProgressEvent @event)
        {
            // With a null event there is no score subscription, so the mark then changes only on
            // main menu shows and status refreshes.
            if (@event != null)
            {
                scoreChangedSubscription = @event.GetScoring().ScoreChanged.Subscribe(OnScoreChanged);
                disposables.Add(scoreChangedSubscription);
            }
        }

        private void UnsubscribeOnScoreChanged()
        {
            if (scoreChangedSubscription != null)
            {
                disposables.Remove(scoreChangedSubscription);
            }
        }

        private void OnMainMenuButtonsShown()
        {
            UpdateIconNotificationMark();
        }

        private void OnScoreChanged(int newScore)
        {
            UpdateIconNotificationMark();
        }

        protected override void UpdateStatus()
        {
            // Without an event, or while the battle pass is inactive, the button keeps whatever
            // visuals it had before.
            if (Event == null)
            {
                return;
            }

            BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
            if (!battlePassData.IsEventActive)
            {
                return;
            }

            life.Visible = battlePassData.BattlePassType == BattlePassType.Tle;
            UpdateIconNotificationMark();

            // UpdateDLCStatus below sets iconDLC again from the event's own content state, so its
            // value is the one left showing.
            iconDLC.Visible = !battlePassData.IsContentReady;
            locked = !battlePassData.IsUnlocked;
            UpdateIcon();
            UpdateDLCStatus();
        }

        private void UpdateIconNotificationMark()
        {
            BattlePassDataProvider data = Root.GetGlobalComponent<BattlePassDataProvider>();

            bool isBattlePass = data.BattlePassType == BattlePassType.BattlePass;
            bool hasRewards   = data.GetFirstUnclaimedReward() != null;
            // Example: a Tle pass with an unclaimed reward shows no mark; only the BattlePass type
            // with an unclaimed reward shows it.
            bool showNotation = isBattlePass && hasRewards;

            iconNotification.Visible = showNotation;
        }

        /// <summary>
        /// Clears the container and then loads the icon named by the provider into it; cancelling
        /// the button's token ends the load quietly.
        /// </summary>
        private async void UpdateIcon()
        {
            BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();

            iconContainer.RemoveAllChildren();

            try
            {
                await FlashTools.LoadIrisAssetAsync(
                    battlePassData.IrisEventIconName,
                    iconContainer,
                    CancellationToken
                );

                // Only the first loaded child is kept, so three loaded children leave one.
                while (iconContainer.NumChildren > 1)
                {
                    iconContainer.RemoveChildAt(1);
                }

                if (iconContainer.NumChildren > 0)
                {
                    Bitmap icon = iconContainer.GetChildAt(0) as Bitmap;
                    if (icon != null)
                    {
                        // Centres the bitmap on the container origin: a 64x40 bitmap is placed at
                        // (-32, -20).
                        icon.X = -icon.Width  / 2;
                        icon.Y = -icon.Height / 2;
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        private void UpdateDLCStatus(string dlcName = "")
        {
            // With no event, content counts as ready and the DLC icon is hidden.
            bool contentReady = Event == null || Event.IsContentReady();
            iconDLC.Visible = !contentReady;
        }
    }
}
