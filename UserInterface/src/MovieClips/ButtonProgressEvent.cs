/*
 * Drives a progress-event button from its event's scoring and rewarding data. UpdateStatus writes
 * an available-per-required label into bg, sets the suitcase frame from the claim count and
 * remembers the score in lastScore. If the score has changed and lands exactly on a milestone's
 * required token count, it also plays a particle template and shakes the suitcase for
 * kScoreAnimationDuration, then restores its position. ShowScoreAnimation runs that refresh and
 * waits the same duration, and IsScoreChanged compares lastScore with the live score.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;

using Ixtarex.Engine;
using UserInterface;
using UserInterface.Components;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Collections;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using System.Runtime.CompilerServices;
using UserInterface.Utils;
using UserInterface.MovieClips;

namespace UserInterface.MovieClips
{
    public partial class ButtonProgressEvent : SocialEventButton<ProgressEvent>, IScoreChangeAnimation
    {
        private const float kScoreAnimationDuration = 500f;

        private int lastScore;

        public ButtonProgressEvent()
        {
            // Starting from the current score means the first refresh does not see an unchanged
            // score as a change. With no event yet, lastScore starts at 0.
            this.lastScore = this.Event == null ? 0 : this.Event.Scoring.Score;
        }

        protected override void UpdateStatus()
        {
            var currentScore = this.Event.Scoring.Score;
            var targetScore = this.Event.Rewarding.GetRequiredTokenCountForMilestone(this.Event.Rewarding.Progress);
            var currentProgress = this.Event.Rewarding.GetTokenProgressForMilestone(this.Event.Rewarding.Progress);
            // Only an exact match counts, so a score that jumps past a milestone's RequiredTokens
            // does not trigger the animation.
            var isMilestoneAchieved = this.Event.Rewarding.Milestone.Any(ms => ms.RequiredTokens == currentScore);
            if (this.lastScore != currentScore && isMilestoneAchieved)
            {
                FlashTools.LoadTemplate(this.bg, "Templates/UIParticles/ItemReceived.tx"); 
                TweenFactory.To(
                    suitcase,
                    kScoreAnimationDuration,
                    new TweenProperties(new { })
                    {
                        // OnUpdate and OnComplete both receive the suitcase position captured
                        // here. The shake offsets from that point, and completion puts the
                        // suitcase back on it.
                        OnUpdate = MoveSuitcase,
                        OnComplete = RevertSuitcasePosition,
                        OnCompleteParam = new Vector2(suitcase.X, suitcase.Y),
                        OnUpdateParam = new Vector2(suitcase.X, suitcase.Y) 
                    });
                // UpdateScoreLabel's lambda captures its own parameters. This delayed call
                // therefore keeps the new milestone's values even though both locals are
                // reassigned below.
                this.UpdateScoreLabel(currentProgress, targetScore, 100f);
                targetScore = this.Event.Rewarding.GetRequiredTokenCountForMilestone(this.Event.Rewarding.Progress - 1);
                // The label first shows the previous milestone one short of full, so a required
                // count of 10 gives 9 of 10. The call scheduled with delay 100 then replaces it
                // with the new milestone's progress.
                currentProgress = targetScore - 1;
            }
            this.UpdateScoreLabel(currentProgress, targetScore);
            int claimCount = this.Event.Rewarding.ClaimsCount;
            // Clamps to the clip's last frame, so 7 claims on a 5-frame suitcase stop at frame 4.
            this.suitcase.GotoAndStop(Math.Min(this.suitcase.TotalFrames - 1, claimCount));
            this.lastScore = currentScore;
        }

        private void UpdateScoreLabel(int currentScore, int targetScore, float delay=0f)
        {
            Tween.DelayedCall(delay, (ignored) => this.bg.Label = Root.Instance.Localization.FormatString("common.AvailablePerRequired", currentScore, targetScore));
        }

        private void RevertSuitcasePosition(object obj)
        {
            var afterCompletePosition = (Vector2)obj;
            suitcase.X = afterCompletePosition.X;
            suitcase.Y = afterCompletePosition.Y;
        }

        private void MoveSuitcase(object obj)
        {
            Vector2 afterCompletePosition = (Vector2)obj;
            // Only the millisecond part of the clock (0 to 999) is used, so the wobble repeats
            // every second. X and Y use different periods so they move out of step, each by at
            // most 3 units.
            float now = DateTimeOffset.Now.Millisecond;
            suitcase.X = afterCompletePosition.X + (float)Math.Sin(now/100f) * 3f;
            suitcase.Y = afterCompletePosition.Y + (float)Math.Sin(now/150f) * 3f;
        }

        bool IScoreChangeAnimation.IsScoreChanged => this.Event != null && this.lastScore != this.Event.GetScoring().Score;

        public override async Task<bool> ShowScoreAnimation()
        {
            this.UpdateStatus();
            // Waits kScoreAnimationDuration as milliseconds, the same value given to the suitcase
            // tween.
            await Task.Delay(TimeSpan.FromMilliseconds(ButtonProgressEvent.kScoreAnimationDuration));
            // Reports whether the current score sits exactly on a milestone's required token
            // count.
            return this.Event.Rewarding.Milestone.Any(ms => ms.RequiredTokens ==  this.Event.Scoring.Score);
        }
    }
}
