/*
 * Runs a level built from the Stage components on its game object and moves a StagedCamera between
 * them. OnStart gathers the stages and finds or adds the camera on the ancestor whose parent is
 * named "Level Components". It parks the camera at the last stage and hooks each stage's
 * ConditionFulfilled to advance to the first unfulfilled stage, waiting first for an active
 * character skill to end. When the level requirements UI is hidden, the camera sweeps through the
 * preview stages and SetStage(0) begins play. SetStage blocks input and raises
 * OnStageTransitionStarted. When the camera finishes, it clears the previous stage, releases input
 * and raises OnStageTransitionFinished; IsInTransition is true during both the sweep and stage
 * moves.
 */
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Templates;
using Ixtarex.Util;
using Manhattan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.Stages
{
    public class StagedLevel : Component
    {
        private List<Stage> stages = null;
        /// <summary>
        /// -1 means no stage is active, so CurrentStage stays null until the first SetStage.
        /// </summary>
        private int currentStageIndex = -1;
        private int previousStageIndex = -1;
        private StagedCamera camera;
        /// <summary>
        /// Held only while a showcase or stage transition runs; OnDestroy disposes whichever is
        /// still held.
        /// </summary>
        private InputBlockScope showcaseInputBlock = null;
        private InputBlockScope setStageInputBlock = null;
        private Clusterizer clusterizer;

        private StageClearer stageClearer;
        private EventManager eventManager;

        public IReadOnlyList<Stage> Stages => stages;
        public IEnumerable<Stage> ShowcaseStages => Stages?.Where(s => s.ShowOnPreview) ?? Enumerable.Empty<Stage>();
        public Stage CurrentStage => currentStageIndex >= 0 && currentStageIndex < Stages.Count ? Stages[currentStageIndex] : null;
        public Stage NextStage => currentStageIndex + 1 >= 0 && currentStageIndex + 1 < Stages.Count ? Stages[currentStageIndex + 1] : null;
        public Stage PreviousStage => currentStageIndex - 1 >= 0 && currentStageIndex - 1 < Stages.Count ? Stages[currentStageIndex - 1] : null;

        public bool IsInTransition { get; private set; } = false;
        public DeferredAction OnStarted { get; set; } = new DeferredAction();

        public override void OnStart()
        {
            stageClearer = World.GetGlobalComponent<StageClearer>();
            clusterizer = World.GetGlobalComponent<Clusterizer>();
            eventManager = World.GetGlobalComponent<EventManager>();
            World.GetGlobalComponent<EventManager>().UI_OnLevelRequirementsHidden += OnLevelRequirementsHidden;

            // Stage indexes everywhere below follow the order in which AllComponents yields the
            // stages.
            stages = GameObject.AllComponents.OfType<Stage>().ToList();
            FirebaseCrashlytics.Instance.Log($"StagedLevel Onstart");
            if (stages.Count > 0) {
                FirebaseCrashlytics.Instance.Log($"StagedLevel Stage has count: {stages.Count}");
            }
            if (stages.Count > 0) {
                // First throws if no ancestor of the main camera has a parent named "Level
                // Components".
                camera = World.MainCamera.GameObject.Parents.First(parent => parent.Parent.Name == "Level Components").GetComponent<StagedCamera>() ??
                    World.MainCamera.GameObject.Parents.First(parent => parent.Parent.Name == "Level Components").AddComponent<StagedCamera>();
            
                for (int i = 0; i < Stages.Count; i++)
                {
                    // The copy gives each handler its own index, because the for-loop variable i
                    // is shared across iterations.
                    int fulfilledStageIndex = i;
                    Stages[i].ConditionFulfilled += () =>
                    {
                        var charactermanager = World.GetGlobalComponent<CharacterManager>();
                        // While a character skill is active, the readjustment waits for
                        // OnSkillOverTotally; ReadjustStages unsubscribes itself, so it runs once
                        // per fulfilment.
                        if(charactermanager.Character != null && charactermanager.Character.Skill.State == CharacterSkill.CharacterSkillState.Active) {
                            eventManager.OnSkillOverTotally += ReadjustStages;
                        } else {
                            ReadjustStages();
                        }

                        void ReadjustStages()
                        {
                            eventManager.OnSkillOverTotally -= ReadjustStages;
                            // Stages before the one that fired are notified first.
                            // SetFirstUnfulfilledStage then notifies the stages before the first
                            // unfulfilled one and switches to it.
                            for (int j = 0; j < fulfilledStageIndex; j++)
                            {
                                Stages[j].FollowingStageFulfilled();
                            }

                            SetFirstUnfulfilledStage();
                        }
                    };
                }

                // The camera starts past the last stage, on the side given by IsReversedLevel, or
                // else directly on the last stage, ready for the showcase sweep.
                if (camera.StartShowcaseUnderLevel) {
                        camera.MoveAfterLastStage(Stages.Last(), camera.IsReversedLevel(Stages));
                }
                else {
                    camera.MoveCameraToStage(Stages.Last());
                }
            }
            // Invoked even when the level has no stages.
            OnStarted?.Invoke();
        }

        void OnLevelRequirementsHidden()
        {
            FirebaseCrashlytics.Instance.Log($"OnLevelRequirementsHidden");
            // Unsubscribing first makes the showcase and SetStage(0) run only once per level.
            World.GetGlobalComponent<EventManager>().UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;
            ShowcaseLevel(() => SetStage(0));
        }

        protected override void OnDestroy() {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            if(eventManager != null) {
                eventManager.UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;
            }
            showcaseInputBlock?.Dispose();
            showcaseInputBlock = null;
            setStageInputBlock?.Dispose();
            setStageInputBlock = null;
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so the call inside ShowcaseLevel yields
        /// "StagedLevel/ShowcaseLevel".
        /// </summary>
        static string ScopeID([System.Runtime.CompilerServices.CallerMemberName] string scope = null) => nameof(StagedLevel) + "/" + scope;

        /// <summary>
        /// With no stages at all, neither branch runs and onComplete is never invoked, so
        /// SetStage(0) is not reached.
        /// </summary>
        void ShowcaseLevel(Action onComplete = null)
        {
            FirebaseCrashlytics.Instance.Log($"ShowcaseLevel: start");
            // With no preview stages, the board is unfrozen and onComplete runs straight away.
            if (ShowcaseStages.Any())
            {
                FirebaseCrashlytics.Instance.Log($"ShowcaseLevel: started");
                IsInTransition = true;
                showcaseInputBlock = World.GetGlobalComponent<InputHandler>().BlockInput(ScopeID());
                // Once the sweep ends, input is released and the board unfrozen before
                // OnLevelTransitionFinished and onComplete, so SetStage sees IsInTransition false.
                camera.MoveCameraThroughStages(ShowcaseStages, () =>
                {
                    FirebaseCrashlytics.Instance.Log($"MoveCameraThroughStages: oncomplete");
                    IsInTransition = false;
                    showcaseInputBlock.Dispose();
                    showcaseInputBlock = null;
                    World.GetGlobalComponent<Level>().UnfreezeBoard();
                    World.GetGlobalComponent<EventManager>().OnLevelTransitionFinished?.Invoke();
                    onComplete?.Invoke();
                });
            }
            else if (Stages != null && Stages.Count > 0)
            {
                World.GetGlobalComponent<Level>().UnfreezeBoard();
                World.GetGlobalComponent<EventManager>().OnLevelTransitionFinished?.Invoke();
                onComplete?.Invoke();
            }
        }

        void SetFirstUnfulfilledStage()
        {
            if (Stages != null && Stages.Count > 0)
            {
                // When every stage is fulfilled, the index is -1 and the current stage does not
                // change.
                var index = Stages.FindIndex(stage => !stage.Fulfilled);
                if (index >= 0)
                {
                    for (int i = 0; i < index; i++)
                    {
                        Stages[i].FollowingStageFulfilled();
                    }

                    SetStage(index);
                }
            }
        }

        private void SetStage(int stageIndex)
        {
            if (setStageInputBlock == null)
            {
                // No new block is taken while another transition is flagged, and a block already
                // held is reused if SetStage runs again before the camera completes.
                setStageInputBlock = IsInTransition ? null : World.GetGlobalComponent<InputHandler>().BlockInput(ScopeID());
            }
            IsInTransition = true;
            previousStageIndex = currentStageIndex;
            currentStageIndex = stageIndex;
            Stages[stageIndex].StageActivated();
            camera.SetStage(Stages[stageIndex], () => {
                FirebaseCrashlytics.Instance.Log($"SetStage: oncomplete started");
                // On the first SetStage the previous index is -1, so no stage is cleared.
                if (previousStageIndex >= 0 && previousStageIndex < Stages.Count)
                {
                    var previousStage = Stages[previousStageIndex];
                    stageClearer.HandleStageClear(previousStage);
                }

                IsInTransition = false;
                setStageInputBlock?.Dispose();
                setStageInputBlock = null;

                FirebaseCrashlytics.Instance.Log($"SetStage: Before OSTF");
                World.GetGlobalComponent<EventManager>().OnStageTransitionFinished?.Invoke(CurrentStage);
            });
            // Raised right after the camera move is requested; CurrentStage already points at the
            // new stage here.
            World.GetGlobalComponent<EventManager>().OnStageTransitionStarted?.Invoke(CurrentStage);
        }
    }
}
