/*
 * Base class for how a social event accumulates score. Offline events apply score changes at once.
 * Online events park the would-be total in unconfirmedScore until the level-finish sender answers,
 * and ConfirmScore then commits or discards it. OnInit must run first to attach the SocialEvent,
 * ReadTemplate fills tuning values, and OnStart/OnStop bracket the listener lifetime that
 * subclasses hook through the virtual Add/Remove methods. Only score, ScoreGained and ScoringType
 * are serialized, so a pending unconfirmed score is not saved.
 */
using System;
using Game.Online;
using Game.Components;
using Ixtarex.Engine;
using Game.SocialEvents.TemplateReaders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Game.SocialEvents.Scoring
{
    [JsonObject(MemberSerialization.OptIn)]
    abstract public class EventScoring
    {
        const string kScore = "Score";
        const string kScoreGained = "ScoreGained";

        public SocialEvent SocialEvent { get; private set; }
        
        [JsonProperty(kScore)]
        int score;

        /// <summary>
        /// Pending total for online events; null means nothing is waiting for confirmation.
        /// </summary>
        int? unconfirmedScore;

        [JsonProperty("ScoringType")]
        public string ScoringType { get; private set; }

        [EventTuning("_score_type_indicator_tag", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string ScoreIndicatorTag { get; private set; }

        /// <summary>
        /// Read from the template. A missing entry yields 0, which HasScoreMultiplier treats the
        /// same as 1, meaning no multiplier.
        /// </summary>
        [EventTuning("_first_time_multiplier", SEMTemplateAttribute.EventTemplateType.Integer)]
        public int ScoreMultiplier { get; private set; }

        public bool HasScoreMultiplier => ScoreMultiplier > 1;
        public int MaxScore { get; set; } = int.MaxValue;

        /// <summary>
        /// Signed size of the most recent change as passed in, recorded before any multiplier is
        /// applied.
        /// </summary>
        [JsonProperty(kScoreGained)]
        public int ScoreGained { get; private set; }

        CompositeDisposable disposables;

        readonly Subject<int> scoreChanged = new Subject<int>();
        readonly Subject<int> scoreAdded = new Subject<int>();

        public int Score
        {
            get => score;
            // Clamps to [0, MaxScore] and notifies only on an actual change. With MaxScore 100 and
            // score 90, setting 120 stores and emits 100; setting 100 again emits nothing.
            private set
            {
                var clamped = GameMath.Clamp(value, 0, MaxScore);
                if (score != clamped)
                {
                    score = clamped;
                    scoreChanged.OnNext(score);
                }
            }
        }

        public IObservable<int> ScoreChanged => scoreChanged;

        internal void OnStart()
        {
            // General listeners are added on every start. Game listeners and confirmation are
            // wired only when the event is active on the current level.
            AddGeneralListeners();

            World world = GameApplication.Instance.World;
            disposables = new CompositeDisposable();
            EventActivity eventActivity = world.GetGlobalComponent<EventActivity>();

            if (eventActivity.IsActiveOnCurrentLevel(SocialEvent))
            {
                if (!SocialEvent.IsOfflineEvent)
                {
                    disposables.Add(WhenLevelFinishAnswered().Subscribe(ConfirmScore));
                }

                AddGameListeners();
                // Registering removal as a disposable lets OnStop undo AddGameListeners only when
                // it was actually called.
                disposables.Add(Disposable.Create(RemoveGameListeners));
            }
        }

        internal void OnStop()
        {
            // Null-conditional because OnStart may not have run. Teardown runs in reverse of the
            // setup order.
            disposables?.Dispose();
            RemoveGeneralListeners();
        }

        IObservable<bool> WhenLevelFinishAnswered()
        {
            return GameApplication.Instance.World.GetGlobalComponent<LevelFinishSender>().LevelFinishAnswered;
        }

        internal void OnInit(SocialEvent socialEvent, JToken eventJson)
        {
            this.SocialEvent = socialEvent;
        }

        /// <summary>
        /// Populate fills the attribute-tagged properties, such as ScoreMultiplier from
        /// event_tuning._first_time_multiplier. ScoringType is read separately and expects the
        /// template to have an event_tuning object.
        /// </summary>
        internal virtual void ReadTemplate(JToken template)
        {
            TemplateReader.Populate(template, this);
            
            JToken eventTuning = template["event_tuning"];
            ScoringType = eventTuning.Value<string>("_scoring_type");
        }

        /// <summary>
        /// Copies the committed score through the setter, so it is clamped to this instance's
        /// MaxScore and raises ScoreChanged. A pending unconfirmed score is not copied.
        /// </summary>
        internal void CopyProgress(EventScoring other)
        {
            Score = other.Score;
            ScoreGained = other.ScoreGained;
            ScoringType = other.ScoringType;
            CopyProgressFrom(other);
        }

        public virtual bool IsEligibleForScoreMultiplier()
        {
            PlayerSave playerSave = GameApplication.Instance.World.GetGlobalComponent<PlayerSave>();
            return HasScoreMultiplier && playerSave.IsFirstTryOnCurrentMainLevel && !SocialEvent.GetRewarding().IsCompleted;
        }

        public virtual bool WasScoreMultiplierAwarded()
        {
            PlayerSave playerSave = GameApplication.Instance.World.GetGlobalComponent<PlayerSave>();
            return HasScoreMultiplier && playerSave.IsFirstTryOnPreviousMainLevel;
        }

        /// <summary>
        /// Example with multiplier 3 and eligibility: AddScore(5) records ScoreGained 5, then adds
        /// 15. Offline, Score goes from 10 to 25 at once; online, unconfirmedScore becomes 25 and
        /// Score waits for confirmation.
        /// </summary>
        public void AddScore(int addedScore, bool calculateChange = true, bool calculateMultiplier = true)
        {
            if (calculateChange)
                ScoreGained = addedScore;
            
            if (IsEligibleForScoreMultiplier() && calculateMultiplier)
                addedScore *= ScoreMultiplier;

            if (SocialEvent.IsOfflineEvent)
            {
                Score += addedScore;
            }
            else
            {
                // The pending total is not clamped here; clamping happens when ConfirmScore writes
                // it through the Score setter.
                unconfirmedScore = Score + addedScore;
            }
        }

        public void SubtractScore(int decreaseBy, bool calculateChange = true)
        {
            if (calculateChange)
                ScoreGained = -decreaseBy;
            
            if (SocialEvent.IsOfflineEvent)
            {
                Score -= decreaseBy;
            }
            else
            {
                unconfirmedScore = Score - decreaseBy;
            }
        }

        public void SetScore(int newScore, bool calculateChange = true)
        {
            // Records the difference from the committed score, e.g. 40 to 55 records 15.
            if (calculateChange)
                ScoreGained = newScore - Score;
            
            if (SocialEvent.IsOfflineEvent)
            {
                Score = newScore;
            }
            else
            {
                unconfirmedScore = newScore;
            }
        }

        /// <summary>
        /// Receives the level-finish answer and is ignored for offline events. A rejection discards
        /// the pending total and zeroes ScoreGained; a confirmation commits it through the clamping
        /// setter.
        /// </summary>
        public void ConfirmScore(bool confirmed)
        {
            if (!SocialEvent.IsOfflineEvent)
            {
                if (confirmed)
                {
                    if (unconfirmedScore.HasValue)
                    {
                        Score = unconfirmedScore.Value;
                    }
                }
                else
                {
                    unconfirmedScore = null;
                    ScoreGained = 0;
                }
            }
        }

        protected virtual void AddGeneralListeners()
        {
        }

        protected virtual void RemoveGeneralListeners()
        {
        }

        protected virtual void AddGameListeners()
        {
        }

        protected virtual void RemoveGameListeners()
        {
        }

        protected virtual void CopyProgressFrom(EventScoring other)
        {
        }
    }
}
