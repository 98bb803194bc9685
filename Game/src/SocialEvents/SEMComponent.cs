/*
 * Keeps the player's time-limited social events by turning server JSON into concrete event objects
 * and storing them in offline or online saved dictionaries keyed by Id. The raw JSON is also
 * cached in local storage under the "SEMComponent" key, and events are removed when they expire.
 * ReceiveEvents only parses and stages a batch in receivedEvents. Nothing reaches the saved
 * dictionaries until ApplyAndCleanupEvents runs, which applies the batch, retries postponed
 * participation, reports content that has become ready and drops old events, in that order. Each
 * state change is pushed through a private Subject exposed as a read-only observable.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Rewards;
using Game.SaveData;
using Game.SocialEvents.Rewarding;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Game.Tracking;
using Game.Utils;
using Environment = System.Environment;

namespace Game.SocialEvents
{
    [Component("Online/SEMComponent", true)]
    public class SEMComponent : PermanentComponent<SEMComponentSaveData>, IFastAccess
    {
        #region REACTIVE PROPERTIES

        /// <summary>
        /// Only this component pushes values; callers subscribe through the matching IObservable
        /// property below.
        /// </summary>
        private readonly Subject<SocialEvent> removedSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<SocialEvent> updatedSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<SocialEvent> participatedSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<SocialEvent> invalidatedSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<Unit> receivedSocialEvents = new Subject<Unit>();
        private readonly Subject<SocialEvent> contentReady = new Subject<SocialEvent>();
        private readonly Subject<SocialEvent> postponeSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<SocialEvent> reloadSocialEvent = new Subject<SocialEvent>();
        private readonly Subject<Unit> onPostStarted = new Subject<Unit>();

        public IObservable<SocialEvent> ContentReady { get { return contentReady; } }
        public IObservable<SocialEvent> PostponeSocialEvent { get { return postponeSocialEvent; } }
        public IObservable<SocialEvent> ReloadSocialEvent { get { return reloadSocialEvent; } }
        public IObservable<SocialEvent> RemovedSocialEvent { get { return removedSocialEvent; } }
        public IObservable<SocialEvent> UpdatedSocialEvent { get { return updatedSocialEvent; } }
        public IObservable<SocialEvent> ParticipatedSocialEvent { get { return participatedSocialEvent; } }
        public IObservable<SocialEvent> InvalidatedSocialEvent { get { return invalidatedSocialEvent; } }
        public IObservable<Unit> ReceivedSocialEvents { get { return receivedSocialEvents; } }
        public IObservable<Unit> OnPostStarted { get { return onPostStarted; } }

        /// <summary>
        /// Merges the seven per-event streams and leaves out the Unit-typed ReceivedSocialEvents
        /// and OnPostStarted. Each get builds a new merged observable.
        /// </summary>
        public IObservable<SocialEvent> WhenSocialEventStateChanged
        {
            get
            {
                return Observable.Merge(
                    RemovedSocialEvent,
                    UpdatedSocialEvent,
                    ParticipatedSocialEvent,
                    InvalidatedSocialEvent,
                    ReloadSocialEvent,
                    PostponeSocialEvent,
                    ContentReady)
                ;
            }
        }

        #endregion

        #region PROPERTIES

        public bool ShouldShowEventDLCReminder { get; set; }
        public bool CanParticipate { get; set; }

        /// <summary>
        /// Offline events come first, then online ones. Before OnStart assigns onlineOnlySaveData,
        /// only offline events are returned. The sequence is lazy, so it reflects the dictionaries
        /// at the moment it is enumerated.
        /// </summary>
        private IEnumerable<SocialEvent> ActiveEvents 
        { 
            get
            {
                var offlineEvents = SaveData.OfflineEvents;
                var onlineEvents = onlineOnlySaveData?.OnlineEvents;
                return offlineEvents.Concat(onlineEvents ?? Enumerable.Empty<KeyValuePair<string, SocialEvent>>()).Select(kv => kv.Value);
            }
        }

        public IEnumerable<SocialEvent> PostponedEvents { get { return postponedEvents.Values; } }

        public IEnumerable<SocialEvent> MissingContentEvents { get { return ActiveEvents.Where(se => missingContentEventIds.Contains(se.Id)); } }
        /// <summary>
        /// An event appears here only if it is valid and its Id is not in missingContentEventIds.
        /// </summary>
        public IEnumerable<SocialEvent> ValidEvents { get { return ActiveEvents.Where(se => se.IsValid).Except(MissingContentEvents); } }
        /// <summary>
        /// An event still counts as running at exactly its end timestamp, because the comparison is
        /// &lt;=.
        /// </summary>
        public IEnumerable<SocialEvent> RunningEvents { get { return ValidEvents.Where(se => timeManager.GetTimeStamp() <= se.EndTime); } }

        public IEnumerable<EventRewarding> ValidRewardings { get { return ValidEvents.Select(se => se.GetRewarding()); } }

        #endregion

        #region MEMBERS

        /// <summary>
        /// Keyed by event Id, so postponing the same Id again replaces the earlier instance.
        /// </summary>
        Dictionary<string, SocialEvent> postponedEvents = new Dictionary<string, SocialEvent>();

        // the events ids those contents have not been downloaded correctly
        HashSet<string> missingContentEventIds = new HashSet<string>();

        // received not initialized events which waiting to be initialized and processed
        Dictionary<SocialEvent, JToken> receivedEvents = new Dictionary<SocialEvent, JToken>();

        #endregion

        #region MESSAGE RECEIVER

        /// <summary>
        /// Set back to true on every transition to ONLINE, so the online-only sweep runs once on
        /// the first applied batch after each connection.
        /// </summary>
        bool validateOnlineOnlyEvents = true;
        OnlineOnlySaveData onlineOnlySaveData;
        TimeManager timeManager;

        /// <summary>
        /// Accepts only a MessageJsonParam with a non-empty value. Any other message type, a null
        /// value or an empty token is ignored and nothing is signalled. The staged batch is not
        /// applied until ApplyAndCleanupEvents.
        /// </summary>
        public void ReceiveEvents(NetworkMessage msg)
        {
            var eventsJson = (msg as MessageJsonParam)?.Value;
                
            if (eventsJson == null || !eventsJson.HasValues)
                return;

            StoreEvents(eventsJson);

            receivedSocialEvents.OnNext(Unit.Default);
        }

        void StoreEvents(JToken eventsJson)
        {
            // A new batch replaces any earlier batch that was never applied.
            receivedEvents.Clear();

            foreach (JToken eventJson in eventsJson)
            {
                SocialEvent socialEvent;
                // Entries that cannot be instantiated are dropped without notice.
                if(CreateAndInitialize(eventJson, out socialEvent))
                {
                    receivedEvents.Add(socialEvent, eventJson);
                }
            }
        }

        bool CreateAndInitialize(JToken eventJson, out SocialEvent socialEvent)
        {
            socialEvent = null;

            // "_template" holds the event definition as a JSON string, parsed on its own, while
            // Init receives the outer token.
            var jwrapper = JToken.Parse(eventJson.Value<string>("_template"));
        
            if (jwrapper != null && jwrapper.HasValues)
            {
                // valid event json
                var tuning = jwrapper["event_tuning"];

                // new json-backward compatibility
                var type = tuning.Value<string>("_event_type") ?? tuning["_condition"].Value<string>("_type");

                socialEvent = TryToInstantiate(type);
                socialEvent?.Init(eventJson);
            }

            return socialEvent != null;
        }

        /// <summary>
        /// Any exception from the lookup or the construction is swallowed and yields null. This
        /// includes the case where no class matches and the type is null.
        /// </summary>
        public SocialEvent TryToInstantiate(string type)
        {
            SocialEvent event_instance = null;

            try
            {
                Type eventType = FindEventType(type);
                event_instance = (SocialEvent) SuperActivator.CreateInstance(eventType);
            }
            catch(Exception)
            {
            }

            return event_instance;
        }

        /// <summary>
        /// Matches on the simple class name, limited to SocialEvent subtypes in the executing
        /// assembly whose full name starts with the ConcreteEvents namespace. With no match it
        /// returns null; with several matches, the first in reflection order wins.
        /// </summary>
        private Type FindEventType(string typeName)
        {
            Type eventType = null;

            var types = Assembly.GetExecutingAssembly().DefinedTypes
                .Where(t => t.Name == typeName)
                .Where(t => t.FullName.StartsWith("Game.SocialEvents.ConcreteEvents."))
                .Where(t => typeof(SocialEvent).IsAssignableFrom(t))
                .ToList();
            if (types.Count == 0)
                return eventType;

            eventType = types.First().AsType();
            if (types.Count > 1)
            {
                var typenames = string.Join(Environment.NewLine, types.Select(t=>t.FullName));
            }

            return eventType;
        }

        void ApplyEvents()
        {
            if (receivedEvents.Any())
            {
                // ACTIVATE_SEM_EVENTS is sent once for each non-empty batch that is applied.
                TypedNetworkMessage<object>.Send(ENetworkMessageType.ACTIVATE_SEM_EVENTS, 0);

                var updateEvents = receivedEvents.Keys.Where(rec => GetOutDatedEventOf(rec) != null).ToArray();
                UpdateEvents(updateEvents);

                // Only events whose Id matches no held event are added. A received event with the
                // same Id and version as a valid held one is neither updated nor added, so it is
                // dropped when the batch is cleared.
                var addEvents = receivedEvents.Keys.Where(rec => !ActiveEvents.Any(act => act.Id == rec.Id)).ToArray();
                AddEvents(addEvents);

                // This reads receivedEvents, so it must run before the batch is cleared.
                ValidateOnlineOnlyEvents();

                receivedEvents.Clear();
            }
        }

        /// <summary>
        /// Invalidates every online-only event whose Id is absent from the current batch.
        /// Invalidated events stay in OnlineEvents; only their cached JSON is removed.
        /// </summary>
        private void ValidateOnlineOnlyEvents()
        {
            if (validateOnlineOnlyEvents)
            {
                validateOnlineOnlyEvents = false;
                onlineOnlySaveData.OnlineEvents.Values.ForEach(se =>
                {
                    if (receivedEvents.None(kv => kv.Key.Id == se.Id))
                    {
                        InvalidateEvent(se);
                    }
                });
            }
        }

        public void Serialize()
        {
            World.GetGlobalComponent<PlayerSaveStorage>().Serialize(this);
        }
        #endregion

        #region REMOVING

        /// <summary>
        /// Each event is taken out, uncached and then announced, so subscribers see it already
        /// gone.
        /// </summary>
        void RemoveEvents(params SocialEvent[] removeEvents)
        {
            foreach (var removeEvent in removeEvents)
            {
                RemoveEvent(removeEvent);
                RemoveFromCache(removeEvent);
                removedSocialEvent.OnNext(removeEvent);
            }
        }

        /// <summary>
        /// Only a valid event is removed from its dictionary, but every event passed in is
        /// invalidated. The validity check has to come before Invalidate.
        /// </summary>
        void RemoveEvent(SocialEvent socialEvent)
        {
            if (socialEvent.IsValid)
            {
                var collection = GetCollectionOf(socialEvent);
                collection.Remove(socialEvent.Id);
            }
            socialEvent.Invalidate();
        }

        void RemoveFromCache(SocialEvent socialEvent)
        {
            // A single JObject under "SEMComponent" holds every cached event's JSON, keyed by
            // event Id.
            using (var storage = new LocalStorageAccessor<JObject>("SEMComponent"))
            {
                storage.Value.Remove(socialEvent.Id);
            }
        }

        #endregion

        #region ADDING

        /// <summary>
        /// Caching happens whether or not participation succeeds. An event that cannot participate
        /// yet goes to the postponed set instead of a dictionary.
        /// </summary>
        void AddEvents(SocialEvent[] addEvents)
        {
            foreach (var addEvent in addEvents)
            {
                AddToCache(addEvent);

                var isParticipatedSuccessfully = TryParticipateEvent(addEvent);
                if (!isParticipatedSuccessfully)
                {
                    PostponeParticipation(addEvent);
                    continue;
                }
            }
        }

        /// <summary>
        /// Invalid events are ignored. A valid event leaves the postponed set, is stored or
        /// overwritten by Id and is started. If its content is not ready, it is flagged as missing,
        /// which hides it from ValidEvents until CheckMissingContentEvents finds it ready.
        /// </summary>
        void AddEvent(SocialEvent socialEvent)
        {
            if (socialEvent.IsValid)
            {
                postponedEvents.Remove(socialEvent.Id);
                var collection = GetCollectionOf(socialEvent);
                collection[socialEvent.Id] = socialEvent;
                socialEvent.OnStart();
                if (!socialEvent.IsContentReady())
                {
                    missingContentEventIds.Add(socialEvent.Id);
                }
            }
        }

        /// <summary>
        /// The JSON comes from the staged batch, so an event that is not in receivedEvents is not
        /// cached.
        /// </summary>
        void AddToCache(SocialEvent socialEvent)
        {
            JToken eventJson;
            if (receivedEvents.TryGetValue(socialEvent, out eventJson))
            {
                using (var storage = new LocalStorageAccessor<JObject>("SEMComponent"))
                {
                    storage.Value[socialEvent.Id] = eventJson;
                }
            }
        }

        #endregion

        #region UPDATING

        /// <summary>
        /// Progress is copied before the old instance is removed, because removal invalidates it.
        /// The new event then goes straight through AddEvent, which skips the participation checks
        /// and the PARTICIPATE_EVENT message.
        /// </summary>
        void UpdateEvents(SocialEvent[] updateEvents)
        {
            foreach (var newEvent in updateEvents)
            {
                World.GetGlobalComponent<GameTrackingComponent>().TimeLimitedEvent(
                 GameTrackingComponent.TleActions.EVENT_UPDATED, newEvent.Id, newEvent.Version ?? 0, newEvent.GetTrackingTleType(), 0);

                var outdatedEvent = GetOutDatedEventOf(newEvent);

                newEvent.CopyProgressFrom(outdatedEvent);

                RemoveEvent(outdatedEvent);
                RemoveFromCache(outdatedEvent);

                AddEvent(newEvent);
                AddToCache(newEvent);

                updatedSocialEvent.OnNext(newEvent);
            }
        }

        /// <summary>
        /// Matches a held event with the same Id that is either invalid or has a lower version,
        /// when both versions are non-null. For example, held version 2 and received version 3
        /// gives an update; held version 2 and received version 2, or a null version on either
        /// side, gives none while the held event is valid.
        /// </summary>
        SocialEvent GetOutDatedEventOf(SocialEvent socialEvent)
        {
            return ActiveEvents.FirstOrDefault(act => act.Id == socialEvent.Id
            && ((act.Version < socialEvent.Version && act.Version != null && socialEvent.Version != null)
            || !act.IsValid));
        }

        #endregion

        #region HELPER

        /// <summary>
        /// Offline events live in this component's save data, and online ones in
        /// OnlineOnlyComponent's save data, which is assigned only in OnStart.
        /// </summary>
        Dictionary<string, SocialEvent> GetCollectionOf(SocialEvent socialEvent)
        {
            return socialEvent.IsOfflineEvent ? SaveData.OfflineEvents : onlineOnlySaveData.OnlineEvents;
        }

        #endregion

        #region PARTICIPATING

        /// <summary>
        /// Three things must all hold: the event allows auto-participation, its content is ready,
        /// and the component-wide CanParticipate flag is set. A false result means nothing was sent
        /// or stored.
        /// </summary>
        bool TryParticipateEvent(SocialEvent socialEvent)
        {
            var isParticipated = socialEvent.CanAutoParticipate && socialEvent.IsContentReady() && CanParticipate;
            if (isParticipated)
            {
                ParticipateEvent(socialEvent);
            }
            return isParticipated;
        }

        /// <summary>
        /// Sends the join message with the event Id, tracks the automatic join, stores the event
        /// and only then notifies subscribers.
        /// </summary>
        void ParticipateEvent(SocialEvent socialEvent)
        {
            TypedNetworkMessage<string>.Send(ENetworkMessageType.PARTICIPATE_EVENT, socialEvent.Id);
            World.GetGlobalComponent<GameTrackingComponent>().TimeLimitedEvent(
                GameTrackingComponent.TleActions.JOIN_TLE_AUTOMATICALLY, socialEvent.Id, socialEvent.Version ?? 0, socialEvent.GetTrackingTleType(), 0);
            AddEvent(socialEvent);
            participatedSocialEvent.OnNext(socialEvent);
        }

        /// <summary>
        /// Raises the reminder flag for every postponed event.
        /// </summary>
        void PostponeParticipation(SocialEvent socialEvent)
        {
            ShouldShowEventDLCReminder = true;
            postponedEvents[socialEvent.Id] = socialEvent;
            postponeSocialEvent.OnNext(socialEvent);
        }

        #endregion

        #region EXPIRING
        
        /// <summary>
        /// Completion is tracked with the final score before anything else. When online, an RPC
        /// asks for rewards, with 5000 passed as the timeout. A reply with content grants rewards
        /// and removes the event, and an empty reply invalidates it. A null or non-JSON reply
        /// leaves the event as it is and returns null. When offline, the event is invalidated and
        /// null is returned.
        /// </summary>
        public async Task<IEnumerable<QuantifiedReward>> ExpireSocialEvent(SocialEvent socialEvent)
        {
            IEnumerable<QuantifiedReward> rewards = null;

            World.GetGlobalComponent<GameTrackingComponent>().TimeLimitedEvent(
                    GameTrackingComponent.TleActions.EVENT_COMPLETED_ENDED, socialEvent.Id, socialEvent.Version ?? 0, socialEvent.GetTrackingTleType(), socialEvent.GetTrackingFinalScore());

            if (World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                var msg = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.REWARD_EVENT, socialEvent.Id, 5000) as MessageJsonParam;

                if (msg != null)
                {
                    if (msg.Value.HasValues)
                    {
                        rewards = EventRewardProcessed(msg.Value, socialEvent);
                    }
                    else
                    {
                        InvalidateEvent(socialEvent);
                    }
                }
            }
            else
            {
                InvalidateEvent(socialEvent);
            }

            return rewards;
        }

        /// <summary>
        /// The event is removed before rewards are granted. A reply without a "rewards" key still
        /// removes the event and returns an empty sequence rather than null.
        /// </summary>
        private IEnumerable<QuantifiedReward> EventRewardProcessed(JToken msgValue, SocialEvent socialEvent)
        {
            RemoveEvents(socialEvent);

            var rewardServer = World.GetGlobalComponent<RewardFacade>();

            var rewards = Enumerable.Empty<QuantifiedReward>();
            JToken rewd_token;
            if ((rewd_token = msgValue["rewards"]) != null)
            {
                rewards = rewardServer.ParseQuantifiedRewards(rewd_token);
            }

            rewards.ForEach(qr => rewardServer.Add(qr));
            return rewards;
        }

        /// <summary>
        /// Unlike RemoveEvent, this leaves the event in its dictionary. It only invalidates the
        /// event, notifies subscribers and drops the cached JSON.
        /// </summary>
        void InvalidateEvent(SocialEvent socialEvent)
        {
            socialEvent.Invalidate();
            invalidatedSocialEvent.OnNext(socialEvent);
            RemoveFromCache(socialEvent);
        }

        #endregion

        #region LOCAL

        void CheckPostponedEvents()
        {
            // ToArray takes a snapshot because a successful participation removes the entry from
            // postponedEvents through AddEvent. A failed retry stays postponed and does not fire
            // postponeSocialEvent again.
            PostponedEvents.ToArray().ForEach(se => TryParticipateEvent(se));
        }

        void CheckMissingContentEvents()
        {
            foreach (var missingEvent in MissingContentEvents.ToArray())
            {
                // Invalid events keep their Id in the missing set. A ready event leaves the set,
                // which makes it part of ValidEvents before contentReady fires.
                if (missingEvent.IsValid && missingEvent.IsContentReady())
                {
                    missingContentEventIds.Remove(missingEvent.Id);
                    contentReady.OnNext(missingEvent);
                }
            }
        }

        void CleanupEvents()
        {
            // For example, with CleanupEventAfterEndInDays set to 7, an event whose elapsed time
            // since EndTime is 8 days is removed. One at exactly 7 days is kept, because the
            // comparison is strict.
            var maxElapsedTime = TimeSpan.FromDays(World.GetGlobalComponent<ConfigDataTable>().Config.CleanupEventAfterEndInDays);
            var expiredEvents = ActiveEvents.Where(se => timeManager.GetElapsedTime(se.EndTime) > maxElapsedTime).ToArray();
            RemoveEvents(expiredEvents);
        }
        #endregion

        #region BEHAVIOUR

        /// <summary>
        /// onlineOnlySaveData must be assigned before ActiveEvents can include online events.
        /// RemoveEvent then runs on a ToArray snapshot of every held event before base.OnStart,
        /// because it changes the dictionaries being enumerated.
        /// </summary>
        public override void OnStart()
        {
            onlineOnlySaveData = World.GetGlobalComponent<OnlineOnlyComponent>().SaveData;
            timeManager = World.GetGlobalComponent<TimeManager>();

            ActiveEvents.ToArray().ForEach(RemoveEvent);
            base.OnStart();

            World.GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged += OnConnectionStatusChanged;
        }

        public override void OnPostStart()
        {
            // This is posted to the world context rather than run inline. The missing-content set
            // is rebuilt from scratch after the cache reload, and onPostStarted fires last.
            GameApplication.Instance.World.Context.Post(() =>
            {
                LoadFromLocalStorage();
                missingContentEventIds = ActiveEvents
                    .Where(se => se.IsValid && !se.IsContentReady())
                    .Select(se => se.Id)
                    .ToHashSet();

                onPostStarted.OnNext(Unit.Default);
            });
        }

        public override void OnStop()
        {
            base.OnStop();
            World.GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= OnConnectionStatusChanged;
        }

        /// <summary>
        /// Applying comes first so that new and updated events exist before postponed retries. The
        /// missing-content check follows so it also sees events added in this pass, and cleanup
        /// comes last.
        /// </summary>
        public void ApplyAndCleanupEvents()
        {
            ApplyEvents();
            CheckPostponedEvents();
            CheckMissingContentEvents();
            CleanupEvents();
        }

        /// <summary>
        /// A missing cache entry gives null, and then every event is skipped. Each held event that
        /// has cached JSON is re-initialized from it. Only events still valid after Init are
        /// started and announced on reloadSocialEvent.
        /// </summary>
        void LoadFromLocalStorage()
        {
            var loadedData = World.GetLocalStorage().Get("SEMComponent", (JObject) null);

            foreach (var socialEvent in ActiveEvents)
            {
                var token = loadedData?.GetValue(socialEvent.Id ?? "");
                if (token != null)
                {
                    socialEvent.Init(token);
                    if (socialEvent.IsValid)
                    {
                        socialEvent.OnStart();
                        reloadSocialEvent.OnNext(socialEvent);
                    }
                }
            }
        }

        public List<string> GetCachedEventIds()
        {
            List<string> res;
            using (var storage = new LocalStorageAccessor<JObject>("SEMComponent"))
            {
                // The property names of the cached JObject are the event Ids.
                res = storage.Value.Properties().Select(prop => prop.Name).ToList();
            }
            return res;
        }

        /// <summary>
        /// Going OFFLINE discards the staged batch so it is never applied. Going ONLINE starts
        /// asset downloads, without awaiting them, for valid missing-content and postponed events,
        /// and re-arms the online-only sweep. Other states change nothing.
        /// </summary>
        private void OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus state)
        {
            if(state == EasyOnlineComponent.EConnectionStatus.OFFLINE)
            {
                receivedEvents.Clear();
            }
            else if (state == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                MissingContentEvents.Where(se => se.IsValid).ToArray().ForEach(se => se.DownloadIrisAssets().FireAndForgetTask());
                PostponedEvents.Where(se => se.IsValid).ToArray().ForEach(se => se.DownloadIrisAssets().FireAndForgetTask());
                validateOnlineOnlyEvents = true;
            }
        }

        #endregion
    }
}
