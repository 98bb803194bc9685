/*
 * Models a server-defined social event: the base class parses the event JSON and its embedded
 * template, tracks timing and validity, and delegates scoring and rewarding to two parts supplied
 * by the generic subclass. Init fills the fields, reads tournament and template data, initialises
 * scoring and rewarding, runs the OnInit hook, marks the event valid, then starts asset and DLC
 * downloads. OnStart and OnStop forward to scoring and rewarding, and Invalidate clears validity
 * before stopping. Readiness combines reflection-found assets with DLC checks for parts that
 * implement the asset and DLC interfaces.
 */
using Game.SocialEvents.TemplateReaders;
using Game.Tracking;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game.SocialEvents
{
    /// <summary>
    /// Creates both parts with new() so they exist before Init or JSON deserialization fills them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SocialEvent<TEventScoring, TEventRewarding> : SocialEvent
        where TEventScoring : Scoring.EventScoring, new() // Scoring Type
        where TEventRewarding : Rewarding.EventRewarding, new() // Reward Type
    {
        #region Json Properties

        [JsonProperty("Rewarding")]
        public TEventRewarding Rewarding { get; private set; } = new TEventRewarding();

        [JsonProperty("Scoring")]
        public TEventScoring Scoring { get; private set; } = new TEventScoring();
        #endregion

        protected SocialEvent()
        {
        }

        public override Scoring.EventScoring GetScoring()
        {
            return Scoring;
        }

        // To hand over to the specific event childs the tunings and progress on the event
        public override Rewarding.EventRewarding GetRewarding()
        {
            return Rewarding;
        }

        // Override the progress on the chield class
        protected abstract void CopyProgressFrom(SocialEvent<TEventScoring, TEventRewarding> other);

        /// <summary>
        /// Copies only when other has the same scoring and rewarding types; any other event is
        /// ignored. Scoring, then rewarding, then the subclass hook run in that order.
        /// </summary>
        internal sealed override void CopyProgressFrom(SocialEvent other)
        {
            SocialEvent<TEventScoring, TEventRewarding> otherSpecificEvent;
            if ((otherSpecificEvent = other as SocialEvent<TEventScoring, TEventRewarding>) != null)
            {
                Scoring.CopyProgress(otherSpecificEvent.Scoring);
                Rewarding.CopyProgress(otherSpecificEvent.Rewarding);
                CopyProgressFrom(otherSpecificEvent);
            }
        }
    }

    public abstract class SocialEvent
    {
        #region Known fields
        /// <summary>
        /// Key names matching the JsonProperty names used below.
        /// </summary>
        public const string k_Addons = "Addons";
        public const string k_EventId = "Id";
        public const string k_EventType = "Type";
        public const string k_Rewarding = "Rewarding";
        public const string k_Scoring = "Scoring";
        public const string k_Version = "Version";
        #endregion

        #region Template public fields
        public abstract int RequiredLevel { get; }
        public abstract Scoring.EventScoring GetScoring();
        public abstract Rewarding.EventRewarding GetRewarding();
        #endregion

        #region Json Properties
        [JsonProperty("Id")]
        public string Id { get; private set; }

        [JsonProperty("Type")]
        public string EventType { get; private set; }

        [JsonProperty("Version")]
        public int? Version { get; private set; }

        [JsonProperty("Addons")]
        public string Addons { get; private set; }
        #endregion

        #region Properties
        public string Name { get; private set; }
        public bool CanAutoParticipate { get; private set; }
        public bool IsOfflineEvent { get; private set; }
        public bool IsClanEvent { get; private set; }
        public string Status { get; private set; }



        /// <summary>
        /// React on all the user events (Scoring/loss). 
        /// Note that [disabled] Events will not react to events.
        /// </summary>
        public bool IsValid { get; private set; } = false;

        [JsonProperty]
        [EventTuning("_tag", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string Tag { get; private set; }

        /// <summary>
        /// StartTime is not a JSON property, so it is set only by Init; EndTime is serialized.
        /// </summary>
        public DateTimeOffset StartTime { get; private set; }

        [JsonProperty]
        public DateTimeOffset EndTime { get; private set; }

        /// <summary>
        /// Each access reads the server time again through Now, so these values change as time
        /// passes.
        /// </summary>
        public bool IsActive => IsStarted && !IsExpired;
        public bool IsExpired => EndTime < Now;

        public bool IsStarted => StartTime <= Now;

        // This is causing a crash when we are at logo screen and SEM has already queried for new events (which would start using obviously not ready TimeManager)
        private DateTimeOffset Now => GameApplication.Instance.World.GetGlobalComponent<Game.Components.TimeManager>().GetServerTimeStamp();
        #endregion

        internal void Init(JToken eventJson)
        {
            // The template arrives as a JSON string under _template and is parsed separately.
            JToken template = JToken.Parse(eventJson.Value<string>("_template"));
            JToken eventTuning = template["event_tuning"];
            JToken eventTournament = eventJson["tournament"];

            Id = eventJson.Value<string>("id");
            // Falls back to _condition._type when _event_type is absent.
            EventType = eventTuning.Value<string>("_event_type") ?? eventTuning["_condition"].Value<string>("_type"); //{DEV-18779} - Backup is for old event parameter.
            int eventVersion = eventJson.Value<int>("_version");

            // Id and EventType are always updated, but the rest runs only on the first Init or
            // when the incoming _version equals the stored one; a different version leaves every
            // other field and IsValid unchanged.
            if ((Version == null || Version == eventVersion))
            {
                Version = eventVersion;
                Addons = eventTuning.Value<string>("_addons") ?? string.Empty;
                Name = eventJson.Value<string>("name");
                IsClanEvent = eventJson.Value<string>("participation_type") == "clan";
                Status = eventJson.Value<string>("status");

                if (!DateTimeOffset.TryParse(eventJson.Value<string>("start_date"), out DateTimeOffset startTime))
                {
                    // An unparseable start date becomes MaxValue, so IsStarted stays false.
                    startTime = DateTimeOffset.MaxValue;
                }
                StartTime = startTime;

                if (!DateTimeOffset.TryParse(eventJson.Value<string>("end_date"), out DateTimeOffset endTime))
                {
                    // An unparseable end date becomes MinValue, so IsExpired is true and IsActive
                    // false.
                    endTime = DateTimeOffset.MinValue;
                }
                EndTime = endTime;
                
                CanAutoParticipate = eventTuning.Value<bool>("_auto_participate");
                IsOfflineEvent = eventTuning.Value<bool>("_offline");

                if (eventTournament != null && eventTournament.HasValues)
                {
                    ReadTournament(eventTournament);
                }
                // Template reading comes before the scoring and rewarding OnInit calls, and
                // IsValid is set only after OnInit so that RequestDLCToDownload, which checks it,
                // can act.
                ReadTemplate(template);
                GetScoring().OnInit(this, eventJson);
                GetRewarding().OnInit(this, eventJson);

                OnInit();
                IsValid = true;
                // Asset downloads run unawaited; callers learn of completion only through
                // HasAllIrisAsset.
                MoreAsync.FireAndForgetTask(DownloadIrisAssets());
                RequestDLCToDownload();
            }
        }

        /// <summary>
        /// Clears IsValid before OnStop, so scoring and rewarding stop on an event already marked
        /// invalid.
        /// </summary>
        internal void Invalidate()
        {
            IsValid = false;
            OnStop();
        }

        #region Temmplates
        private void ReadTournament(JToken tournament)
        {
            GetRewarding().ReadTournament(tournament);
        }

        private void ReadTemplate(JToken template)
        {
            TemplateReader.Populate(template, this);
            GetScoring().ReadTemplate(template);
            GetRewarding().ReadTemplate(template);
        }
        #endregion

        #region Events
        internal void OnStart()
        {
            GetScoring().OnStart();
            GetRewarding().OnStart();
        }

        internal void OnStop()
        {
            GetScoring().OnStop();
            GetRewarding().OnStop();
        }
        #endregion

        #region IrisAssets

        /// <summary>
        /// Caches only success: once true it stays true, while false triggers a full recheck on
        /// every call.
        /// </summary>
        bool hasAllIrisAsset = false;

        public bool HasAllIrisAsset()
        {
            if (!hasAllIrisAsset)
            {
                // A part that does not implement IHasIrisAsset counts as complete; if no part
                // implements it, the result is true.
                hasAllIrisAsset = true
                    && (!(this is IHasIrisAsset event_IrisAsset) || event_IrisAsset.HasAllAsset())
                    && (!(GetScoring() is IHasIrisAsset scoring_IrisAsset) || scoring_IrisAsset.HasAllAsset())
                    && (!(GetRewarding() is IHasIrisAsset rewarding_IrisAsset) || rewarding_IrisAsset.HasAllAsset())
                    ;
            }

            return hasAllIrisAsset;
        }

        public async Task<bool> DownloadIrisAssets()
        {
            // The event, scoring and rewarding downloads run concurrently; a part without assets
            // contributes a completed task.
            await Task.WhenAll(
                (this as IHasIrisAsset)?.Download() ?? Task.CompletedTask,
                (GetScoring() as IHasIrisAsset)?.Download() ?? Task.CompletedTask,
                (GetRewarding() as IHasIrisAsset)?.Download() ?? Task.CompletedTask
                );
            return HasAllIrisAsset();
        }
        #endregion

        #region IDownloadableContent
        public void RequestDLCToDownload()
        {
            if (IsValid)
            {
                // Events that are not IDownloadableContent count as ready and request nothing.
                var isContentReady = (this as IDownloadableContent)?.IsContentReady() ?? true;
                if (!isContentReady)
                {
                    // Recomputes the missing list, dependencies included, across mandatory and
                    // additional DLCs and queues it for background download.
                    IEnumerable<string> allMissingDlcs = DlcManager.Instance.GetMissingDlcWithDependencies((this as IDownloadableContent).AllDlcs().ToArray());
                    DlcManager.Instance.RequestBackgroundDownload(allMissingDlcs.ToArray());
                }
            }
        }

        public bool IsContentReady()
        {
            // Ready needs all Iris assets and every DLC; if assets are missing, the DLC check is
            // skipped.
            return HasAllIrisAsset() && ((this as IDownloadableContent)?.IsContentReady() ?? true);
        }
        #endregion

        protected virtual void OnInit()
        { }
        internal abstract void CopyProgressFrom(SocialEvent other);
        internal abstract GameTrackingComponent.IncomeSource GetTrackingIncomeSource();
        internal abstract GameTrackingComponent.TleType GetTrackingTleType();
        /// <summary>
        /// By default the tracked final score is the scoring part's Score; subclasses may override
        /// this.
        /// </summary>
        internal virtual int GetTrackingFinalScore() => GetScoring().Score;
        internal virtual GameTrackingComponent.WinStreakEventType GetTrackingWinStreakEventType() { return GameTrackingComponent.WinStreakEventType.NO_EVENT; }
    }
}
