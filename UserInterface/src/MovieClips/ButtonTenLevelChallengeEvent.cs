/*
 * A ten-level-challenge button whose only status is its DLC badge. iconDLC shows while the event's
 * content is not ready and is refreshed on UpdateStatus and on every DLC mount. ShowScoreAnimation
 * completes at once with false.
 */
using System;
using Game;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Engine.UI.Flash.Display;
using System.Threading.Tasks;

namespace UserInterface.MovieClips
{
    public partial class ButtonTenLevelChallengeEvent : SocialEventButton<Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.TenLevelChallengeEvent>
    {
        public ButtonTenLevelChallengeEvent()
        {
            this.disposables.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(this.UpdateDLCStatus));
        }

        protected override void UpdateStatus()
        {
            this.UpdateDLCStatus();
        }

        private void UpdateDLCStatus(string dlcName = "")
        {
            // A null event counts as ready, so the badge is hidden.
            var isReady = this.Event?.IsContentReady() ?? true;
            this.iconDLC.Visible = !isReady;
        }
        public override Task<bool> ShowScoreAnimation()
        {
            return Task.FromResult(false);
        }
    }
}
