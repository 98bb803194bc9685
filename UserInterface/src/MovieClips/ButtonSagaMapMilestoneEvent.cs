/*
 * Keeps a saga-map milestone button in step with its CollectionSagaMapEvent. UpdateStatus hides
 * the button when there is no event. Otherwise it writes the milestone progress label, refreshes
 * the DLC badge and reloads the icon. The DLC badge is also refreshed each time DlcManager reports
 * a mounted DLC, and ShowScoreAnimation refreshes first and then defers to the base animation.
 */
using Game.SocialEvents.ConcreteEvents;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using UserInterface.Utils;
using Ixtarex.Engine.UI.Flash.Display;
using System.Linq;
using Ixtarex.Engine.UI.Flash;
using System.Threading;
using Ixtarex.Engine.UI.Animation;
using Game;
using Game.SocialEvents;
using System.Reactive.Linq;
using System;
using static UserInterface.FlashTools;

namespace UserInterface.MovieClips
{
    public partial class ButtonSagaMapMilestoneEvent : SocialEventButton<CollectionSagaMapEvent>
    {
        public ButtonSagaMapMilestoneEvent()
        {
            // The subscription handle is stored in disposables. UpdateDLCStatus takes a string so
            // it fits the observable's items, but it ignores that value.
            this.disposables.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(this.UpdateDLCStatus));
        }

        protected override void UpdateStatus()
        {
            // The label below reads Event, so refreshing stops here once visibility is cleared
            // for a null Event.
            this.AllowVisible = this.Event != null;
            if (this.Event == null)
            {
                return;
            }
            // Both numbers come from the milestone at the current rewarding Progress, shown as
            // available per required.
            this.bg.Label = Root.Instance.Localization.FormatString("common.AvailablePerRequired", 
                                                                    this.Event.Rewarding.GetTokenProgressForMilestone(this.Event.Rewarding.Progress),
                                                                    this.Event.Rewarding.GetRequiredTokenCountForMilestone(this.Event.Rewarding.Progress));
            this.UpdateDLCStatus();
            this.UpdateIcon();
        }

        private void UpdateDLCStatus(string dlcName="")
        {
            // With no event the content counts as ready, so the DLC badge stays hidden.
            var isReady = this.Event?.IsContentReady() ?? true;
            this.iconDLC.Visible = !isReady;
        }
        
        /// <summary>
        /// This is async void, so UpdateStatus does not wait for the icon. A load cancelled through
        /// CancellationToken is caught and ends the refresh quietly.
        /// </summary>
        private async void UpdateIcon()
        {
            try
            {
                await FlashTools.LoadIrisAssetAsync(this.Event.IconName.AssetPath, this.iconContainer, CancellationToken);

                // Keeps only the newest child and removes any older ones, so repeated refreshes do
                // not pile up icons.
                while (this.iconContainer.NumChildren > 1)
                {
                    this.iconContainer.RemoveChildAt(0);
                }

                // Centres the first bitmap on the container's origin, so a 64-wide icon gets X =
                // -32.
                var icon = this.iconContainer.EnumerateAllChildren<Bitmap>().FirstOrDefault();
                if (icon != null)
                {
                    icon.X = -icon.Width / 2;
                    icon.Y = -icon.Height / 2;
                }
            }
            catch (OperationCanceledException e)
            {
            }
        }

        public override Task<bool> ShowScoreAnimation()
        {
            this.UpdateStatus();
            return base.ShowScoreAnimation();
        }
    }
}
