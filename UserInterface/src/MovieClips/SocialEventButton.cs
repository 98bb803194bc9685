/*
 * Binds a button to the first social event of type T from the SEM component and keeps its
 * visibility and subclass status in step with that event. The constructor looks up an event and
 * subscribes to SEM state changes and asset downloads. Each of these, along with every frame on
 * stage once time has run out, passes through UpdateSocialEvent, which rebinds or keeps the event
 * and recomputes Visible. While on stage, each frame writes the remaining server time to the timer
 * label. Subclasses provide UpdateStatus, which runs when the button becomes visible or the bound
 * event changes while valid.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.SocialEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Newtonsoft.Json;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [FastAccessProvider]
    public abstract class SocialEventButton<T> : SocialEventButtonBase, IScoreChangeAnimation
        where T : SocialEvent
    {
        /// <summary>
        /// Raised by the Event setter and when UpdateSocialEvent replaces an invalidated event; the
        /// argument can be null.
        /// </summary>
        public event Action<T> EventChanged;
        protected readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Created anew each time the button is added to the stage and cancelled on removal, so
        /// CancellationToken can only be read after the first add.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool allowVisible = true;
        public override bool AllowVisible
        {
            get { return allowVisible; }
            set
            {
                // Only a real change re-runs UpdateSocialEvent; with no bound event that call does
                // nothing, so Visible is not recomputed.
                if (allowVisible != value)
                {
                    allowVisible = value;
                    UpdateSocialEvent(Event);
                }
            }
        }

        private T socialEvent;
        public T Event
        {
            get { return (T)this.socialEvent; }
            protected set
            {
                // A value is taken only when nothing is bound yet or it has the same Id, so the
                // setter refreshes the bound event but never swaps it for another;
                // UpdateSocialEvent writes the field directly for that.
                if (socialEvent == null || socialEvent.Id == value?.Id)
                {
                    socialEvent = value;
                    EventChanged?.Invoke(value);
                }
            }
        }

        public bool VisibleAfterEventEnd { get; set; } = false;

        protected SEMComponent SEM
        {
            get { return Root.GetGlobalComponent<SEMComponent>(); }
        }

        protected EventManager EventManager
        {
            get { return Root.GetGlobalComponent<EventManager>(); }
        }

        protected abstract void UpdateStatus();


        protected CancellationToken CancellationToken
        {
            get { return this.cancellationTokenSource.Token; }
        }

        public SocialEventButton()
        {
            var eventToFind = this.FindSocialEvent();
            this.UpdateSocialEvent(eventToFind);

            // UpdateSocialEvent ignores null, so the button has to be hidden explicitly when no
            // event of type T is found.
            if (eventToFind == null)
            {
                this.Visible = false;
            }

            // Every SEM state change goes through UpdateSocialEvent, which ignores events that are
            // not T.
            this.disposables.Add(this.SEM.WhenSocialEventStateChanged.Subscribe(this.UpdateSocialEvent));
            this.AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
            VisibilityChanged += OnVisibilityChanged;
            EventChanged += OnEventChanged;
            EventManager.OnIrisAssetDownloaded += OnIrisAssetDownloaded;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Releases the SEM subscription and the asset handler added in the constructor.
            this.disposables?.Dispose();
            EventManager.OnIrisAssetDownloaded -= OnIrisAssetDownloaded;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            EnterFrame += OnEnterFrame;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            this.EnterFrame -= OnEnterFrame;
            this.cancellationTokenSource.Cancel();
        }

        private void OnEventChanged(SocialEvent se)
        {
            // Status is refreshed only for a valid bound event and, through OnVisibilityChanged,
            // only while the button is visible.
            if (Event?.IsValid == true)
            {
                OnVisibilityChanged(this, EventArgs.Empty);
            }
        }

        private void OnVisibilityChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                UpdateStatus();
            }
        }

        private void OnIrisAssetDownloaded(string assetName)
        {
            // Downloads matter only while nothing is bound, since a fallback event may qualify
            // once HasAllIrisAsset holds.
            if (Event == null)
            {
                var eventToFind = FindSocialEvent();
                UpdateSocialEvent(eventToFind);
            }
        }

        protected void UpdateSocialEvent(SocialEvent se)
        {
            if (se is T castEvent)
            {
                if (castEvent.IsValid)
                {
                    Event = castEvent;
                }
                else if (this.socialEvent?.Id == castEvent.Id)
                {
                    // The bound event became invalid, so the field is written directly, bypassing
                    // the setter's Id check, and a different event or null can take its place;
                    // EventChanged is raised by hand.
                    this.socialEvent = FindSocialEvent();
                    this.EventChanged?.Invoke(this.socialEvent);
                }

                // Shown only when allowed and bound to a valid event with all assets, and either
                // the end time is ignored or time remains; with VisibleAfterEventEnd false and
                // zero time left, Visible becomes false.
                Visible = AllowVisible && Event != null && Event.IsValid && Event.HasAllIrisAsset() && (VisibleAfterEventEnd || Root.GetGlobalComponent<TimeManager>().GetRemainingServerTime(Event.EndTime) > TimeSpan.Zero);
            }
        }

        protected void OnEnterFrame(object sender, EventArgs e)
        {
            if (Event == null)
            {
                return;
            }
            var timeManager = Root.GetGlobalComponent<TimeManager>();
            var remainingTime = timeManager.GetRemainingServerTime(Event.EndTime);
            timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);
            // Once time is up, every frame re-runs UpdateSocialEvent so visibility follows the end
            // time; this handler stays attached until removal from the stage.
            if (remainingTime <= TimeSpan.Zero && !VisibleAfterEventEnd)
            {
                UpdateSocialEvent(Event);
            }
        }

        private T FindSocialEvent()
        {
            // Events from ValidEvents are used as they are, while the missing-content and then
            // postponed fallbacks must be valid and have all assets; null when nothing matches.
            T eventToFind = SEM.ValidEvents.OfType<T>().FirstOrDefault();

            if (eventToFind == null)
            {
                eventToFind = SEM.MissingContentEvents.OfType<T>().Where(ev => ev.IsValid && ev.HasAllIrisAsset()).FirstOrDefault();
                if (eventToFind == null)
                {
                    eventToFind = SEM.PostponedEvents.OfType<T>().Where(ev => ev.IsValid && ev.HasAllIrisAsset()).FirstOrDefault();
                }
            }
            return eventToFind;
        }

        /// <summary>
        /// False when no event is bound, since the gain then counts as 0.
        /// </summary>
        bool IScoreChangeAnimation.IsScoreChanged => (Event?.GetScoring().ScoreGained ?? 0) != 0;

        public virtual async Task<bool> ShowScoreAnimation()
        {
            var scoring = Event?.GetScoring();
            // Computed before the animation starts; it is also the method's return value.
            bool showRewards = Event?.GetRewarding().HasUncheckedRewards() == true;

            if (Event != null)
            {
                // ScoreGained and the multiplier flag are read into the animation before SetScore
                // is called with the current Score.
                EventButtonScoreAnimation anim = new EventButtonScoreAnimation(showRewards, scoring.ScoreGained, scoring.WasScoreMultiplierAwarded(), scoring.ScoreIndicatorTag);
                scoring.SetScore(scoring.Score, true);
                AddChild(anim);
                anim.PositionRelativeTo(this, VerticalAnchor.Bottom, 0f, false, HorizontalAnchor.Right, 180f, false);

                // The animation disposes itself once it leaves the stage.
                anim.RemovedFromStage += (senderAnim, eAnim) => { anim.Dispose(); };
                await anim.ShouldStartNextAnim();
            }

            // False without any animation when no event is bound.
            return showRewards;
        }
    }
}
