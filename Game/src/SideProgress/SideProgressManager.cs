/*
 * Keeps one side-progress event in step with the config table and the player save, and exposes it
 * to the battle pass screens and DLC loading. Every update, once the config, the level table and
 * the saves are all loaded, it runs load, stop, remove, add and start in that order. These steps
 * share the configured event, the active event, the BattlePass manager and SaveData, and each
 * persisting step calls SerializeAll. OnStart subscribes to the data table, the event manager, the
 * level line stream and connection changes, and OnStop undoes each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Game.Rewards;
using Game.SaveData;
using Game.Scripts.Events;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.SideProgress
{
    /// <summary>
    /// ConfiguredEvent is the event the save is set up for, with its level line, tiers and
    /// completed count. While its time window is open, ActiveEvent points to that same object;
    /// otherwise ActiveEvent is null.
    /// </summary>
    [ComponentSystem]
    public class SideProgressManager : PermanentComponent<SideProgressEventSaveData>, IBattlePassDataProvider, IDownloadableContent, IFastAccess
    {
        private TLELevelDataTable tleLevelDataTable;
        private EventManager eventManager;
        private LevelManager LevelManager { get; set; }

        /// <summary>
        /// Normally written through ActiveEvent so that NotifySet reports the change. StopEvent
        /// reads the field directly to clear IsActive before the property is nulled.
        /// </summary>
        private SideProgressEvent activeEvent;

        public SideProgressEvent ActiveEvent
        {
            get { return activeEvent; }
            private set { NotifySet(ref activeEvent, value, nameof(ActiveEvent)); }
        }

        private SideProgressEvent configuredEvent;

        public SideProgressEvent ConfiguredEvent
        {
            get { return configuredEvent; }
            private set { NotifySet(ref configuredEvent, value, nameof(ConfiguredEvent)); }
        }
        
        /// <summary>
        /// Raised only by StopEvent, with null event args.
        /// </summary>
        public event EventHandler EventEnded;

        public override void OnStart()
        {
            base.OnStart();

            tleLevelDataTable = World.GetGlobalComponent<TLELevelDataTable>();
            eventManager = World.GetGlobalComponent<EventManager>();
            LevelManager = World.GetGlobalComponent<LevelManager>();

            tleLevelDataTable.OnRefreshed += TLELevelDataTableRefreshed;
            eventManager.OnTLELevelEndFlowStarted += TLELevelEndFlowStarted;
            eventManager.OnBattlePassEventStartedShown += OnSideProgressEventStartedShown;

            // Level line changes for the side-progress level type are passed on only while an
            // event is configured. The filter reads configuredEvent at emit time, so
            // UpdateLevelLine never gets an update when there is no event to apply it to.
            disposables = new CompositeDisposable
            {
                LevelManager
                    .LevelLineChanged
                    .Where(_ => configuredEvent != null)
                    .Where(args => args.LevelType == LevelType.SideProgressEvent)
                    .Select(args => args.LevelLine)
                    .Subscribe(UpdateLevelLine)
            };

            easyOnline.OnConnectionStatusChanged += OnConnectionStatusChanged;
        }

        /// <summary>
        /// Detaches every handler added in OnStart and disposes the level line subscription.
        /// </summary>
        public override void OnStop()
        {
            tleLevelDataTable.OnRefreshed -= TLELevelDataTableRefreshed;
            eventManager.OnTLELevelEndFlowStarted -= TLELevelEndFlowStarted;
            eventManager.OnBattlePassEventStartedShown -= OnSideProgressEventStartedShown;

            easyOnline.OnConnectionStatusChanged -= OnConnectionStatusChanged;

            disposables?.Dispose();
            base.OnStop();
        }

        /// <summary>
        /// True only while an event is active and its narratives are not all completed.
        /// </summary>
        public bool CanScheduleNotifications()
        {
            return ActiveEvent != null && !IsEventCompleted();
        }

        /// <summary>
        /// Checks narrative completion for the campaign location of the active event.
        /// </summary>
        public bool IsEventCompleted()
        {
            var tleNarrative = World.GetGlobalComponent<SideProgressNarrative>();
            return tleNarrative.AllNarrativesCompleted(ActiveEventLocation);
        }

        /// <summary>
        /// StartEvent and LoadEvent also call this with the current status, so the event icon is
        /// fetched at once when already online, or later when the connection comes up.
        /// </summary>
        private void OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus status)
        {
            if (status == EasyOnlineComponent.EConnectionStatus.ONLINE &&
                ActiveEvent != null)
            {
                GaiaHandler.GetAndSaveAsset(IrisEventIconName).FireAndForgetTask();
            }
        }

        private void TLELevelDataTableRefreshed(object sender, EventArgs args)
        {
            InitBattlePass();
        }

        /// <summary>
        /// Does nothing until LoadEvent or AddEvent has created a BattlePassManager. It fills the
        /// tiers from the event levels, then unlocks tiers up to the saved completed count; that
        /// count is 0 when there is no entry.
        /// </summary>
        private void InitBattlePass()
        {
            if (BattlePass != null)
            {
                BattlePass.FillBattlePass(tleLevelDataTable.Levels);
                BattlePass.UnlockTiersUntil((int) PlayerSave.SaveData.LevelsCompleted.GetValueOrDefault(LevelType.SideProgressEvent));
            }
        }

        /// <summary>
        /// Flags the battle pass to be shown and unlocks tiers up to the number of the level being
        /// finished.
        /// </summary>
        private void TLELevelEndFlowStarted()
        {
            World.GetGlobalComponent<BattlePassDataProvider>().ShouldShowBattlePass = true;
            BattlePass.UnlockTiersUntil(LevelManager.CurrentLevel.Number);
        }

        /// <summary>
        /// Makes sure a life save entry exists for the event life currency.
        /// </summary>
        private void OnSideProgressEventStartedShown()
        {
            World.GetGlobalComponent<LifeManager>().SaveData.GetOrAddLifeSaveData(CurrencyType.SideProgressEventLife);
        }

        public override void OnUpdate()
        {
            UpdateActiveEvent();
        }

        /// <summary>
        /// Each of these properties looks up its global component on every access.
        /// </summary>
        private TLEConfigDataTable.TLEConfigData ConfigData => World.GetGlobalComponent<TLEConfigDataTable>().TLEConfig;
        private PlayerSave PlayerSave => World.GetGlobalComponent<PlayerSave>();
        private PlayerSaveStorage PlayerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();
        private EasyOnlineComponent easyOnline => World.GetGlobalComponent<EasyOnlineComponent>();
        private TimeManager TimeManager => World.GetGlobalComponent<TimeManager>();
        private LevelLine TLELevelLine => LevelManager.LevelLines[LevelType.SideProgressEvent];
        private CampaignDataTable campaignDataTable => World.GetGlobalComponent<CampaignDataTable>();

        public string ActiveEventName => ConfigData.TLEActiveEventName;
        private bool HasConfigEvent() => !string.IsNullOrEmpty(ConfigData.TLEActiveEventName);
        private bool IsConfigEventNew() => !HasParticipatedInEvent(ConfigData.TLEActiveEventName);
        private bool IsExpectedEvent(string eventName) => ConfigData.TLEActiveEventName == eventName;
        private bool IsExpectedToStart() => ConfigStartTime <= TimeManager.ServerNow;
        /// <summary>
        /// A forced end time takes precedence over the configured end. For example, with start
        /// 1000, end 2000 and now 1500, the event is expected to have started and not to have
        /// finished, so it counts as active.
        /// </summary>
        private bool IsExpectedToFinish() => (ForcedEndTime ?? ConfigEndTime) <= TimeManager.ServerNow;

        /// <summary>
        /// The config stores its start and end as Unix seconds.
        /// </summary>
        private DateTimeOffset ConfigStartTime => DateTimeOffset.FromUnixTimeSeconds(ConfigData.TLEStartTime);
        private DateTimeOffset ConfigEndTime => DateTimeOffset.FromUnixTimeSeconds(ConfigData.TLEEndTime);
        private DateTimeOffset? ForcedEndTime { get; set; }

        EventState IBattlePassDataProvider.EventCheckState
        {
            get => SaveData.EventCheckState;
            // The save and the network message happen only when the value actually changes, so
            // setting the same state again does nothing.
            set
            {
                if(value != SaveData.EventCheckState)
                {
                    SaveData.EventCheckState = value;
                    PlayerSaveStorage.SerializeAll();
                    TypedNetworkMessage<string>.Send(ENetworkMessageType.CHANGE_SPE_STATE, value.ToString(), 0u);
                }
            }
        }
        private IDisposable disposables;

        public BattlePassManager BattlePass { get; private set; }

        /// <summary>
        /// The active event name is included so that each event gets a separate id.
        /// </summary>
        string IBattlePassDataProvider.Id => "SideProgressManager-" + ActiveEventName;
        string IBattlePassDataProvider.UIEventId => string.Empty;
        IBattlePassSaveData IBattlePassDataProvider.SaveData => SaveData.BattlePass;
        IEnumerable<Tier> IBattlePassDataProvider.Tiers => BattlePass.Tiers;
        string IBattlePassDataProvider.TitleText => "UI.EventTitle_TLE_" + ActiveEventName;
        string IBattlePassDataProvider.Theme => string.Empty;
        IrisAssetPath IBattlePassDataProvider.EventStatusBg => null;
        int IBattlePassDataProvider.UnlockLevel => ConfigData.UnlockLevel;

        /// <summary>
        /// Null when no event is active.
        /// </summary>
        IEnumerable<string> IDownloadableContent.MandatoryDlcs => ((IDownloadableContent) ActiveEvent)?.MandatoryDlcs;
        IEnumerable<string> IDownloadableContent.AdditionalDlcs => ((IDownloadableContent) ActiveEvent)?.AdditionalDlcs;

        /// <summary>
        /// Single throws unless exactly one TLE location has the active event's prefixed name.
        /// </summary>
        public CampaignDataTable.LocationData ActiveEventLocation
		{
            get
			{
                if (ActiveEvent != null)
                {
                    List<CampaignDataTable.LocationData> tleLocations = campaignDataTable
                        .Locations
                        .Where(l => l.Type == CampaignDataTable.LocationType.TLE)
                        .ToList();
                    return tleLocations.Single(x => x.Id == ActiveEvent.NameWithTLEPrefix);
                }

                return null;
			}
		}

        public BattlePassType BattlePassType => BattlePassType.SIDEPROGRESS;
        /// <summary>
        /// These members assume there is an active event. Each completed level counts as one token;
        /// for example, 3 completed levels give 3 tokens, and the next tier requires 4.
        /// </summary>
        public DateTimeOffset EndTime => ActiveEvent.EndTime;

        public int CollectedTokens => ActiveEvent.LevelsCompleted;
        public int CollectedTokensForNextTier => 0;
        public int RequiredTokensForNextTier => ActiveEvent.LevelsCompleted + 1;
        public int LastUnlockedItemIndex => ActiveEvent.LevelsCompleted;

        /// <summary>
        /// The characters saved when the event started win over the config. The config values are
        /// used only while the saved ones are empty.
        /// </summary>
        public QuantifiedReward FreeFeaturedReward => string.IsNullOrEmpty(SaveData.FreeCharacter) ? CreateQuantifiedReward(ConfigData.FreeCharacter) : CreateQuantifiedReward(SaveData.FreeCharacter);
        public QuantifiedReward PremiumFeaturedReward => string.IsNullOrEmpty(SaveData.ExtraCharacter) ? CreateQuantifiedReward(ConfigData.ExtraCharacter) : CreateQuantifiedReward(SaveData.ExtraCharacter);

        public string IrisEventIconName => $"icon_event_{ActiveEvent.Name}.png";

        public HashSet<string> ParticipatedEventNames => SaveData.ParticipatedEventNames;
        public bool HasActiveEvent()
        {
            return ActiveEvent != null;
        }

        public bool IsEventRunning => HasActiveEvent();

        private QuantifiedReward CreateQuantifiedReward(string characterId) => new QuantifiedReward(new CharacterData{Id = characterId});

        /// <summary>
        /// The order matters. Load first rebuilds the event from the save so that the later steps
        /// can compare it against the config. When the config switches to a new event, stop raises
        /// EventEnded and remove clears the old event. Add and start then set up and begin the new
        /// event within the same update.
        /// </summary>
        private void UpdateActiveEvent()
        {
            bool isConfigLoaded = ConfigData != null;
            bool isTLEDataLoaded = tleLevelDataTable.Levels != null;
            bool arePLayerSavesLoaded = PlayerSaveStorage.IsLoaded;

            if(isConfigLoaded && isTLEDataLoaded && arePLayerSavesLoaded)
            {
                TryLoadEvent();
                TryStopEvent();
                TryRemoveEvent();
                TryAddEvent();
                TryStartEvent();
            }
        }
        
        private void TryLoadEvent()
        {
            // Runs once after the saves load, when the save names an event but none is in memory
            // yet.
            if(SaveData.ConfiguredEventName != null && ConfiguredEvent == null)
            {
                LoadEvent();
            }
        }
        
        /// <summary>
        /// Only a saved event that matches the config gets the real times. Any other saved event is
        /// rebuilt inactive with minimum times, and TryRemoveEvent clears it later in this update
        /// if the config names another event. Unlike TryStartEvent, this path does not require the
        /// event to be new, so an event the player already joined resumes if its window is open.
        /// </summary>
        private void LoadEvent()
        {
            DateTimeOffset startTime;
            DateTimeOffset endTime;
            bool isActive;

            if(IsExpectedEvent(SaveData.ConfiguredEventName))
            {
                startTime = ConfigStartTime;
                endTime = ConfigEndTime;
                isActive = IsExpectedToStart() && !IsExpectedToFinish();
            }
            else
            {
                startTime = DateTimeOffset.MinValue;
                endTime = DateTimeOffset.MinValue;
                isActive = false;
            }
            
            var configuredEvent = new SideProgressEvent(TLELevelLine, SaveData.ConfiguredEventName, startTime, endTime, isActive);
            ConfiguredEvent = configuredEvent;
            if(isActive)
            {
                ActiveEvent = configuredEvent;
                
                // ParticipatedEventNames is a set, so re-adding a resumed event leaves it
                // unchanged.
                SaveData.ParticipatedEventNames.Add(ActiveEvent.Name);
                OnConnectionStatusChanged(easyOnline.ConnectionStatus);
            }
            // The manager reads SaveData.BattlePass through the lambda, so it always sees the
            // current save object.
            BattlePass = new BattlePassManager(() => SaveData.BattlePass, PlayerSaveStorage, 30);
            
            InitBattlePass();
        }
        
        /// <summary>
        /// Writes to the field, because the stream filter has already checked that an event is
        /// configured.
        /// </summary>
        private void UpdateLevelLine(LevelLine levelLine)
        {
            configuredEvent.UpdateLevelLine(levelLine);
        }

        public bool IsEventActiveNow(string eventName)
        {
            return ActiveEvent?.Name == eventName;
        }

        public bool HasParticipatedInEvent(string eventName)
        {
            return SaveData.ParticipatedEventNames.Contains(eventName);
        }

        /// <summary>
        /// Marks the pass as purchased, unlocks every tier the player has already reached, and
        /// persists the change.
        /// </summary>
        public void PurchaseBattlePass()
        {
            BattlePass.IsPurchased = true;
            BattlePass.UnlockTiersUntil(ConfiguredEvent.LevelsCompleted);
            PlayerSaveStorage.SerializeAll();
        }

        /// <summary>
        /// A win resets the loss streak and a loss adds one. For example, three losses followed by
        /// a win leave the streak at 0.
        /// </summary>
        public void UpdateConsecutives(bool success)
        {
            if(success)
            {
                SaveData.EventConsecutiveLosses = 0;
            }
            else
            {
                SaveData.EventConsecutiveLosses++;
            }
        }

        /// <summary>
        /// Stops the event when the config is empty, names another event, has a start time still in
        /// the future, or has reached its end time.
        /// </summary>
        private void TryStopEvent()
        {
            if (ActiveEvent != null)
            {
                if (!HasConfigEvent() || !IsExpectedEvent(ConfiguredEvent.Name) || !IsExpectedToStart() || IsExpectedToFinish())
                {
                    StopEvent();
                }
            }
        }

        /// <summary>
        /// Removes the event only when the config names a different event. An empty config leaves
        /// the configured event and its progress in place.
        /// </summary>
        private void TryRemoveEvent()
        {
            if (ConfiguredEvent != null)
            {
                if (HasConfigEvent() && !IsExpectedEvent(ConfiguredEvent.Name))
                {
                    RemoveEvent();
                }
            }
        }

        /// <summary>
        /// ConfiguredEvent and its progress stay after this. TryStartEvent will not start the event
        /// again, because its name is already in ParticipatedEventNames.
        /// </summary>
        private void StopEvent()
        {
            activeEvent.IsActive = false;
            ActiveEvent = null;
            EventEnded?.Invoke(this, null);
        }

        /// <summary>
        /// Wipes everything tied to the old event: battle pass claim and purchase state, the whole
        /// action point balance, the saved names and characters, the check state and the level
        /// count. It persists all of this before dropping the manager.
        /// </summary>
        private void RemoveEvent()
        {
            ConfiguredEvent = null;
            ActiveEvent = null;

            BattlePass.FreeRewardClaimLevel = 0;
            BattlePass.ExtraRewardClaimLevel = 0;
            BattlePass.IsPurchased = false;

            var economy = World.GetGlobalComponent<Economy>();
            // Spending the full current balance brings the currency to zero.
            var balance = economy.GetBalance(CurrencyType.SideProgressActionPoint);
            economy.Spend(CurrencyType.SideProgressActionPoint, balance);

            SaveData.ConfiguredEventName = null;
            SaveData.FreeCharacter = null;
            SaveData.ExtraCharacter = null;
            SaveData.EventCheckState = EventState.None;
            PlayerSave.SaveData.LevelsCompleted[LevelType.SideProgressEvent] = 0;
            PlayerSaveStorage.SerializeAll();

            BattlePass = null;
        }

        private void TryAddEvent()
        {
            if (ConfiguredEvent == null)
            {
                if (HasConfigEvent())
                {
                    AddEvent();
                }
            }
        }

        /// <summary>
        /// IsConfigEventNew keeps an event the player already joined from being started a second
        /// time.
        /// </summary>
        private void TryStartEvent()
        {
            if (ActiveEvent == null)
            {
                if (HasConfigEvent() && IsConfigEventNew() && IsExpectedToStart() && !IsExpectedToFinish())
                {
                    StartEvent();
                }
            }
        }

        /// <summary>
        /// Creates the event inactive and resets the level count. It saves the event name so that
        /// LoadEvent can rebuild the event after a restart.
        /// </summary>
        private void AddEvent()
        {
            bool isActive = false;

            SideProgressEvent newEvent = new SideProgressEvent(TLELevelLine, ConfigData.TLEActiveEventName, ConfigStartTime, ConfigEndTime, isActive);
            ConfiguredEvent = newEvent;
            BattlePass = new BattlePassManager(()=>SaveData.BattlePass, PlayerSaveStorage, 30);
            
            InitBattlePass();
            
            SaveData.ConfiguredEventName = newEvent.Name;
            PlayerSave.SaveData.LevelsCompleted[LevelType.SideProgressEvent] = 0;
            PlayerSaveStorage.SerializeAll();
        }

        /// <summary>
        /// Copies the featured characters into the save, so later config changes do not alter the
        /// rewards of an event that has already started.
        /// </summary>
        private void StartEvent()
        {
            var eventToStart = ConfiguredEvent;
            eventToStart.IsActive = true;
            ActiveEvent = eventToStart;
            OnConnectionStatusChanged(easyOnline.ConnectionStatus);

            SaveData.ParticipatedEventNames.Add(eventToStart.Name);

            SaveData.FreeCharacter = ConfigData.FreeCharacter;
            SaveData.ExtraCharacter = ConfigData.ExtraCharacter;
            PlayerSaveStorage.SerializeAll();
        }
    }
}
