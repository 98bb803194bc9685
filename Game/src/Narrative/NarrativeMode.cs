/*
 * Drives one story at a time on the campaign map: it loads a narrative table by id, works out the
 * current step, and advances it while charging action points, moving the campaign camera and
 * swapping the story location's mesh. Every step change is written to save data and sent as a
 * network message, and the story's events go through the global EventManager. TryToActivateStory
 * sets the story id and table, and OnActivate then resolves the step and positions the camera.
 * Photo mode enables the location's photo node, cinematic and narrative camera, and records the
 * grayout filter state so leaving photo mode can restore it. Saved photo records are pruned after
 * load and checked against files on disk.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.VSS;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.Components.PostProcess;
using Game.DataTables;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Narrative;
using Game.SaveData;
using Game.SideProgress;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Narrative
{
    [Component("NarrativeMode")]
    public class NarrativeMode : PermanentComponent<NarrativeModeSaveData>
    {
        private const string configCategory = "Config";
        private const string referencesCategory = "References";
        private const string stopAmbientSoundAction = "stop_sfx_amb_story";

        [Category(referencesCategory)]
        public Component NarrativeFog { get; set; }

        [Category(referencesCategory)]
        public CampaignCamera CampaignCamera { get; set; }

        [Category(configCategory)]
        public float FadeLength { get; set; } = 0.5f;
        
        [Debug("Debug")]
        public static bool SkipCinematic { get; set; } = false;
        
        public bool SkipPhotoModeFade { get; set; } = false;
        public bool InPhotoRetakeMode { get; set; } = false;

        public string NarrativeId { get; private set; }
        public NarrativeStep CurrentStep { get; private set; }

        public string CurrentMesh { get; private set; }
        
        /// <summary>
        /// Maps each narrative id to the id of the last step registered for it, so progress
        /// survives between sessions.
        /// </summary>
        public IReadOnlyDictionary<string, string> LastNarrativeSteps => SaveData.LastNarrativeSteps;

        /// <summary>
        /// Table of the active story; set by InitNarrativeId and cleared on deactivation, so step
        /// methods need an active story.
        /// </summary>
        private NarrativeTable narrativeTable;
        /// <summary>
        /// Camera found on the last photo node passed to ActivateNarrativePhotoCamera; null when
        /// that node was null.
        /// </summary>
        private NarrativeCamera narrativeCamera;

        /// <summary>
        /// Taken from MainMenuLogic in OnActivate; every method that looks up the story's location
        /// goes through it.
        /// </summary>
        private Map map;

        /// <summary>
        /// Grayout filter state saved by SetupPhotoMode; stays null when no filter component
        /// exists, and then leaving photo mode leaves the filter as it is.
        /// </summary>
        private bool? grayoutEnabledBefore;

        private NarrativeDataTable NarrativeDataTable => World.GetGlobalComponent<NarrativeDataTable>();

        private Progression Progression => World.GetGlobalComponent<Progression>();

        private GrayoutGrayscale GrayoutFilter => World.GetGlobalComponent<GrayoutGrayscale>();

        public override void OnAfterDeserialize()
        {
            // Drops mesh entries whose key does not start with the photo id's text before the
            // first underscore. For example, id "abc_def" gives prefix "abc", so key "abc_x" stays
            // and "xyz_y" is removed; an id with no underscore is used whole.
            foreach (NarrativePhotoData photoData in SaveData.NarrativePhotos.Values)
            {
                string prefix = photoData.Id.Split('_').FirstOrDefault();
                // Keys are copied to an array first because entries are removed from the same
                // dictionary inside the loop.
                foreach (string meshKey in photoData.PoiMeshes.Keys.ToArray())
                {
                    if (!meshKey.StartsWith(prefix))
                    {
                        photoData.PoiMeshes.Remove(meshKey);
                    }
                }
            }
        }

        public override void OnActivate()
        {
            map = World.GetGlobalComponent<MainMenuLogic>().Map;

            InitCurrentStep();

            // A photo retake keeps the current camera framing; the flag is cleared afterwards, so
            // it only affects one activation.
            if (!InPhotoRetakeMode)
            {
                var (target, zoom) = FindLastCameraPosition();
                MoveCamera(target, zoom);
            }

            InPhotoRetakeMode = false;
        }

        private void InitCurrentStep()
        {
            // Reset first so a step left from an earlier story cannot survive when no saved step
            // matches.
            CurrentStep = null;

            if (IsNarrativeTLE(NarrativeId) && !Progression.IsNarrativeCompleted(NarrativeId))
            {
                // For an event-location story that is not yet completed, progress restarts at the
                // second step and the first step is skipped. If the table has a single step,
                // step 0 is used instead.
                CurrentStep = narrativeTable.Steps.Skip(1).FirstOrDefault() ?? narrativeTable.Steps.FirstOrDefault();
                RegisterStep(CurrentStep);

                InitCurrentMesh();
                // The mesh is applied without the reveal effect, and progress is saved at once, so
                // the restarted position is stored before the player acts.
                ApplyMeshChange(CurrentStep, false);

                World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
            else
            {
                string currentStepId = GetSavedNarrativeProgress(NarrativeId);
                if (!string.IsNullOrEmpty(currentStepId))
                {
                    // The saved id may not be in the table; then the lookup yields null and the
                    // fallback below applies.
                    CurrentStep = narrativeTable.Steps.FirstOrDefault(step => step.Id == currentStepId);
                }
            }

            if (CurrentStep == null)
            {
                // Fallback for a story with no saved progress or an unknown saved id; it throws if
                // the table has no steps.
                CurrentStep = narrativeTable.Steps[0];
            }
        }

        public bool HasPhoto(string narrativeId)
        {
            return SaveData.NarrativePhotos.TryGetValue(narrativeId, out NarrativePhotoData _);
        }

        public bool HasPhoto()
        {
            return SaveData.NarrativePhotos.Any();
        }

        public NarrativeStep FirstStep()
        {
            return narrativeTable.Steps[0];
        }

        public override void OnDeactivate()
        {
            narrativeTable = null;

            // The null-conditional leaves the ambient sound untouched when no audio component
            // exists.
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(stopAmbientSoundAction);
        }

        public void LeavePhotoMode()
        {
            // Brings back the characters hidden by TransitionToPhotoMode before handing over to
            // the POI overload.
            map.ToggleAllCharactersOnMap(true);
            var poi = map.FindPoiByNarrative(NarrativeId);
            LeavePhotoMode(poi);
        }

        public void LeavePhotoMode(Poi poi)
        {
            DeactivateNarrativePhotoCamera();
            poi.PhotoNode.Enabled = false;

            // SingleOrDefault throws if the POI node has more than one cinematic component.
            CinematicComponent cinematic = poi.POINode.AllComponents.OfType<CinematicComponent>().SingleOrDefault();
            if (cinematic != null)
            {
                cinematic.Stop(false);
                cinematic.Enabled = false;
            }
            if (grayoutEnabledBefore.HasValue)
            {
                GrayoutFilter.Enabled = grayoutEnabledBefore.Value;
            }
        }

        /// <summary>
        /// Moves to the next step, or with skipToActionPrompt to the step the table's
        /// NextSafeSkipStep returns. Returns true only when the step changed; a failed payment
        /// leaves CurrentStep as it was and returns false.
        /// </summary>
        public bool ToNextStep(bool spendCost = true, bool skipToActionPrompt = false)
        {
            NarrativeStep nextStep = null;
            if (skipToActionPrompt)
            {
                nextStep = narrativeTable.NextSafeSkipStep(CurrentStep);
            }
            else
            {
                nextStep = narrativeTable.NextStep(CurrentStep);
            }

            // Past the end of the table: the current step is cleared and the story is reported
            // complete, without the first-time network message.
            if (nextStep == null)
            {
                CurrentStep = null;
                Completed(false);
                return false;
            }

            // The key records the step being left, because CurrentStep still holds it here.
            FirebaseCrashlytics.Instance.SetCustomKey("CurrentStep", CurrentStep.Id);

            bool paymentSuccess = true;
            // Only leaving an action prompt costs points, at that prompt's ActionPointCost; with
            // spendCost false, or any other step type, the move is free.
            if ((CurrentStep.Type == NarrativeStepType.ActionPrompt) && spendCost)
            {
                Economy gameEconomy = GameApplication.Instance.World.GetGlobalComponent<Economy>();
                paymentSuccess = gameEconomy.Spend(CurrencyType.ActionPoint, CurrentStep.ActionPointCost, true,
                    trackingArgs =>
                    {
                        trackingArgs.item_name = TrackingHelperFunctions.GetNarrativeItemNameByActionPointCost(CurrentStep.ActionPointCost);
                        trackingArgs.item_number = 1;
                        trackingArgs.price = CurrentStep.ActionPointCost;
                        trackingArgs.purchase_location = GameTrackingComponent.Screen.NARRATIVE;
                        trackingArgs.spend_action = GameTrackingComponent.SpendAction.NARRATIVE_PROGRESS;
                        trackingArgs.narrative_id = NarrativeId;
                    });
            }

            if (paymentSuccess)
            {
                CurrentStep = nextStep;
                RegisterStep(CurrentStep);

                // With SkipCinematic the mesh is not changed here; ToNextMesh itself swaps
                // immediately when that flag is set.
                if (!SkipCinematic)
                {
                    ToNextMesh();
                }

                float? focalLength = null;
                // Zoom is stored as text and parsed with the invariant culture, so "35.5" gives
                // 35.5 on any locale; empty or unparsable text passes a null zoom to MoveCamera.
                if (float.TryParse(CurrentStep.CameraZoom, NumberStyles.Float, CultureInfo.InvariantCulture, out float focal))
                {
                    focalLength = focal;
                }
                MoveCamera(CurrentStep.CameraPosition, focalLength);

                World.GetGlobalComponent<EventManager>().OnNarrativeStep?.Invoke(CurrentStep);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps the mesh only when the current step names one that differs from CurrentMesh, so
        /// repeated calls on the same step do nothing.
        /// </summary>
        public void ToNextMesh()
        {
            if (!string.IsNullOrEmpty(CurrentStep.Mesh) && CurrentMesh != CurrentStep.Mesh)
            {
                if (SkipCinematic)
                {
                    ChangeMesh(CurrentStep, false);
                }
                else
                {
                    if (!string.IsNullOrEmpty(CurrentStep.Clip))
                    {
                        // MeshChangeTime is multiplied by 1000 before being passed as the delay,
                        // so 1.5 becomes 1500. The callback reads CurrentStep when it fires, not
                        // when it was scheduled.
                        if (CurrentStep.MeshChangeTime.HasValue)
                        {
                            Tween.DelayedCall(CurrentStep.MeshChangeTime.Value * 1000f,
                                delay =>
                                {
                                    ChangeMesh(CurrentStep);
                                });
                        }
                        else
                        {
                            // A step with a clip but no change time swaps without the reveal
                            // effect; a step without a clip swaps with the effect.
                            ChangeMesh(CurrentStep, false);
                        }
                    }
                    else
                    {
                        ChangeMesh(CurrentStep);
                    }
                }
            }
        }

        private void ChangeMesh(NarrativeStep narrativeStep, bool withEffect = true, bool forceShow = false)
        {
            // CurrentMesh is updated before the change is applied because ApplyMeshChange checks
            // IsFinalMesh, which compares it with the table's final mesh.
            CurrentMesh = narrativeStep.Mesh;
            ApplyMeshChange(narrativeStep, withEffect, forceShow);
        }

        public Task RecreateMissingPhotos()
        {
            // The list is only used to decide whether any photo is missing; RecreateNarrativePhoto
            // is called without it.
            var photosData = FindMissingPhotos();
            if (photosData.Any())
            {
                RecreateNarrativePhoto recreateNarrativePhoto = World.GetGlobalComponent<MainMenuLogic>().RecreateNarrativePhoto;
                return recreateNarrativePhoto.RecreateMissingPhotos();
            }
            return Task.CompletedTask;
        }

        private void ApplyMeshChange(NarrativeStep narrativeStep, bool withEffect, bool forceShow = false)
        {
            const int defaultState = 0;
            const int customizationState1 = 1;
            const int customizationState2 = 2;

            // State 0 is the location's default look; states 1 and 2 are chosen when this story is
            // the first or second customization story of the POI. If both fields match, state 1
            // wins.
            int poiState = defaultState;

            Poi poi = map.FindPoiByNarrative(NarrativeId);
            if (poi == null)
            {
                // A story with no location on the map leaves the mesh untouched.
                return;
            }

            CampaignDataTable.PoiData poiData = poi.POIData;
            if (poiData.CustomizationNarrative1 == NarrativeId)
            {
                poiState = customizationState1;
            }
            else if (poiData.CustomizationNarrative2 == NarrativeId)
            {
                poiState = customizationState2;
            }

            POIAndCustomization poiAndCustomization = new POIAndCustomization(poiData, poiState, false);

            PoiMeshParameters parameters = new PoiMeshParameters()
            {
                Visible = forceShow || !FirstStep().HidePOI,
            };

            // Event-location stories never get the reveal effect. A reveal scale of 0 is passed as
            // null.
            RevealParameters revealParameters = withEffect && !IsNarrativeTLE(NarrativeId) 
                ? new RevealParameters()
                {
                    EffectPositionNode = narrativeStep.CameraPosition,
                    EffectScale = narrativeStep.RevealEffectScale == 0 ? (float?)null : narrativeStep.RevealEffectScale,
                }
                : RevealParameters.None;

            map.SetPoiCustomization(poi, poiState, parameters, revealParameters);
            // Only when the final mesh is reached does the character move in: its home becomes the
            // POI of the customization's narrative, and the tracking event is sent only for a
            // non-default state.
            if (IsFinalMesh())
            {
                string characterID = poiAndCustomization.CharacterID;
                if (!string.IsNullOrEmpty(characterID))
                {
                    CharacterDataTable characterDataTable = World.GetGlobalComponent<CharacterDataTable>();
                    CharacterData characterData = characterDataTable.Characters[characterID];

                    Poi targetPoi = map.FindPoiByNarrative(poiAndCustomization.NarrativeID);
                    map.ReplaceCharacterHome(characterData, targetPoi, false);
                    if (poiState != 0)
                    {
                        GameTrackingComponent tracking = World.GetGlobalComponent<GameTrackingComponent>();
                        tracking.Customization(new CustomizationArgs()
                        {
                            poi_id = TrackingHelperFunctions.GetPoiId(poiAndCustomization.POI.POI),
                            character = TrackingHelperFunctions.GetItemName(characterID)
                        });
                    }
                }
            }
            
        }

        /// <summary>
        /// Returns true when any POI of any event location in the Campaign hosts the story; it
        /// stops at the first match.
        /// </summary>
        public bool IsNarrativeTLE(string narrativeId)
        {
            NarrativeTable narrativeTable = NarrativeDataTable.GetNarrativeTable(narrativeId);
            Campaign campaign = World.GetGlobalComponent<Campaign>();
            CampaignDataTable.PoiData poi = null;
            foreach (var item in campaign.EventLocations)
            {
                poi = item.Pois.FirstOrDefault(p => p.IsNarrativeHere(narrativeId));
                if (poi != null)
                    return true;
            }
            return false;
        }

        public bool MainPhotoExists()
        {
            // Counts only photos of stories that are not at event locations; AnyPhotoExists counts
            // them all.
            bool exists = SaveData.NarrativePhotos.Any
                (photo => !IsNarrativeTLE(photo.Key));
            return exists;
        }

        public bool AnyPhotoExists()
        {
            return SaveData.NarrativePhotos.Any();
        }

        public bool IsDefaultPOIHidden()
        {
            return FirstStep().HidePOI;
        }

        public void RegisterStep(NarrativeStep step)
        {
            // Only action prompts and transitions produce a tracking event; every step type is
            // still saved and sent to the server.
            if (step.Type == NarrativeStepType.ActionPrompt || step.Type == NarrativeStepType.Transition)
            {
                TrackStep();
            }

            SaveData.LastNarrativeSteps[NarrativeId] = step.Id;

            // The network payload pairs the story id with the step id, mirroring the save entry
            // written just above.
            JObject narrativeRegister = new JObject
            {
                ["narrative"] = NarrativeId,
                ["step"] = step.Id,
            };
            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.REGISTER_NARRATIVE_STEP, narrativeRegister);
        }

        public bool FinishStory()
        {
            // Returns false for a story that Progression already marks complete, so the finish
            // event and the point spend happen at most once per completion state.
            if (Progression.IsNarrativeCompleted(NarrativeId) == false)
            {
                if (CurrentStep.Type == NarrativeStepType.TLEPhotoShoot)
                {
                    World.GetGlobalComponent<SideProgressNarrative>().SpendTLEActionPoint();
                }

                World.GetGlobalComponent<EventManager>().OnNarrativeFinished?.Invoke(NarrativeId);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The completion event always fires; the FINISH_NARRATIVE message is sent only when
        /// firstTime is true.
        /// </summary>
        public void Completed(bool firstTime = false)
        {
            World.GetGlobalComponent<EventManager>().OnNarrativeCompleted?.Invoke(NarrativeId);

            if (firstTime)
            {
                TypedNetworkMessage<string>.Send(ENetworkMessageType.FINISH_NARRATIVE, NarrativeId);
            }
        }

        private (string cameraPosition, float? cameraZoom) FindLastCameraPosition()
        {
            // Position and zoom are searched separately because a step may set one without the
            // other.
            var stepsUpToCurrent = narrativeTable.EnumerateStepsUpTo(CurrentStep).ToArray();

            // Takes the last non-empty position up to the current step, or null if none is set.
            var lastPosition = stepsUpToCurrent
                .Select(step => step.CameraPosition)
                .Where(pos => !string.IsNullOrEmpty(pos))
                .LastOrDefault();

            float? lastZoom = null;
            var zoomStrings = stepsUpToCurrent
                .Select(step => step.CameraZoom);
            // Keeps the last zoom that parses; with zoom texts "", "40" and "x" the result is 40.
            foreach (var zoomString in zoomStrings)
            {
                if (float.TryParse(zoomString, NumberStyles.Float, CultureInfo.InvariantCulture, out float focal))
                {
                    lastZoom = focal;
                }
            }

            return (lastPosition, lastZoom);
        }

        private void MoveCamera(string cameraTarget, float? zoomTarget)
        {
            // Nothing moves unless the campaign camera is the main camera, so a call during photo
            // mode has no effect.
            if (World.MainCamera == CampaignCamera.Camera)
            {
                // The child is looked up before the empty check; an empty name or a missing node
                // falls back to framing the story's POI node.
                var cameraTransform = map.MapParent.GetChildByName(cameraTarget);
                if (string.IsNullOrEmpty(cameraTarget) || cameraTransform == null)
                {
                    var poi = map.FindPoiByNarrative(NarrativeId);
                    var poiNode = poi?.POINode;
                    if(poiNode != null)
                    {
                        CampaignCamera.AnimateTo(poiNode.WorldPosition, zoomTarget);
                    }
                }
                else
                {
                    CampaignCamera.AnimateTo(cameraTransform.WorldPosition, zoomTarget);
                }
            }
        }

        /// <summary>
        /// The first duration is 0 when SkipPhotoModeFade is set, otherwise FadeLength; the second
        /// is always FadeLength. Setup and OnComplete run only once the fade-in completes.
        /// </summary>
        public void TransitionToPhotoMode(Action OnComplete)
        {
            Transition fade = GameObject.AddComponent<Transition>(
                SkipPhotoModeFade ? 0 : FadeLength,
                FadeLength);

            fade.OnFadeInComplete = () => {
                
                map.ToggleAllCharactersOnMap(false);
                SetupPhotoMode();
                OnComplete?.Invoke();
            };
            fade.StartTransition();
        }

        private void SetupPhotoMode()
        {
            Poi poi = map.FindPoiByNarrative(NarrativeId);
            SetupPhotoMode(poi);
        }

        public void SetupPhotoMode(Poi poi)
        {
            GameObject photoNode = poi.PhotoNode;
            photoNode.Enabled = true;

            CinematicComponent cinematic = poi.POINode.AllComponents.OfType<CinematicComponent>().SingleOrDefault();
            if (cinematic != null)
            {
                cinematic.Enabled = true;
                cinematic.Play();
            }

            // Saves the filter's state before turning it off so LeavePhotoMode can restore it.
            grayoutEnabledBefore = GrayoutFilter?.Enabled;
            if(GrayoutFilter != null)
            { 
                GrayoutFilter.Enabled = false;
            }
        }

        public bool TryToActivateStory(string narrativeId)
        {
            // The error is only logged; an already active component keeps its story, and the call
            // returns false.
            Log?.ErrorWhen(Enabled,
                $"NarrativeMode is already activated and {NarrativeId} will be overridden by {narrativeId}!");

            if (Enabled == false)
            {
                // The table and id are set before Enabled. InitCurrentMesh and RegisterStep
                // afterwards use CurrentStep, which this class assigns only in InitCurrentStep and
                // ToNextStep.
                InitNarrativeId(narrativeId);

                Enabled = true;

                InitCurrentMesh();
                RegisterStep(CurrentStep);

                SetLastInteractedNarrative(narrativeId);

                return true;
            }

            return false;
        }

        private void InitNarrativeId(string narrativeId)
        {
            narrativeTable = NarrativeDataTable.GetNarrativeTable(narrativeId);
            NarrativeId = narrativeId;
        }

        private void InitCurrentMesh()
        {
            // The mesh is the last one named by any step up to the current one, or null if none
            // names a mesh.
            CurrentMesh = narrativeTable.EnumerateStepsUpTo(CurrentStep)
                .LastOrDefault(step => !string.IsNullOrEmpty(step.Mesh))?.Mesh;
        }

        public NarrativeCamera ActivateNarrativePhotoCamera()
        {
            Poi poi = map.FindPoiByNarrative(NarrativeId);
            // Throws if the story has no POI on the map, since the POI is dereferenced without a
            // check.
            return ActivateNarrativePhotoCamera(poi.PhotoNode);
        }

        public NarrativeCamera ActivateNarrativePhotoCamera(GameObject photoNode)
        {
            narrativeCamera = null;

            if (photoNode != null)
            {
                // Single throws unless the photo node has exactly one NarrativeCamera and exactly
                // one NarrativeCameraDolly.
                narrativeCamera = photoNode.AllComponents.OfType<NarrativeCamera>().Single();
                NarrativeCameraDolly dolly = photoNode.AllComponents.OfType<NarrativeCameraDolly>().Single();

                narrativeCamera.ActivateCamera(dolly);
                EnableNarrativeFog();
            }

            return narrativeCamera;
        }

        public void DeactivateNarrativePhotoCamera()
        {
            narrativeCamera?.DeactivateCamera();
            // The campaign camera becomes the main camera again, which MoveCamera requires before
            // it will move anything.
            World.MainCamera = CampaignCamera.Camera;
            DisableNarrativeFog();
        }

        private void EnableNarrativeFog()
        {
            if(NarrativeFog != null)
            { 
                NarrativeFog.Enabled = true;
            }
        }

        private void DisableNarrativeFog()
        {
            if (NarrativeFog != null)
            {
                NarrativeFog.Enabled = false;
            }
        }

        public bool IsFinalMesh()
        {
            // Before any mesh is known, CurrentMesh is null, so this is true only when the table's
            // final mesh is also null.
            return narrativeTable.FinalMesh == CurrentMesh;
        }

        public void SetLastInteractedNarrative(string value)
        {
            SaveData.LastInteractedNarrative = value;
            TypedNetworkMessage<string>.Send(ENetworkMessageType.SET_LAST_INTERACTED_NARRATIVE, value);
        }

        public string GetSavedNarrativeProgress(string narrativeId)
        {
            // A null id returns null instead of reaching the dictionary lookup, which would throw
            // on a null key.
            if(narrativeId != null && SaveData.LastNarrativeSteps.TryGetValue(narrativeId, out var step))
            {
                return step;
            }
            return null;
        }

        public void AccelerateToFirstStep(string narrativeId)
        {
            NarrativeTable narrativeTable = NarrativeDataTable.GetNarrativeTable(narrativeId);
            // Writes the first step as the saved progress, without a network message; the table's
            // First throws on a table with no steps.
            SaveData.LastNarrativeSteps[narrativeId] = narrativeTable.Steps.First().Id;
        }

        public string GetNextStepMesh()
        {
            // Returns an empty string when no story is loaded or the current step is the last one.
            return narrativeTable?.NextStep(CurrentStep)?.Mesh ?? string.Empty;
        }

        public void AddNarrativePhotoData(NarrativePhotoData photoData)
        {
            // One photo is kept per story; a new photo replaces the earlier entry with the same
            // NarrativeId.
            SaveData.NarrativePhotos[photoData.NarrativeId] = photoData;
            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.SEND_PHOTO_DATA, JToken.FromObject(photoData));
        }

        private void TrackStep()
        {
            string mainCharacter = string.Empty;
            POIAndCustomization poi = null;
            // Without a POI entry for the story, the character stays empty and the POI id is built
            // from null.
            if (World.GetGlobalComponent<CampaignDataTable>().POIsByNarrativeID.TryGetValue(NarrativeId, out poi))
            {
                mainCharacter = poi.POI.MainCharacter;
            }

            string photoPath = NarrativePhotoData.GetPhotoPathForNarrativeId(NarrativeId);
            bool existsPhoto = File.Exists(photoPath);
            // A photo file on disk counts as retaken during a retake and as taken otherwise; with
            // no file it is not taken.
            GameTrackingComponent.PhotoStatus photoStatus = existsPhoto
                ? (InPhotoRetakeMode ? GameTrackingComponent.PhotoStatus.RETAKE : GameTrackingComponent.PhotoStatus.TAKEN)
                : GameTrackingComponent.PhotoStatus.NOT_TAKEN;

            World.GetGlobalComponent<GameTrackingComponent>().NarrativeProgress(new NarrativeProgressArgs()
            {
                character = TrackingHelperFunctions.GetItemName(mainCharacter),
                action_prompt_count = narrativeTable.EnumerateStepsUpTo(CurrentStep).Count(step => step.Type == NarrativeStepType.ActionPrompt),
                narrative = TrackingHelperFunctions.GetNarrative(NarrativeId),
                poi_id = TrackingHelperFunctions.GetPoiId(poi?.POI?.POI),
                photo_status = photoStatus
            });
        }

        public List<NarrativePhotoData> FindMissingPhotos()
        {
            List<NarrativePhotoData> missingPhotos = new List<NarrativePhotoData>();

            foreach (var entry in SaveData.NarrativePhotos.Values)
            {
                // Null entries are skipped, so they are never reported as missing.
                if (entry == null)
                    continue;

                // An entry is missing when its PhotoPath file is not on disk; the save record
                // itself stays in place.
                if (!File.Exists(entry.PhotoPath))
                {
                    missingPhotos.Add(entry);
                }
            }

            return missingPhotos;
        }
    }
}
