/*
 * Refills the board with tiles from spawning points until the current stage's ball quota is met.
 * Once the level requirements UI hides, it listens to cluster collection, board unfreeze, stage
 * transitions and colliders leaving spawning points, and each of these only sets a trigger flag;
 * the spawning itself runs in OnPostUpdate once the board is settled. The set of active points is
 * recomputed per stage, and collider hooks move between points that leave or join it. Each spawn
 * picks a random free point, preferring points with special item settings, generates a tile,
 * pushes it out and adds it to the level.
 */
using Game.Characters;
using Game.Components;
using Game.LevelEnd;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Shuffling;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Scripts.TileGenerators;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Game.Scripts.Spawning
{
    [Ixtarex.Engine.Component("Scripts/Spawning/Tile Spawner", false)]
    public class TileSpawner : Component
    {
        private EventManager eventManager = null;
        private Level level = null;
        private GameLogic gameLogic = null;
        private Stages.StagedLevel stagedLevel = null;
        private FailSafe failSafe = null;
        private CharacterManager characterManager = null;
        private CollectibleSpawnHandler collectibleSpawnHandler = null;
        /// <summary>
        /// Set by any trigger event and cleared only after UpdateSpawning runs, so a trigger raised
        /// while spawning is blocked waits for a later frame where all conditions pass.
        /// </summary>
        private bool triggered = false;
        /// <summary>
        /// How many more balls the current stage needs: the stage target minus the tiles already
        /// counted, never negative.
        /// </summary>
        private int requiredBallCount = 0;
        public DeferredAction OnStarted { get; set; } = new DeferredAction();
        /// <summary>
        /// After RefreshSpawningPoints this holds a deferred query, so each enumeration re-checks
        /// which points are enabled and lie on the captured stages.
        /// </summary>
        public IEnumerable<SpawningPoint> ActiveSpawningPoints { get; private set; } = Enumerable.Empty<SpawningPoint>();
        public CachedWeightedTileGenerator TileGenerator { get; private set; } = new CachedWeightedTileGenerator();
        public bool IsSpawning
        {
            get
            {
                if (requiredBallCount == 0)
                {
                    return false;
                }
                // With a nonzero quota, spawning counts as ongoing while no active point holds a
                // tile, or while any tile inside a point is still awake.
                IEnumerable<Tile> tilesInsideSpawningPoints = ActiveSpawningPoints.SelectMany((SpawningPoint sp) => sp.TilesInside);
                return tilesInsideSpawningPoints.None() || tilesInsideSpawningPoints.Any((Tile t) => t.IsSleeping() == false);
            }
        }
        public Action<SpawningPoint> OnSpawning { get; set; }

        public override void OnStart()
        {
            this.eventManager = this.World.GetGlobalComponent<EventManager>();
            this.level = this.World.GetGlobalComponent<Level>();
            this.gameLogic = this.World.GetGlobalComponent<GameLogic>();
            this.gameLogic.OnLevelEnding += OnLevelEnding;
            this.stagedLevel = this.World.GetGlobalComponent<Stages.StagedLevel>();
            this.failSafe = this.World.GetGlobalComponent<Shuffling.FailSafe>();
            this.characterManager = this.World.GetGlobalComponent<CharacterManager>();
            this.collectibleSpawnHandler = this.World.GetGlobalComponent<CollectibleSpawnHandler>();

            this.eventManager.UI_OnLevelRequirementsHidden += OnLevelRequirementsHidden;
            RecalculateRequiredBallCount();

            // OnStarted is posted through the world context rather than invoked inline, so its
            // listeners run after this start call has returned.
            World.Context.Post((arg) => this.OnStarted.Invoke(), this);
        }
        public override void OnStop()
        {
            // Removes the hooks added here and in OnLevelRequirementsHidden, including the
            // collider-exit hooks on every currently active point.
            UnsubscribeSpawningPointEvents(ActiveSpawningPoints);
            this.gameLogic.OnLevelEnding -= OnLevelEnding;
            this.eventManager.UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;
            this.eventManager.OnStageTransitionFinished -= RefreshSpawningPointsWhenStageTransitionFinished;
            this.eventManager.OnClusterCollected -= TriggerWhenClusterCollected;
            this.eventManager.OnUnfreezeBoard -= Trigger;
            this.eventManager.OnStageTransitionFinished -= TriggerWhenStageTransitionFinished;

            this.eventManager = null;
            this.level = null;
            this.stagedLevel = null;
            this.failSafe = null;
            this.characterManager = null;
        }
        public override void OnPostUpdate()
        {
            // Spawning waits until the board is idle: nothing is being collected unless the level
            // has ended, the board is not frozen, no stage transition is running, the fail-safe is
            // not running, and the character's skill is idle. With no character, the
            // null-conditional comparison is false, so spawning does not run.
            if (triggered == true && (this.level.IsCollecting == false || this.World.GetGlobalComponent<GameLogic>().IsLevelEnded) && this.level.Frozen == false && this.stagedLevel.IsInTransition == false && this.failSafe.IsRunning == false && this.characterManager.Character?.Skill.State == CharacterSkill.CharacterSkillState.Idle)
            {
                UpdateSpawning();

                triggered = false;
            }
        }
        private void OnLevelEnding(Game.LevelEnd.LevelEndSequence sequence)
        {
            // Any state change of the ending sequence sets the trigger.
            sequence.OnStateChanged += TriggerWhenLevelEndSequenceResumed;
        }
        private void OnLevelRequirementsHidden()
        {
            // One-shot: it unhooks itself so the subscriptions below are added only once, then
            // refreshes the points and triggers the first spawn.
            this.eventManager.UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;

            this.eventManager.OnStageTransitionFinished += RefreshSpawningPointsWhenStageTransitionFinished;
            this.eventManager.OnClusterCollected += TriggerWhenClusterCollected;
            this.eventManager.OnUnfreezeBoard += Trigger;
            this.eventManager.OnStageTransitionFinished += TriggerWhenStageTransitionFinished;

            RefreshSpawningPoints();
            Trigger();
        }
        private void RefreshSpawningPointsWhenStageTransitionFinished(Stage stage)
        {
            RefreshSpawningPoints();
        }
        private void RefreshSpawningPoints()
        {
            // The ToList snapshot is taken before reassigning because the new value is a lazy
            // query; the snapshot lets the two Except calls find the points that left and the
            // points that joined.
            List<SpawningPoint> oldSpawningPointsList = ActiveSpawningPoints.ToList();

            Stages.Stage currentStage = this.stagedLevel.CurrentStage;
            Stages.Stage previousStage = this.stagedLevel.PreviousStage;
            if (currentStage != null)
            {
                this.ActiveSpawningPoints = World.EnumerateActiveComponents<SpawningPoint>()
                    .Where(sp => sp?.Enabled ?? false)
                    .Where((sp) =>
                    {
                        bool isPointOnPreviousStage = false;
                        // A point on the previous stage stays active only when that stage can
                        // still be fulfilled by the stages that follow it.
                        if (previousStage != null && previousStage.CanBeFulfilledByFollowingStages)
                        {
                            isPointOnPreviousStage = IsSpawningPointOnStage(sp, previousStage);
                        }
                        return IsSpawningPointOnStage(sp, currentStage) || isPointOnPreviousStage;
                    });
            }
            else
            {
                this.ActiveSpawningPoints = Enumerable.Empty<SpawningPoint>();
            }

            IEnumerable<SpawningPoint> spawningPointsThatDeactivated = oldSpawningPointsList.Except(ActiveSpawningPoints);
            UnsubscribeSpawningPointEvents(spawningPointsThatDeactivated);
            IEnumerable<SpawningPoint> spawningPointsThatActivated = ActiveSpawningPoints.Except(oldSpawningPointsList);
            SubscribeSpawningPointEvents(spawningPointsThatActivated);

            RecalculateRequiredBallCount();
        }
        private bool IsSpawningPointOnStage(SpawningPoint spawningPoint, Stage stage)
            => stage.IsPointOnStage(new Vector2(spawningPoint.GameObject.WorldPosition));

        internal GameObject GenerateTileByTemplateOrTableName(string templateOrTableName, bool cacheTileData = false)
        {
            // Falls back to creating the object from a file of that name when the generator can't
            // initialise for it or is disabled.
            if (TileGenerator.TryInit(templateOrTableName))
            {
                if (TileGenerator.Enabled)
                {
                    return TileGenerator.Generate(null, cacheTileData);
                }
            }
            return this.World.CreateObjectFromFile(templateOrTableName);
        }
        private void SubscribeSpawningPointEvents(IEnumerable<SpawningPoint> spawningPoints)
        {
            foreach (SpawningPoint sp in spawningPoints)
            {
                // A collider leaving the point's trigger area only sets the trigger flag.
                sp.Collider.OnTriggerExit2D += TriggerWhenColliderLeftSpawningPoint;
            }
        }
        private void UnsubscribeSpawningPointEvents(IEnumerable<SpawningPoint> spawningPoints)
        {
            foreach (SpawningPoint sp in spawningPoints)
            {
                sp.Collider.OnTriggerExit2D -= TriggerWhenColliderLeftSpawningPoint;
            }
        }
        private void RecalculateRequiredBallCount()
        {
            if (this.stagedLevel.CurrentStage != null)
            {
                int amountOfBalls = this.stagedLevel.CurrentStage.AmountOfBalls;
                IEnumerable<Tile> currentBalls = this.stagedLevel.CurrentStage.EveryTileCountsAsBall ? this.level.AvailableTiles : this.level.AvailableBalls;
                // Example: a stage that needs 30 with 27 counted tiles present gives 3 to spawn,
                // and 32 present gives 0 rather than -2. EveryTileCountsAsBall switches the count
                // from balls to all available tiles.
                int ballCountToBeSpawned = GameMath.Max(amountOfBalls - currentBalls.Count(), 0);
                this.requiredBallCount = ballCountToBeSpawned;
            }
            else
            {
                this.requiredBallCount = 0;
            }
        }
        private void TriggerWhenClusterCollected(Cluster cluster) => Trigger();
        private void TriggerWhenStageTransitionFinished(Stage stage) => Trigger();
        private void TriggerWhenColliderLeftSpawningPoint(Collider2D collider) => Trigger();
        private void TriggerWhenLevelEndSequenceResumed(object sender, LevelEndStateChangedEventArgs args) => Trigger();
        private void Trigger()
        {
            this.triggered = true;
        }
        private void UpdateSpawning()
        {
            RecalculateRequiredBallCount();

            // Free points are gathered once per pass, so each point spawns at most one tile per
            // UpdateSpawning call.
            List<SpawningPoint> freeSpawningPoints = ActiveSpawningPoints.Where(sp => sp.IsFree).ToList();
            while (requiredBallCount > 0 && freeSpawningPoints.Any())
            {
                // The picker returns null only for an empty list, which the loop condition already
                // rules out.
                SpawningPoint spawner = PickNextSpawningPoint(freeSpawningPoints);
                if (spawner != null)
                {
                    //Remove the spawner from used spawners so that sequential slots can't also spawn
                    freeSpawningPoints.Remove(spawner);
                    // The point was removed before spawning, so a failed generation still shrinks
                    // the list and the loop ends even if every point returns null.
                    GameObject obj = Spawn(spawner);
                    if (obj != null)
                    {
                        Tile tile = obj.GetComponent<Tile>();
                        this.level.AddTile(tile, false);
                        World.GetGlobalComponent<OneLinerTracking>()?.SpawnTile(tile);
                        // Only successful spawns count toward the quota.
                        requiredBallCount--;
                        World.GetGlobalComponent<EventManager>().OnTileAddedDisposable?.Invoke(tile);
                    }
                }
            }
        }
        private GameObject Spawn(SpawningPoint spawningPoint)
        {
            GameObject spawningObject = GenerateTileFromSpawner(spawningPoint);
            if (spawningObject == null)
            {
                return null;
            }

            // Listeners get the point before the tile is positioned or pushed.
            OnSpawning?.Invoke(spawningPoint);

            spawningObject.WorldPosition = spawningPoint.GameObject.WorldPosition;
            // Example: a direction vector of (1, 0) with InitialForce 5 gives an impulse of (5,
            // 0); a zero or negative force leaves the tile unpushed. The spawned object is
            // expected to carry a RigidBody2D.
            if (spawningPoint.InitialForce > 0)
            {
                Vector2 directionVector = spawningPoint.Direction.ToVector2();
                Vector2 forceVector = directionVector * spawningPoint.InitialForce;
                RigidBody2D rigitBody2D = spawningObject.GetComponent<RigidBody2D>();
                rigitBody2D.AddForce(forceVector, ForceMode2D.Impulse);
            }
            Tile tileSpawnedFromSpawningPoint = spawningObject.GetComponent<Tile>();
            // Only objects with a Tile component are registered with the point.
            if (tileSpawnedFromSpawningPoint != null)
            {
                spawningPoint.AddTile(tileSpawnedFromSpawningPoint);
            }
            return spawningObject;
        }

        private GameObject GenerateTileFromSpawner(SpawningPoint spawningPoint)
        {
            // Short-circuit: a pending queue entry wins without asking whether this point should
            // spawn a collectible, and in either case the next queued item data is dequeued.
            if (collectibleSpawnHandler.ShouldSpawnFromQueue() || collectibleSpawnHandler.ShouldSpawnCollectible(spawningPoint))
            {
                return spawningPoint.GenerateTile(collectibleSpawnHandler.DequeueItemData());
            }
            else
            {
                return spawningPoint.Generate();
            }
        }

        private SpawningPoint PickNextSpawningPoint(IEnumerable<SpawningPoint> freeSpawningPoints)
        {
            if (freeSpawningPoints.Any())
            {
                // Points with special item settings are preferred, and the pick falls back to all
                // free points only when none of those are free. Both picks use the TileGenerator
                // random stream.
                IEnumerable<SpawningPoint> nonEmptySpawningPoints = freeSpawningPoints.Where(sp => sp.GetSpecialItemSettings().Any());
                if (nonEmptySpawningPoints.Any())
                {
                    return Random.Pick(nonEmptySpawningPoints, RandomType.TileGenerator);
                }
                else
                    return Random.Pick(freeSpawningPoints, RandomType.TileGenerator);
            }
            return null;
        }
    }
}
