/*
 * Runs the tutorial sequence and keeps finished tutorial IDs in persistent save data. Booters with
 * a Condition start their tutorial from that condition's callback; booters without one form the
 * hard chain, which TryToStartNextTutorial walks in list order. Only one tutorial runs at a time,
 * as CurrentTutorial. Finishing it marks it done, drops its booters, saves, and tries the next
 * hard tutorial. OnStart fixes the A/B variant once and initializes the tutorial and level tables
 * with it. A local-storage record kept across focus changes lets an interrupted tutorial be
 * reported when CaptainPlanet initializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Utils;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Levels;
using Game.Online;
using Game.SaveData;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tracking.DataClasses;
using System.Collections;
using Game.Narrative;
using Ixtarex.Firebase.Crashlytics;
using Newtonsoft.Json;

namespace Game.Tutorials
{
    [Component(PoolName = "Tutorials/TutorialManager", Global = false)]
    public class TutorialManager : PermanentComponent<TutorialManagerSaveData>
    {
        // Static
        [Debug("Tutorial")]
        public static bool EnableTutorial { get; set; } = true;
        public const string kFirstCharacterUnlockTutorialPOI = "Loc1_Building1";

        public string kNarrativeIntroTutorialNarrativeID
        {
            get
            {
                // A and ALT share the A narrative. Any other value, including a null ABVersion, is
                // logged to Crashlytics and then thrown.
                switch (SaveData.ABVersion)
                {
                    case TutorialABTestVersion.A:
                        return "Loc1_Welcome_TutorialA_Narrative";
                    case TutorialABTestVersion.B:
                        return "Loc1_Welcome_TutorialB_Narrative";
                    case TutorialABTestVersion.ALT:
                        return "Loc1_Welcome_TutorialA_Narrative";
                    default:
                        FirebaseCrashlytics.Instance.RecordException(new ArgumentOutOfRangeException(nameof(SaveData.ABVersion)));
                        throw new ArgumentOutOfRangeException(nameof(SaveData.ABVersion));
                }
            }
        }
        
        // Properties
        public ITutorial CurrentTutorial { get; private set; }
        public List<Booter> TutorialBooters { get; private set; }
        /// <summary>
        /// Booters with no Condition are the hard tutorials. They are started only through
        /// TryToStartNextTutorial, and StartTutorial refuses them once LevelManager has no next
        /// main level.
        /// </summary>
        public IEnumerable<Booter> HardTutorialBooters => TutorialBooters.Where(tb => tb.Condition == null);

        // Components
        public override void OnStart()
        {
            FirebaseCrashlytics.Instance.Log($"TutorialManager.OnStart start");
            base.OnStart();
            GameApplication.Instance.AppFocusLost += OnAppFocusLost;
            GameApplication.Instance.AppFocusGained += OnAppFocusGained;

            var eventManager = World.GetGlobalComponent<EventManager>();
            
            // Init ABTestVersion
            if (SaveData.ABVersion == null)
            {
                // ABVersion is null here, so ABTestVersion falls through to the config value.
                // Storing it in save data keeps the same variant on later starts.
                TutorialABTestVersion ABVersion = ABTestVersion();
                SaveData.ABVersion = ABVersion;
                FirebaseCrashlytics.Instance.Log($"TutorialManager.OnStart SaveData.ABVersion={SaveData.ABVersion}");
            }
            
            World.GetGlobalComponent<TutorialsDataTable>().InitTutorials(SaveData.ABVersion);
            World.GetGlobalComponent<LevelDataTable>().InitLevels(SaveData.ABVersion);
            
            // Does nothing while TutorialBooters is null; TryToStartNextTutorial installs the list
            // and activates it at that point.
            ActivateTutorialBooters();
            
            eventManager.OnCaptainPlanetInitialized += OnCaptainPlanetInitialized;
            eventManager.OnGameRestart += OnGameRestart;
            
            FirebaseCrashlytics.Instance.Log($"TutorialManager.OnStart end");
        }

        private void OnGameRestart(GameRestartEventArgs args)
        {
            FirebaseCrashlytics.Instance.Log($"TutorialManager.OnGameRestart");
            
            // Only a profile reload tears down tutorial state. Other restart causes leave the
            // running tutorial and the booters untouched.
            if (args.RestartCause == EventManager.GameRestartCause.ProfileReload)
            {
                CurrentTutorial?.CancelTutorial();
                DeactivateTutorialBooters();
                TutorialBooters = null; // Clear to avoid recalling ApplyFlow
            }
        }

        public void OnCaptainPlanetInitialized(bool initialized)
        {
            using (var currentTutorialData = new LocalStorageAccessor<CurrentTutorialData>(nameof(CurrentTutorial)))
            {
                // A non-empty Id means OnAppFocusLost stored a running tutorial that no later
                // OnAppFocusGained cleared. That tutorial is reported as interrupted, with its
                // saved progress.
                if (!string.IsNullOrEmpty(currentTutorialData.Value.Id))
                {
                    TutorialInteractionArgs ta = new TutorialInteractionArgs { tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_INTERRUPTED, tutorialProgress = currentTutorialData.Value.Progress };
                    World.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().TutorialInteraction(ta);
                }
                // The entry is removed and storage is saved when the accessor is disposed, so each
                // stored interruption is reported at most once.
                currentTutorialData.DisposeAction = LocalStorageAction.RemoveAndSave;
            }
        }

        public override void OnStop()
        {
            FirebaseCrashlytics.Instance.Log($"TutorialManager.OnStop start");
            DeactivateTutorialBooters();
            GameApplication.Instance.AppFocusLost -= OnAppFocusLost;
            GameApplication.Instance.AppFocusGained -= OnAppFocusGained;
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnGameRestart -= OnGameRestart;
            base.OnStop();
            FirebaseCrashlytics.Instance.Log($"TutorialManager.OnStop end");
        }

        private void OnAppFocusLost()
        {
            FirebaseCrashlytics.Instance.Log($"TutorialManager/AppFocusLost");
            // Records the running tutorial's ID and last tracked progress in local storage, but
            // only once tracking holds a progress other than NONE.
            if (CurrentTutorial != null && World.GetGlobalComponent<GameTrackingComponent>().LastStartedTutorialProgress != GameTrackingComponent.TutorialProgress.NONE)
            {
                using (var currentTutorialDataAccessor = new LocalStorageAccessor<CurrentTutorialData>(nameof(CurrentTutorial)))
                {
                    currentTutorialDataAccessor.Value.Id = CurrentTutorial.ID;
                    currentTutorialDataAccessor.Value.Progress = World.GetGlobalComponent<GameTrackingComponent>().LastStartedTutorialProgress;
                }
            }
            
            CurrentTutorial?.OnAppFocusLost();
        }

        private void OnAppFocusGained()
        {
            FirebaseCrashlytics.Instance.Log($"TutorialManager/AppFocusGained");
            using (var currentTutorialData = new LocalStorageAccessor<CurrentTutorialData>(nameof(CurrentTutorial)))
            {
                // Regaining focus discards the record, so OnCaptainPlanetInitialized reports only
                // an interruption where focus never returned.
                currentTutorialData.DisposeAction = LocalStorageAction.RemoveAndSave;
            }
        }

        // Activation
        private void ActivateTutorialBooters()
        {
            if (TutorialBooters == null)
            {
                return;
            }
            
            // Each conditional booter's Condition gets a callback that tries to start its
            // tutorial. StartTutorial itself decides whether that start is allowed.
            foreach (var tutorialBooter in TutorialBooters.Where(tb => tb.Condition != null))
            {
                tutorialBooter.Condition.Activate(() => StartTutorial(tutorialBooter));
            }
        }

        private void DeactivateTutorialBooters()
        {
            if (TutorialBooters == null)
            {
                return;
            }
            
            foreach (var tutorialBooter in TutorialBooters.Where(tb => tb.Condition != null))
            {
                tutorialBooter.Condition.Deactivate();
            }
        }

        public bool IsTutorialStarted(string tutorialId)
        {
            bool tutorialStarted = IsTutorialFinished(tutorialId) || CurrentTutorial?.ID == tutorialId;
            return tutorialStarted;
        }

        // Tutorials
        private void StartTutorial(Booter tutorialBooter)
        {
            // The request is silently ignored while another tutorial runs, when the tutorial is
            // already finished, when tutorials are disabled, or for a hard booter when there is no
            // next main level.
            if (CurrentTutorial == null)
            {
                if (!IsTutorialFinished(tutorialBooter.TutorialID))
                {
                    bool shouldStart = EnableTutorial && (World.GetGlobalComponent<LevelManager>().HasNextLevel(LevelType.Main) || !HardTutorialBooters.Contains(tutorialBooter));
                    if (shouldStart)
                    {
                        World.GetGlobalComponent<EventManager>().TutorialReset?.Invoke();
                        CurrentTutorial = tutorialBooter.Constructor(tutorialBooter);
                        // Subscribing before Start means a tutorial that finishes or cancels
                        // during Start still reaches these handlers.
                        CurrentTutorial.OnFinished += OnTutorialFinished;
                        CurrentTutorial.OnCancelled += OnTutorialCancelled;
                        
                        FirebaseCrashlytics.Instance.SetCustomKey("LastTutorial", CurrentTutorial.ID);
                        CurrentTutorial.Start();
                    }
                }
            }
        }

        public bool IsTutorialFinished(string tutorialId)
        {
            bool tutorialFinished = false;
            if (tutorialId != null)
            {
                var finishedTutorials = SaveData.FinishedTutorials;
                if (finishedTutorials != null)
                {
                    tutorialFinished = finishedTutorials.Contains(tutorialId);
                }
            }
            return tutorialFinished;
        }

        public void SetTutorialFinished(string tutorialId)
        {
            if (tutorialId == null)
            {
                return;
            }
            
            SaveData.FinishedTutorials.Add(tutorialId);
            // The ID is added to the save data and also sent as a FINISH_TUTORIAL network message.
            TypedNetworkMessage<string>.Send(ENetworkMessageType.FINISH_TUTORIAL, tutorialId);
        }

        void OnTutorialFinished()
        {
            CurrentTutorial.OnFinished -= OnTutorialFinished;
            CurrentTutorial.OnCancelled -= OnTutorialCancelled;

            // When an EventID is set, it is what gets recorded as finished. Booters, however, are
            // removed by the tutorial's own ID.
            string finishedTutorialId = CurrentTutorial.EventID ?? CurrentTutorial.ID;
            SetTutorialFinished(finishedTutorialId);
            // This must run before CurrentTutorial is cleared, because the lambda reads
            // CurrentTutorial.ID.
            TutorialBooters.RemoveAll(tb => tb.TutorialID == CurrentTutorial.ID);
            CurrentTutorial = null;

            World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            TryToStartNextTutorial();
        }

        void OnTutorialCancelled()
        {
            CurrentTutorial.OnFinished -= OnTutorialFinished;
            CurrentTutorial.OnCancelled -= OnTutorialCancelled;
            // Cancelling neither marks the tutorial finished nor removes its booters, so the
            // tutorial stays eligible to start again.
            CurrentTutorial = null;
        }

        public void TryToStartNextTutorial(List<Booter> booters = null)
        {
            // The booters argument is used only when no list is installed, which means the first
            // call or the first call after a profile reload. Later calls keep the existing list.
            if (TutorialBooters == null && booters != null)
            {
                CreateTutorialBooters(booters);
            }

            // Picks the first hard booter, in list order, whose tutorial is not finished. For
            // example, with hard booters X then Y and X finished, Y is started.
            var firstUnfiishedTutorial = TutorialBooters.Where(tb => tb.Condition == null).Where(tb => !SaveData.FinishedTutorials.Contains(tb.TutorialID)).FirstOrDefault();
            if (firstUnfiishedTutorial != null)
            {
                StartTutorial(firstUnfiishedTutorial);
            }
        }

        /// <summary>
        /// Finished hard booters are also removed from the list, so an empty remainder gives true,
        /// as does one where every tutorial is finished.
        /// </summary>
        public bool IsHardTutorialEnded()
        {
            // List can be null and initialized after
            return TutorialBooters?.Where(tb => tb.Condition == null).All(tb => SaveData.FinishedTutorials.Contains(tb.TutorialID)) ?? true;
        }

        private void CreateTutorialBooters(List<Booter> booters)
        {
            // The caller's list object itself is kept, so the RemoveAll in OnTutorialFinished also
            // changes the caller's list.
            TutorialBooters = booters;
            ActivateTutorialBooters();
        }
        
        /// <summary>
        /// Reading kNarrativeIntroTutorialNarrativeID throws when ABVersion is not a known variant,
        /// and the same applies in NarrativeToPoi.
        /// </summary>
        public string PoiToNarrative(string poiId)
        {
            if (poiId == kFirstCharacterUnlockTutorialPOI)
            {
                return kNarrativeIntroTutorialNarrativeID;
            }

            return null;
        }

        public string NarrativeToPoi(string narrativeId)
        {
            if (narrativeId == kNarrativeIntroTutorialNarrativeID)
            {
                return kFirstCharacterUnlockTutorialPOI;
            }

            return null;
        }

        private TutorialABTestVersion ABTestVersion()
        {
            // OnStart calls this only when SaveData.ABVersion is null, so there the config value
            // is what gets returned.
            return SaveData.ABVersion ?? GetConfigABTestVersion();
        }
        
        private TutorialABTestVersion GetConfigABTestVersion()
        {
            TutorialABTestVersion ABTest;
            // The config value is turned into its string form and parsed as a
            // TutorialABTestVersion. If parsing fails, the out value is the enum's default.
            Enum.TryParse(World.GetGlobalComponent<ConfigDataTable>().Config.ABTest_HardTutorial_B.ToString(), out ABTest);
            return ABTest;
        }
        
        public bool IsGoldEnabledAfterLevel { get; set; } = false;

        /// <summary>
        /// The shape of the local-storage entry keyed by nameof(CurrentTutorial). It is written on
        /// focus loss and read when CaptainPlanet initializes.
        /// </summary>
        private class CurrentTutorialData
        {
            public string Id { get; set; }
            public GameTrackingComponent.TutorialProgress Progress { get; set; }
        }
    }
}
