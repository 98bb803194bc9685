
/*
 * Turns pre-level boosters the player bought, and boosters earned from win-streak social events,
 * into tiles on the board. Pre-level boosters are created when a booster button animation starts.
 * They rise from the button, then fly into their slot once the level starts. After a stage
 * transition finishes, and once the tile spawner settles or its wait time runs out, Help flies
 * each queued booster to a random replaceable tile and swaps it into the level. Event boosters
 * follow in a second, darkened pass with a character animation. Event subscriptions stay live
 * until both queues are empty, and then the component disables itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Game.BoardEffects;
using Game.Boosters;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.Spawning;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.Tracking;
using Game.Transitions;
using Game.Tutorials;
using Game.Utils;
using Game.Utils.Collider;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Game.Components
{
    [Ixtarex.Engine.Component("Components/Booster Generator")]
    public class BoosterGenerator : ActionHelperBase, IFastAccess
    {
        /// <summary>
        /// Global components resolved once in OnStartActionHelper; every later method relies on
        /// them being set there first.
        /// </summary>
        private BoosterSettings settings;
        private Characters.CharacterSelector characterSelector;
        private Inventories.Inventory inventory;
        private PlayerSave playerSave;
        private Scripts.Level level;
        private TutorialManager tutorialManager;
        private EventManager eventManager;
        private TileSpawner tileSpawner;
        private EventActivity eventActivity;

        [System.ComponentModel.Category("References")]
        public GameObject PreLevelBoosterBlocker { get; set; }
        public GameObject EventCharacterNode { get; set; }
        public GameObject PrelevelBoosterParent { get; set; }
        public List<GameObject> PreLevelBoosterSlots { get; set; }
        /// <summary>
        /// Inventory items consumed for pre-level boosters during this level; GenerateBooster fills
        /// it and OnStop clears it.
        /// </summary>
        public List<Items.IInventoryItem> GeneratedBoosters { get; private set; } = new List<Items.IInventoryItem>();
        public string EventCharacterTemplateName { get; set; }

        [Debug("Debug")]
        public static bool WinStreakAlwaysDisable { get; set; } = false;

        [Debug("Debug")]
        public static bool WinStreakAlwaysGenerate { get; set; } = false;

        /// <summary>
        /// Set when a placement pass starts so the conditions check blocks further passes;
        /// OnMoveEnded clears it again while boosters remain queued.
        /// </summary>
        private bool done = false;
        private bool stageTransitionFinished = false;
        private bool eventBoostersGenerated = false;
        /// <summary>
        /// Asks for a retry when event boosters could not be placed for lack of free tiles;
        /// StageTransitionFinished then calls Help directly.
        /// </summary>
        private bool safetyHelp = false;

        /// <summary>
        /// Counts time only while the stage transition is finished; it caps how long placement
        /// waits for the tile spawner.
        /// </summary>
        private Time spawnWaitingTimeCount = Time.Zero;

        /// <summary>
        /// Boosters waiting for a tile, one queue per source; TryPlaceBoosters replaces each queue
        /// with the entries it could not place.
        /// </summary>
        private List<GameObject> prelevelBoostersToPlace = new List<GameObject>();
        private List<GameObject> merlinBoostersToPlace = new List<GameObject>();

        /// <summary>
        /// Boosters placed in the current Help pass; TryPlaceBoosters subtracts it from the queues
        /// and RestoreRenderLayers empties it.
        /// </summary>
        private List<GameObject> placedInBoosters = new List<GameObject>();

        protected override void OnStartActionHelper()
        {
            eventActivity = World.GetGlobalComponent<EventActivity>();
            settings = World.GetGlobalComponent<BoosterSettings>();
            tutorialManager = World.GetGlobalComponent<TutorialManager>();
            level = World.GetGlobalComponent<Scripts.Level>();
            tileSpawner = World.GetGlobalComponent<TileSpawner>();
            playerSave = World.GetGlobalComponent<PlayerSave>();
            inventory = World.GetGlobalComponent<Inventories.Inventory>();
            characterSelector = World.GetGlobalComponent<Characters.CharacterSelector>();
            eventManager = World.GetGlobalComponent<EventManager>();

            // These handlers are removed in UnsubscribeEvents once all boosters are placed, or in
            // OnStop.
            eventManager.OnStageTransitionFinished += StageTransitionFinished;
            eventManager.OnStageTransitionStarted += StageTransitionStarted;
            eventManager.OnBoosterAnimStarted += OnBoosterAnimStarted;
            World.GetGlobalComponent<GameLogic>().OnMoveEnded += OnMoveEnded;

            InitEventCharacter();

            // A zero cooldown lets a new placement pass start as soon as the conditions allow.
            Cooldown = 0;
        }

        private void InitEventCharacter()
        {
            // With no template name set, the mesh of the "C_Merlin" character table entry is used
            // for the event animation.
            if (EventCharacterTemplateName == null)
            {
                var characterTable = World.GetGlobalComponent<CharacterDataTable>();
                var merlinData = characterTable.Characters["C_Merlin"];
                EventCharacterTemplateName = merlinData.Mesh;
            }
        }

        private void OnMoveEnded()
        {
            // Some boosters could not be placed for lack of tiles, so clearing done lets a later
            // pass try again after this move.
            if (AnyBoosterToPlaceLeft())
            {
                done = false;
            }
        }

        public override void OnStop()
        {
            UnsubscribeEvents();
            GeneratedBoosters.Clear();
        }

        protected override void OnUpdateActionHelper()
        {
            if (stageTransitionFinished)
            {
                spawnWaitingTimeCount += World.DeltaTime;
            }
        }

        protected override bool CheckActionHelperConditions()
        {
            // No pass while one has already run, or while a stage transition is still playing.
            if(done || !stageTransitionFinished)
            {
                return false;
            }

            // Waits for the spawner to finish, but only up to MaxSpawnWaitingTime. For example,
            // with a limit of 2 seconds, placement goes ahead after 2 seconds even if spawning
            // continues.
            if(IsSpawnerSpawning() && spawnWaitingTimeCount <= settings.MaxSpawnWaitingTime)
            {
                return false;
            }

            // With no tutorial active, generation is allowed.
            return tutorialManager.CurrentTutorial?.CanGenerateBoosters ?? true;
        }

        protected async override void Help()
        {
            var inputHandler = World.GetGlobalComponent<InputHandler>();

            // If another system holds the input block, this call does nothing and done stays
            // false, so the pass can be tried again.
            if (!inputHandler.InputBlocked)
            {
                done = true;

                // Input stays blocked across all awaited placements and is released when the using
                // scope ends.
                using (inputHandler.BlockInput("BoosterGenerator"))
                {
                    eventManager.OnBoosterPlacementStarted?.Invoke();

                    // Pre-level boosters go first, each flown along a curve to its tile.
                    await TryPlaceBoosters(MoveBoosterToTile, false);

                    if (IsBoosterGeneratingSocialEventActive())
                    {
                        // No free tile for event boosters is deferred through safetyHelp to the
                        // next stage transition end.
                        if (GetReplaceableTiles().Any())
                        {
                            await TryPlaceEventBoosters();
                        }
                        else
                        {
                            safetyHelp = true;
                        }
                    }

                    RestoreRenderLayers();

                    eventManager.OnBoosterPlacementFinished?.Invoke();

                    // Only when both queues are empty does the component stop listening, clear the
                    // game's placement flag and disable itself.
                    if (!AnyBoosterToPlaceLeft())
                    {
                        World.GetGlobalComponent<GameLogic>().BoosterPlacementInProgress = false;
                        UnsubscribeEvents();
                        Enabled = false;
                        eventManager.OnAllBoosterPlacementFinished?.Invoke();
                    }
                }
            }
        }

        private void RestoreRenderLayers()
        {
            // Each booster placed in this pass gets its render layer restored after all animations
            // have finished.
            foreach (var booster in placedInBoosters)
            {
                booster.GetComponent<Tile>()?.RestoreRenderLayer();
            }

            placedInBoosters.Clear();
        }

        private bool IsBoosterGeneratingSocialEventActive() => IsSocialEventActive<WinStreakEvent>() || IsSocialEventActive<DegradingWinStreakEvent>();

        /// <summary>
        /// Works out whether event boosters exist and also queues them, as a side effect. Once
        /// eventBoostersGenerated is true, it returns true without generating again, so boosters
        /// are made only once per level.
        /// </summary>
        private bool IsSocialEventActive<TSocialEvent>() where TSocialEvent : SocialEvent
        {
            if (eventBoostersGenerated)
            {
                return true;
            }

            if (WinStreakAlwaysDisable)
            {
                return false;
            }
            else if (WinStreakAlwaysGenerate)
            {
                // The debug flag always produces one rocket, one bomb and one disco ball.
                GenerateEventBooster(BoosterType.BoosterRocket);
                GenerateEventBooster(BoosterType.BoosterBomb);
                GenerateEventBooster(BoosterType.BoosterDiscoBall);
                eventBoostersGenerated = true;
                return true;
            }

            var socialEvent = eventActivity.GetFirstRunningEventOnCurrentLevel<TSocialEvent>();
            if (socialEvent == null)
            {
                return false;
            }

            // The rewards for the current progress step decide the boosters, so an empty list
            // means the event is active but gives nothing to place.
            var advantageReward = (socialEvent.GetRewarding() as AdvantageRewarding);

            var currentReward = advantageReward.GetCurrentProgressReward();
            var result = currentReward.Any();
            // Each reward expands by its amount; for example, a reward of 2 rockets queues two
            // rocket boosters.
            currentReward.ForEach(GenerateEventBooster);
            eventBoostersGenerated = result;

            return result;
        }

        private bool AnyBoosterToPlaceLeft()
        {
            return prelevelBoostersToPlace.Any() || merlinBoostersToPlace.Any();
        }

        private void StageTransitionFinished(Scripts.Stages.Stage currentStage)
        {
            stageTransitionFinished = true;

            // Pre-level boosters stay hidden until TryPlaceBoosters enables them at placement.
            if (tutorialManager.CurrentTutorial?.HideBoostersAtStart ?? false)
            {
                prelevelBoostersToPlace.ForEach(b => b.Enabled = false);
            }

            if (safetyHelp)
            {
                Help();
            }
        }

        private void StageTransitionStarted(Scripts.Stages.Stage currentStage)
        {
            stageTransitionFinished = false;
        }

        private void UnsubscribeEvents()
        {
            safetyHelp = false;
            stageTransitionFinished = false;

            eventManager.OnStageTransitionStarted -= StageTransitionStarted;
            eventManager.OnBoosterAnimStarted -= OnBoosterAnimStarted;
            eventManager.OnStageTransitionFinished -= StageTransitionFinished;
            World.GetGlobalComponent<GameLogic>().OnMoveEnded -= OnMoveEnded;
        }

        private bool IsSpawnerSpawning()
        {
            // The spawner counts as busy while active and either not yet started or still
            // spawning.
            return tileSpawner.Active && (!tileSpawner.Started || tileSpawner.IsSpawning);
        }

        private async Task<bool> TryPlaceBoosters(Func<GameObject, Tile, Task> FireBoosterPlacement, bool isEvent)
        {
            // Tiles are taken from this list as boosters use them, so no two boosters get the same
            // tile.
            var boosterReplaceableTiles = GetReplaceableTiles();

            var boostersToPlace = isEvent ? merlinBoostersToPlace : prelevelBoostersToPlace;

            foreach (var booster in boostersToPlace)
            {
                // The booster is shown even if the loop stops right after for lack of tiles.
                booster.Enabled = true;

                if (!boosterReplaceableTiles.Any())
                {
                    // Running out of tiles during the event pass asks for a retry; the pre-level
                    // pass just stops and keeps the rest queued.
                    if (isEvent)
                    {
                        safetyHelp = true;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }

                var tileToReplace = boosterReplaceableTiles.RandomElement();
                boosterReplaceableTiles.Remove(tileToReplace);

                // The animation delegate is awaited before the swap, so the booster reaches the
                // tile before the level holds it as a tile.
                await FireBoosterPlacement(booster, tileToReplace);

                var newTile = booster.GetComponent<Scripts.Tile>();

                newTile.IsPreLevelBooster = true;

                level.ReplaceTile(newTile, tileToReplace);

                placedInBoosters.Add(booster);

                RestoreBoosterTileToDefault(newTile);
            }

            // Boosters that were not placed stay queued for a later pass.
            boostersToPlace = boostersToPlace.Except(placedInBoosters).ToList();

            if (isEvent)
            {
                merlinBoostersToPlace = boostersToPlace;
            }
            else
            {
                prelevelBoostersToPlace = boostersToPlace;
            }

            return true;
        }

        private async Task<bool> TryPlaceEventBoosters()
        {
            // The delays come from settings in milliseconds and pace the darkening, the character
            // animation and the fade-out around placement.
            await Task.Delay(settings.EventTriggerDelayMS);

            SetEventDarkening(true);

            StartEventAnimation();

            await Task.Delay(settings.MerlinAnimWaitTimeMS);

            await TryPlaceBoosters(PlaceBoosterAtTile, true);

            await Task.Delay(settings.WaitBeforeFadeOutMS);

            SetEventDarkening(false);

            return true;
        }

        /// <summary>
        /// Does nothing when darkening is turned off in settings, so both the darken and restore
        /// calls are skipped.
        /// </summary>
        private void SetEventDarkening(bool enabled)
        {
            if(!settings.IsEventDarkeningEnabled)
            {
                return;
            }

            var boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();

            if (enabled)
            {
                boardEffectManager.DarkenRadialWithOpacity();
            }
            else
            {
                boardEffectManager.RestoreRadialWithOpacity();
            }
        }

        private void StartEventAnimation()
        {
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_ui_tle_event_adding_boosters");

            var eventCharacterGo = EventCharacterNode.AddGameObjectFromFile(EventCharacterTemplateName);

            eventCharacterGo.RenderLayers = settings.EventCharacterRenderLayers;

            var animationController = eventCharacterGo.GetComponent<Characters.Animators.CharacterAnimationController>();
            animationController?.PlayerLevelStartMagic();

            var animator = eventCharacterGo.GetComponentInChildren<EmbeddedAnimatorComponent>();
            // The handler is declared before it is assigned so it can remove itself when the
            // "clipEnd" event arrives and the character is destroyed.
            AnimatorEventHandler onAnimatorEvent = null;
            onAnimatorEvent = (sender, e) =>
            {
                if (e.Name == "clipEnd")
                {
                    eventCharacterGo?.Destroy();
                    animator.EventHandlers -= onAnimatorEvent;
                }
            };
            animator.EventHandlers += onAnimatorEvent;
        }

        /// <summary>
        /// Parses the reward id into a booster and generates one per unit of Amount; an Amount of
        /// zero or less generates nothing.
        /// </summary>
        private void GenerateEventBooster(Rewards.QuantifiedReward quantifiedReward)
        {
            for (int i = 0; i < quantifiedReward.Amount; i++)
            {
                var booster = Boosters.Booster.Parse(quantifiedReward.Reward.Id);
                GenerateEventBooster(booster.Type);
            }
        }

        private void GenerateEventBooster(BoosterType type)
        {
            var booster = GenerateBooster(type, true);

            // Event boosters all start under the first pre-level slot, shifted -100 on local Y.
            SetupInitialValues(booster, PreLevelBoosterSlots[0], settings.InitialEventBoosterScale);
            booster.LocalPosition = Vector3.Zero.WithY(-100);
        }

        private void RestoreBoosterTileToDefault(Tile tile)
        {
            // Undoes SetupInitialValues and GenerateBooster: the rigid body is re-enabled and
            // moved to the tile's current position, scale is reset to one and tapping is allowed
            // again.
            tile.RigidBody.Enabled = true;
            tile.RigidBody.SetPosition(tile.GameObject.WorldPosition.ToVector2());
            tile.GameObject.LocalScale = Vector3.One;
            tile.IsTappable = true;
        }

        private List<Tile> GetReplaceableTiles()
        {
            var boosterBlockers = GetBoosterBlockers();

            // Leaves out any replaceable ball whose world XY falls inside one of the blocker
            // colliders.
            return level.ReplaceableBalls
                        .Where(tile =>
                               boosterBlockers.None(blocker =>
                                                    blocker.Contains(tile.GameObject.WorldPosition.Sizzle.XY))
                               )
                        .ToList();
        }

        private List<Collider2D> GetBoosterBlockers()
        {
            // With no blocker object set, an empty list is used, so no tile is excluded.
            return PreLevelBoosterBlocker?.AllComponents.OfType<Collider2D>().ToList() ?? new List<Collider2D>();
        }

        private void SetupInitialValues(GameObject booster, GameObject parent, float scale)
        {
            booster.Parent = parent;
            booster.RenderLayers = settings.BoosterRenderLayers;
            booster.GetComponent<RigidBody2D>().Enabled = false;
            // Multiplies the template's own scale instead of setting it.
            booster.LocalScale *= scale;
        }

        private void SetupPrelevelBoosterPosition(GameObject booster, Vector2 screenPosition)
        {
            // Places the booster at the end of the camera ray through the screen point, at a fixed
            // Z of -16.
            Line3 hitLine = characterSelector.Camera.ScreenToWorld(screenPosition);
            booster.WorldPosition = hitLine.End.WithZ(-16);
        }

        private void OnBoosterAnimStarted(BoosterType boosterType, Vector2 screenPosition, int slot)
        {
            // The slot index picks both the parent and the move delay later on.
            var destinationObject = PreLevelBoosterSlots[slot];

            var go = GenerateBooster(boosterType);

            SetupInitialValues(go, destinationObject, settings.InitialPrelevelBoosterScale);
            SetupPrelevelBoosterPosition(go, screenPosition);

            var trail = go.AddGameObjectFromFile(settings.VFXTrailTemplate);

            SpawnVFX(go, settings.VFXShowTemplate);

            MoveObjectUp(go, settings.BoosterFromButtonY, settings.BoosterFromButtonTimeMS);

            // Runs once at level start and unsubscribes itself. Boosters leave in slot order; for
            // example, with BoosterMoveDelayMS of 150, slot 2 waits 300 ms before moving to the
            // slot's local origin.
            async void OnLevelStart()
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_ui_adding_booster_prelevel");
                
                eventManager.OnLevelStarted -= OnLevelStart;
                
                await Task.Delay(settings.BoosterMoveDelayMS * PreLevelBoosterSlots.IndexOf(destinationObject));
                await TransformBooster(go, Vector3.Zero);

                go.RenderLayers = "Menu + 1";
                
                // The trail is destroyed after the vanish delay without being awaited; for
                // example, 0.4 seconds becomes 400 ms.
                Task.Delay((int)(settings.BoosterParticleVanishDelaySeconds * 1000)).ContinueWith(t =>
                    trail.Destroy());
            }

            eventManager.OnLevelStarted += OnLevelStart;
        }


        private Task TransformBooster(GameObject booster, Vector3 to, ReferenceMode referenceMode = ReferenceMode.Local, Time? duration = null)
        {
            // Without an explicit duration, BoosterToTopSceneTime seconds is used.
            if (duration == null)
            {
                duration = Time.FromSeconds(settings.BoosterToTopSceneTime);
            }

            var positionTask = Transitioning.Builder.Position(booster, referenceMode).To(to).Duration(duration.Value).AsCompletionTask;
            var scaleTask = Transitioning.Builder.Scale(booster).To(Vector3.One).Duration(duration.Value).AsCompletionTask;

            // Position and scale run at the same time, and the task ends when both have finished.
            return Task.WhenAll(positionTask, scaleTask);
        }

        private Task MoveObjectUp(GameObject go, float upDistance, float timeMS)
        {
            Task task = Transitioning.Builder.Position(go, ReferenceMode.World)
                                             .To(go.WorldPosition + new Vector3(0, upDistance, 0))
                                             .Duration(Time.FromMilliseconds(timeMS))
                                             .AsCompletionTask;
            return task;
        }

        private Task<bool> MoveBoosterToTile(GameObject booster, Tile tileToReplace)
        {
            // The curve bends to a random side of the straight path.
            var firstControlDistance = settings.ControlDistance * GameMathExtension.GetRandomSign();

            //Last point
            var tilePosition = tileToReplace.GameObject.WorldPosition;

            var firstControlPoint = GameMathExtension.CalculateControlPoint(booster.WorldPosition, tilePosition, firstControlDistance);

            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_ui_adding_booster_level");

            var trail = booster.AddGameObjectFromFile(settings.VFXTrailTemplate);

            void OnBezierMovementFinished()
            {
                trail.Destroy();
                SpawnVFX(booster, settings.VFXArriveTemplate);
            }

            var distanceToTarget = Vector3.Distance(booster.WorldPosition, tilePosition);

            // Flight time grows with distance; for example, with BoosterToTileTime 1, a distance
            // of 300 and DistanceDivider 600, the flight takes 0.5.
            var time = settings.BoosterToTileTime * distanceToTarget / settings.DistanceDivider;

            // The coroutine's task finishes when the bezier move ends, after
            // OnBezierMovementFinished has swapped the trail for the arrival effect.
            var coroutine = booster.AddComponent<Coroutine>(booster.MoveBezier(tileToReplace.GameObject, firstControlPoint, time, null, OnBezierMovementFinished));

            return coroutine.Task;
        }

        private async Task<bool> PlaceBoosterAtTile(GameObject booster, Tile tileToReplace)
        {
            // Event boosters appear directly on the tile and only scale in, since the position
            // target equals the current position.
            booster.WorldPosition = tileToReplace.GameObject.WorldPosition;
            booster.RenderLayers = settings.EventBoosterRenderLayers;
            SpawnVFX(booster, settings.VFXArriveTemplate, settings.EventBoosterRenderLayers);
            await TransformBooster(booster, tileToReplace.GameObject.WorldPosition, ReferenceMode.World, Time.FromSeconds(settings.EventBoosterTime));
            await Task.Delay(settings.EventBoosterDelayMS);

            return true;
        }

        /// <summary>
        /// The effect is parented to the booster at local Z 1 so it follows it; nothing happens if
        /// no CreateVFX handler is set.
        /// </summary>
        private void SpawnVFX(GameObject booster, string vfx, string renderLayers = "Menu + 1")
        {
            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(vfx, booster.WorldPosition, obj =>
            {
                obj.Parent = booster;
                obj.LocalPosition = Vector3.Zero.WithZ(1);
                obj.RenderLayers = renderLayers;
            });
        }

        private GameObject GenerateBooster(BoosterType type, bool isEventBooster = false)
        {
            var itemDataTable = World.GetGlobalComponent<Game.DataTables.ItemDataTable>();
            // The booster type's name is looked up in the item table to find the template file.
            var boosterTemplate = itemDataTable.GetFileName(type.ToString());

            var booster = tileSpawner.GenerateTileByTemplateOrTableName(boosterTemplate, false);

            booster.GetComponent<Powerup>()?.Init(null);
            var boosterTile = booster.GetComponent<Scripts.Tile>();
            if (boosterTile != null)
            {
                boosterTile.IsTappable = false;
            }

            // A pre-level booster is taken from the inventory and the saved pre-level list, and
            // the save is written right away. Event boosters cost nothing and go to the other
            // queue.
            if (!isEventBooster)
            {
                var prelevelBoosterItem = inventory.GetKeyValuePair(Game.Tutorials.TutorialUtils.GetBoosterId(type)).Key;

                inventory.RemoveItem(prelevelBoosterItem);
                playerSave.PreLevelBoosters.Remove(type);
                GeneratedBoosters.Add(prelevelBoosterItem);

                prelevelBoostersToPlace.Add(booster);
                World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
            else
            {
                merlinBoostersToPlace.Add(booster);
            }

            World.GetGlobalComponent<OneLinerTracking>()?.AddBooster(type.ToString());

            return booster;
        }
    }
}
