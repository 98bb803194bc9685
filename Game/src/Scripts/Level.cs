/*
 * Runs one board session: it gathers the tiles placed in the scene, swaps joker placeholders for
 * real tiles, and tracks every tile that the player or a skill sets into collection.
 * CollectCluster takes an input block keyed by the cluster and hands each element to a collecting,
 * replacing or discarding action. Those actions call back into OnTileCollected, OnTileReplaced,
 * OnTileDiscarded or OnPowerupTileDelayedActivation, which each drop the tile from
 * clustersToCollect and call CheckIfClusterCollected. When a cluster's pending list empties, the
 * cluster is reported, its spent tiles are destroyed and its block is released, and once no
 * cluster remains a short extra block lasts until OnUpdate lifts it. Queries such as
 * AvailableTiles filter the board by stage, safe area and collection state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Components;
using Game.Flyer;
using Game.Levels;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Util;

namespace Game.Scripts
{
    /// <summary>
    /// Board component that owns the tile list, the clusters being collected and the input blocks
    /// tied to them, and answers board queries for other systems.
    /// </summary>
    [Component("Scripts/Level", false)]
    public class Level : Component
    {
        #region Class Members

        [Browsable(false)]
        public int Moves { get; set; } = 99;
        [Browsable(false)]
        public string SkillType { get; set; } = "ANY";
        [Browsable(false)]
        public Difficulty Difficulty { get; set; } = Difficulty.Normal;
        [Browsable(false)]
        public EndType TopEndType { get; set; } = EndType.Opened;

        /// <summary>
        /// Becomes true inside the TileSpawner.OnStarted handler, just before CreateLevel fills
        /// AllTiles.
        /// </summary>
        public bool IsLoaded { get; private set; } = false;
        public DataTables.LevelData Data { get; private set; }
        public List<Tile> AllTiles { get; } = new List<Tile>();
        /// <summary>
        /// Set in CreateLevel to a deferred OfType query, so every enumeration scans World.Root
        /// again and sees collectables added or removed since then.
        /// </summary>
        public IEnumerable<ICollectable> AllCollectable { get; private set; } = Enumerable.Empty<ICollectable>();
        public IEnumerable<IDarkenable> Darkenables => World.EnumerateActiveComponents<IDarkenable>();

        public GameObject TilesParentObj { get; private set; }
        public TileSpawner TileSpawner { get; set; }

        /// <summary>
        /// Max over a nullable projection returns null instead of throwing when no cluster is being
        /// collected.
        /// </summary>
        public int? LargestClusterToCollect => clustersToCollect.Keys.Max(cl => (int?)cl.Count);
        public bool IsCollecting => clustersToCollect.Count > 0;
        public bool AreTilesMoving { get; private set; }

        public bool Frozen { get; private set; }
        /// <summary>
        /// Passes currentStage = true; GetTilesOnStage falls back to the whole AllTiles list when
        /// there is no staged level or no current stage.
        /// </summary>
        public List<Tile> TilesOnStageInSafeArea => GetTilesOnStage(true);

        public List<Tile> GetTilesOnStage(bool currentStage = false, bool returnWholeStageTiles = false, bool forceUpdate = false)
        {
            return stagedLevel?.CurrentStage?.GetTilesOnStage(AllTiles, currentStage, returnWholeStageTiles, forceUpdate) ?? AllTiles;
        }

        public bool IsInSafeArea(Tile tile)
        {
            // Uses the world-space box that OnUpdate recomputes each frame, so it is only valid
            // after OnStart has set globalSafeArea.
            return globalSafeArea.Value.Contains(tile.GameObject.WorldPosition);
        }

        /// <summary>
        /// Tiles a player or skill may act on now: on the current stage, inside the safe area, not
        /// being collected, not click-through, not a powerup with a timed tap set, and not held by
        /// any cluster in clustersToCollect. The query is rebuilt on each read.
        /// </summary>
        public IEnumerable<Tile> AvailableTiles
        {
            get
            {
                IEnumerable<Tile> tilesUnderCollection = clustersToCollect.Values.SelectMany(t => t);
                
                return TilesOnStageInSafeArea
                    .Where(tile => !tile.IsBeingCollected && !tile.IsClickThrough && tile.GetComponent<Powerup>()?.IsTimedTapSet != true && IsInSafeArea(tile))
                    .Except(tilesUnderCollection);
            }
        }
            
        /// <summary>
        /// Narrows AvailableTiles to balls that are not protected; AvailableBallsForSkill and
        /// ReplaceableBalls build on this.
        /// </summary>
        public IEnumerable<Tile> AvailableBalls => AvailableTiles.Where(tile => tile.IsBall && !tile.IsProtected);

        public IEnumerable<Tile> AvailableBallsForSkill => AvailableBalls.Where(tile => !tile.ExcludedInCharacterSkill);

        /// <summary>
        /// Replaceable balls must also not be scarce, must allow replacement and must carry no
        /// attachments.
        /// </summary>
        public IEnumerable<Tile> ReplaceableBalls =>
            AvailableBalls.Where(tile => !tile.IsScarce && tile.IsReplaceable && tile.Attachments.None());

        public IEnumerable<Tile> DestructibleWithMoreOrEqualsHP(int hp)
        {
            // Only tiles that carry a DestructibleItem count; a tile with health exactly hp is
            // included.
            return TilesOnStageInSafeArea.Where(tile => tile.GetComponent<Destructible.DestructibleItem>() is { } destructibleItem && destructibleItem.CurrentHealth >= hp && IsInSafeArea(tile));
        }
        #endregion

        #region Component Lifecycle

        public override void OnStart()
        {
            // Globals are fetched before anything else because every later step, including the
            // TileSpawner handler, uses them.
            TileSpawner = World.GetGlobalComponent<TileSpawner>();
            gameSettings = World.GetGlobalComponent<GameSettings>();
            var levelManager = World.GetGlobalComponent<LevelManager>();
            ((ICanUpdateCurrentLevel)levelManager).UpdateCurrentLevel();
            Data = levelManager.CurrentLevel.Data;
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            World.GetGlobalComponent<OneLinerTracking>()?.OnLevelStart();
            inputHandler = World.GetGlobalComponent<InputHandler>();

            // The local safe area is computed once here; only the world-space box is recalculated
            // later, in OnUpdate.
            localSafeArea = CalculateLocalSafeArea();
            globalSafeArea = CalculateGlobalSafeArea();

            FirebaseCrashlytics.Instance.Log("Level Onstarted");
            
            // CreateLevel must wait for the spawner to start; IsLoaded is set first so handlers of
            // OnLevelLoaded already see the level as loaded.
            TileSpawner.OnStarted += () =>
            {
                FirebaseCrashlytics.Instance.Log("TilerSpawner Onstarted");

                IsLoaded = true;
                CreateLevel();
                OnLevelLoaded.Invoke();
            };
            
            // InitializeLevel is posted to the world context, so it runs after OnStart returns,
            // not inside it.
            World.Context.Post(InitializeLevel, this);

            // Input stays blocked from the start of the level; the block's Dispose is handed to
            // the coroutine with the enumerator so it is released once BlockInputAtStart finishes.
            var blockInputScope = inputHandler.BlockInput(ScopeID(nameof(OnStart)));
            Action unblockInputAtEnd = blockInputScope.Dispose;

            GameObject.AddComponent<Coroutine>(BlockInputAtStart(), unblockInputAtEnd);
        }

        /// <summary>
        /// First waits until no cluster is collecting, the board is not frozen and no stage
        /// transition runs. CreateLevel ends with DisableBoard, which sets Frozen, so this loop
        /// holds until UnfreezeBoard is called. It then waits TimeToUnlockInputOnStart more; for
        /// example, unfrozen at 3 s with a 0.5 s setting, the coroutine ends on the first frame at
        /// or after 3.5 s.
        /// </summary>
        IEnumerator BlockInputAtStart()
        {
            while (IsCollecting || Frozen || stagedLevel is {IsInTransition:true})
            {
                yield return null;
            }

            Time timeToUnlockInputAfterLevelStart = World.TotalTime + World.GetGlobalComponent<GameSettings>().TimeToUnlockInputOnStart;
            
            while (World.TotalTime < timeToUnlockInputAfterLevelStart)
            {
                yield return null;
            }
        }

        public override void OnUpdate()
        {
            // Recomputed every frame so IsInSafeArea follows the SafeTileArea object if it moves.
            globalSafeArea = CalculateGlobalSafeArea();

            AreTilesMoving = false;
            // Any single tile with a speed of 2 or more marks the board as moving; the loop stops
            // at the first one.
            foreach (Tile tile in AllTiles)
            {
                RigidBody2D rigidBody = tile.GetComponent<RigidBody2D>();
                if (rigidBody != null && rigidBody.LinearVelocity.Length >= 2f)
                {
                    AreTilesMoving = true;
                    break;
                }
            }

            // Out-of-bounds cleanup is skipped while clusters are collecting, so tiles taking part
            // in a collection are not discarded mid-action. levelBoundingBox is null when no edge
            // meshes were found.
            if (levelBoundingBox != null && IsCollecting == false)
            {
                // Delete any tiles that are outside the level!
                AllTiles.Where(tile => !levelBoundingBox.Value.Contains(new Vector2(tile.GameObject.WorldPosition)))
                    .ForEach(SilentDiscardTile);
            }

            // Lifts the short block taken in CheckIfClusterCollected once
            // BoardUnlockDelayAfterCollection has passed; for example, completion at 10 s with a
            // 0.4 s delay unblocks on the first frame at or after 10.4 s.
            if (clusterCollectionCompleteTime != null)
            {
                Time timeAfterCollect = World.TotalTime - clusterCollectionCompleteTime ?? default;
                Time delayTime = gameSettings.BoardUnlockDelayAfterCollection;
                if (timeAfterCollect >= delayTime)
                {
                    clusterCollectionCompleteTime = null;
                    delayedCollectInputBlock?.Dispose();
                    delayedCollectInputBlock = null;
                }
            }
        }

        public override void OnStop()
        {
            // Detaches the handlers added in InitializeLevel so the event manager keeps no
            // reference to this stopped level.
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
            
            if (clusterCollectionCompleteTime != null)
            {
                clusterCollectionCompleteTime = null;
                delayedCollectInputBlock?.Dispose();
                delayedCollectInputBlock = null;
            }

            // Every per-cluster block still held is disposed, since no completion callback will
            // release it after the level stops.
            collectInputBlocks.Values.ForEach(ib => ib.Dispose());
            collectInputBlocks.Clear();
        }

        #endregion

        #region Private members

        /// <summary>
        /// CallerMemberName fills in the calling method, so ScopeID() inside
        /// CheckIfClusterCollected yields "Level/CheckIfClusterCollected".
        /// </summary>
        private static string ScopeID([CallerMemberName] string scope = null) => $"Level/{scope}";

        /// <summary>
        /// Runs once, posted from OnStart: loads the top scene, derives the level bounding box and
        /// collects the board-only tile conditions.
        /// </summary>
        private void InitializeLevel(object state)
        {
            CreateTopScene();

            var levelEdgeMeshGenerator = World.GetGlobalComponent<LevelEdgeMeshGenerator>();
            // Only non-editor meshes of the edge generator count; the bounding box spans the union
            // of their world boxes.
            List<MeshComponent> edgeMeshes = levelEdgeMeshGenerator?.GameObject.AllComponents
                .OfType<MeshComponent>()
                .Where(mesh => !mesh.IsEditorOnly())
                .ToList();

            if (edgeMeshes?.Count > 0)
            {
                var minEdge = new Vector2(edgeMeshes.Min(mesh => mesh.WorldBoundingBox.MinEdge.X), edgeMeshes.Min(mesh => mesh.WorldBoundingBox.MinEdge.Y));
                var maxEdge = new Vector2(edgeMeshes.Max(mesh => mesh.WorldBoundingBox.MaxEdge.X), edgeMeshes.Max(mesh => mesh.WorldBoundingBox.MaxEdge.Y));

                // The box is kept only when all four edges are real numbers; otherwise
                // levelBoundingBox stays null and OnUpdate discards nothing.
                if (!float.IsNaN(minEdge.X) && !float.IsNaN(minEdge.Y) && !float.IsNaN(maxEdge.X) && !float.IsNaN(maxEdge.Y))
                {
                    levelBoundingBox = new AxisBox2
                    {
                        MinEdge = minEdge,
                        MaxEdge = maxEdge,
                    };
                }
            }

            var allConditions = World.Root.AllComponents.OfType<Condition>();
            var stageConditions = stagedLevel.Stages?.SelectMany(stage => stage.StageConditions);

            // Board conditions are the TileCollectionConditions not owned by a stage, the victory
            // condition or the fail condition.
            BoardTileConditions = allConditions
                .Except(stageConditions ?? Enumerable.Empty<Condition>())
                .Except(World.GetGlobalComponent<GameLogic>().VictoryCondition.Conditions)
                .Except(World.GetGlobalComponent<GameLogic>().FailCondition.Conditions)
                .OfType<TileCollectionCondition>()
                .ToList();

            // Each condition removes itself from the list when it is being destroyed, so
            // GetBoardConditions never sees a dead one.
            BoardTileConditions.ForEach(tileCondition => tileCondition.Destroying += tc => BoardTileConditions.Remove((TileCollectionCondition)tc));

            World.GetGlobalComponent<EventManager>().OnStageTransitionFinished += OnStageTransitionFinished;
            World.GetGlobalComponent<EventManager>().UI_OnLevelRequirementsHidden += OnLevelRequirementsHidden;
        }

        private void CreateTopScene()
        {
            // The loaded top scene is attached under the "TopScene" child of the level components.
            GameObject topSceneSock = World.LevelComponents.GetChildByName("TopScene");
            GameObject topSceneObject = World.CreateObjectFromFile(Data.TopScene);
            topSceneObject.Parent = topSceneSock;
        }

        /// <summary>
        /// Called from the TileSpawner.OnStarted handler. It registers the tiles already in the
        /// scene, swaps each joker for a real tile, assigns tiles to the spawning points they
        /// overlap, then puts the board in contacts-only physics.
        /// </summary>
        private void CreateLevel()
        {
            TilesParentObj = World.Root.AddGameObject(null, "Tiles");

            FirebaseCrashlytics.Instance.Log("Level CreateLevel");

            // AllTiles starts with every Tile component present under the root at this moment.
            foreach (Tile tile in World.Root.AllComponents.OfType<Tile>())
            {
                AllTiles.Add(tile);
            }

            var jokerTiles = World.EnumerateActiveComponents<JokerTile>().ToList();

            // Each joker gets a tile object placed at its position and parented under Tiles. The
            // new tile is added to AllTiles and OnJokerReplaced fires while the joker object still
            // exists; then the joker is disabled, detached and destroyed.
            foreach (var jokerTile in jokerTiles)
            {
                var tileObject = jokerTile.GetTileObject();
                tileObject.WorldPosition = jokerTile.GameObject.WorldPosition;
                tileObject.Parent = TilesParentObj;
                tileObject.MakeNameUnique();
                AllTiles.Add(tileObject.GetComponent<Tile>());
                World.GetGlobalComponent<EventManager>().OnJokerReplaced?.Invoke(jokerTile.GameObject, tileObject);
                
                jokerTile.GameObject.Enabled = false;
                jokerTile.GameObject.Parent = null;
                jokerTile.GameObject.Destroy();
            }

            // A tile belongs to a spawning point when its collider contains that point's position;
            // tiles without a collider are skipped.
            foreach (var spawningPoint in World.EnumerateActiveComponents<SpawningPoint>())
            {
                var tilesOnSpawningPoint = World.GetGlobalComponent<Level>().AllTiles
                    .Where(tile => tile.Collider != null && tile.Collider.Intersects(LevelEditorHelper.ToVector2(spawningPoint.GameObject.WorldPosition)));

                foreach (var tileOnSpawningPoint in tilesOnSpawningPoint)
                {
                    spawningPoint.AddTile(tileOnSpawningPoint);
                }
            }

            FirebaseCrashlytics.Instance.Log($"Level AllTiles Count: {AllTiles.Count}");

            AllCollectable = World.Root.AllComponents.OfType<ICollectable>();
            
            DisableBoard();
        }

        void OnStageTransitionFinished(Stage stage)
        {
            // A null stage counts as covering the whole board, so every condition is marked on
            // stage.
            BoardTileConditions.ForEach(tc => tc.IsOnStage = stage?.IsPointOnStage(new Vector2(tc.GameObject.WorldPosition)) ?? true);
        }
        

        void OnLevelRequirementsHidden()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            // Only detaches itself; the handler has no other effect.
            eventManager.UI_OnLevelRequirementsHidden -= OnLevelRequirementsHidden;
        }
#endregion
        #region Public members

        /// <summary>
        /// Checks the pending lists, so a tile whose action has already reported back no longer
        /// counts.
        /// </summary>
        public bool IsUnderCollection(Tile tile)
        {
            return clustersToCollect.Any(cluster => cluster.Value.Contains(tile));
        }

        public int AmountOfTilesOnStageWithTag(string tag)
        {
            return TilesOnStageInSafeArea.Count(t => t.Tag == tag);
        }

        /// <summary>
        /// The world position is read before reparenting so it can be restored when
        /// preserveWorldPosition is true. MakeNameUnique runs after reparenting, under the Tiles
        /// parent.
        /// </summary>
        public void AddTile(Tile tile, bool preserveWorldPosition = false)
        {
            var worldPosition = tile.GameObject.WorldPosition;

            tile.GameObject.Parent = TilesParentObj;
            tile.GameObject.MakeNameUnique();

            AllTiles.Add(tile);

            if (preserveWorldPosition == true)
            {
                tile.GameObject.WorldPosition = worldPosition;
            }

            World.GetGlobalComponent<EventManager>().OnTileAdded?.Invoke(tile);
        }

        internal Tile AddFakeTile(Vector3 worldPosition)
        {
            var tileGO = World.CreateObjectFromFile("Templates/Tiles/Tile_round.tx", "FakeTile", worldPosition);
            var tile = tileGO.GetComponent<Tile>();

            tile.Collider.Enabled = false;
            tile.RigidBody.Enabled = false;
            tile.IsFakeTile = true;
            
            AddTile(tile);

            return tile;
        }

        /// <summary>
        /// Tiles still pending in a cluster are only frozen, not destroyed; CheckIfClusterCollected
        /// destroys them when their cluster completes. OnTileRemoved fires in both cases.
        /// </summary>
        public void RemoveTile(Tile tile)
        {
            if (AllTiles.Contains(tile))
            {
                AllTiles.Remove(tile);
            }

            if (clustersToCollect.None(element => element.Value.Contains(tile)))
            {
                DestroyTileGameObject(tile);
            }
            else
            {
                // Just disable physics if the tile is in a cluster, we'll destroy it when the cluster is complete
                tile.GetComponent<RigidBody2D>().Simulated = false;
            }

            World.GetGlobalComponent<EventManager>().OnTileRemoved?.Invoke(tile);
        }

        /// <summary>
        /// OnTileReplacing fires before anything changes. Position and optionally rotation and
        /// attachments are copied first. The old tile is removed and the new one is added with
        /// preserveWorldPosition, so reparenting under Tiles keeps the copied position.
        /// </summary>
        public void ReplaceTile(Tile newTile, Tile tileToReplace, bool copyOrientation = true,
            bool replaceAttachment = true, bool preserveWorldPosition = false)
        {
            World.GetGlobalComponent<EventManager>().OnTileReplacing?.Invoke(newTile, tileToReplace);

            newTile.GameObject.WorldPosition = tileToReplace.GameObject.WorldPosition;

            if (copyOrientation)
            {
                newTile.GameObject.WorldRotation = tileToReplace.GameObject.WorldRotation;
            }

            if (replaceAttachment)
            {
                newTile.ReplaceAttachments(tileToReplace);
            }

            RemoveTile(tileToReplace);
            AddTile(newTile, true);
        }

        public bool IsTileNeededForGoal(Tile tile)
        {
            // Counts other tiles with the same tag and a TileAction that are still pending in any
            // cluster. CollectCluster calls this after adding its own cluster, so tiles of that
            // cluster are counted too.
            int sumStillCollecting = clustersToCollect.Values.Sum(tiles =>
                tiles.Count(t => t != tile && t.Tag == tile.Tag && t.GetComponent<TileAction>() != null));

            int numberOfTilesNeeded = World.GetGlobalComponent<GameLogic>().VictoryCondition.RemainingNumberOfTilesNeeded(tile.Tag);

            // For example, with 3 tiles still needed and 3 others of that tag already pending, the
            // result is false.
            return numberOfTilesNeeded > sumStillCollecting;
        }
         
        /// <summary>
        /// The out array holds every matching board condition; it is empty when the method returns
        /// false.
        /// </summary>
        public bool IsTileNeededForBoardCondition(string tag, out TileCollectionCondition[] condition)
        {
            var resultCondition = GetBoardConditions(tag);
            condition = resultCondition.ToArray();
        
            return (resultCondition.Any());
        }

        public IEnumerable<TileCollectionCondition> GetBoardAndVictoryConditions(string tag)
        {
            var victoryConditions = World.GetGlobalComponent<GameLogic>().VictoryCondition.Conditions.OfType<TileCollectionCondition>();
            var victoryConditionsInView = victoryConditions.Where(c => c.RemainingNumberOfTilesNeeded(tag, true) > 0);
            
            var boardConditions = GetBoardConditions(tag);
            // Union drops a condition that is both a board condition and a victory condition, so
            // each is returned once.
            return boardConditions.Union(victoryConditionsInView);
        }

        public IEnumerable<TileCollectionCondition> GetBoardConditions(string tag)
        {
            // The typed range variable casts each list entry. A condition counts if it still needs
            // this tag and lies on the current stage; with no stage, all qualify.
            return from TileCollectionCondition tileCondition in BoardTileConditions
                where tileCondition.RemainingNumberOfTilesNeeded(tag, true) > 0
                where stagedLevel?.CurrentStage?.IsPointOnStage(new Vector2(tileCondition.GameObject.WorldPosition)) ??
                      true
                select tileCondition;
        }

        /// <summary>
        /// Wraps a single tile in a new cluster and collects it with the given delay and provider
        /// type.
        /// </summary>
        public void CollectTile(Tile tile, Time collectionDelay, ClusterProviderType providerType)
        {
            Cluster cluster = new Cluster(collectionDelay, providerType, tile);

            CollectCluster(cluster);
        }

        // Collect without presence of an actual tile
        public void CollectTile(Tile tile, Vector3 fakeTilePosition)
        {
            //new collect tile cluster onto fake position
            Cluster cluster = new Cluster(Time.Zero, ClusterProviderType.User, null);
 
            // When tile is null, a fake tile with its collider and rigid body disabled is created
            // at fakeTilePosition to stand for the collected item.
            cluster.AddElement(new ClusterElement
            {
                ActionOnEnd = EndingAction.Collect,
                Tile = tile ?? AddFakeTile(fakeTilePosition)
            });

            // triggerTimedPowerupCollection is set, so any powerup collected here takes the
            // delayed activation path.
            CollectCluster(cluster, true);
        }

        /// <summary>
        /// Entry point for all cluster collection. It blocks input per cluster, records the tiles
        /// that must report back, optionally sets up swoop collection, then starts one action per
        /// element. The cluster ends in CheckIfClusterCollected once every tracked tile has
        /// reported.
        /// </summary>
        public void CollectCluster(Cluster cluster, bool triggerTimedPowerupCollection = false)
        {
            Tile firstTile = cluster?.FirstTile;
            // A cluster without a first tile is ignored before any input block is taken.
            if (firstTile == null)
                return;

            World.GetGlobalComponent<Clusterizer>().RemoveClusterFromCache(cluster);

            var inputBlock = inputHandler.BlockInput($"CollectCluster:{firstTile.GameObject.Name}");
            // The block is keyed by cluster so CheckIfClusterCollected can release exactly this
            // one.
            collectInputBlocks[cluster] = inputBlock;

            // Only elements with an ending action are tracked; EndingAction.None elements never
            // report back, so they must not keep the cluster open.
            var clusterTiles =
                cluster.Where(e => e.ActionOnEnd != EndingAction.None).Select(e => e.Tile).ToList();
            
            if (clusterTiles.Any())
            {
                clustersToCollect.Add(cluster, clusterTiles);
            }
            
            // The flag tells listeners whether the cluster contains a powerup other than the first
            // tile.
            World.GetGlobalComponent<EventManager>().BeforeClusterCollectionStarted?.Invoke(cluster, cluster.Any(x => x.Tile != firstTile && x.Tile.IsPowerup));

            bool beingCollectedBySkill = cluster.ProviderType == ClusterProviderType.Skill ||
                                  firstTile.IsPowerup && firstTile.IsBeingCollectedBySkill;

            bool isCollectedTilesHasChain = Ixtarex.Engine.GameApplication.Instance.World.GetGlobalComponent<Rewarding>().GetChainRewardForTiles(cluster.TilesInCluster) != null;

            // Swoop collection needs the setting enabled, a user cluster, a first tile that is not
            // a powerup, and a chain reward for the cluster's tiles.
            bool isSwoopCollecting = gameSettings.TileSwoopCollectingSettings.IsEnabled
                                     && cluster.ProviderType == ClusterProviderType.User
                                     && !firstTile.IsPowerup
                                     && isCollectedTilesHasChain;

            if (isSwoopCollecting)
            {
                float tileCollectionDelayScaleFactor = gameSettings.TileSwoopCollectingSettings.TileCollectionDelayScale;
                // Scaling happens before CurrentMaxDelay is read, so the reward animation waits
                // for the scaled delays.
                cluster.ScaleCollectionDelayWith(tileCollectionDelayScaleFactor);
                
                var rewardSpawnAnimatorCreator = firstTile.GameObject.AddComponent<TileActions.TileSwoop.Vfx.RewardSpawnAnimatorCreator>();
                rewardSpawnAnimatorCreator.AdditionalDelay = cluster.CurrentMaxDelay;
                rewardSpawnAnimatorCreator.InvokeCreateAnimator();

                var boardEffectManager = World.GetGlobalComponent<Game.BoardEffects.BoardEffectManager>();
                boardEffectManager.HideHintInstantly();
            }
            
            foreach (IClusterElement clusterElement in cluster)
            {
                Tile tile = clusterElement.Tile;
                
                World.GetGlobalComponent<OneLinerTracking>()?.CollectClusterElement(clusterElement);

                
                // A powerup waits for a delayed activation if another powerup led the cluster, it
                // is sensitive, a skill drove the cluster, or the timed trigger is set. For
                // example, when the user taps powerup A that pulls in powerup B, B is delayed
                // while A fires now.
                bool isPowerupActionDelayed = tile.IsPowerup && (firstTile.IsPowerup && firstTile != tile ||
                                                                 tile.IsSensitive ||
                                                                 cluster.ProviderType == ClusterProviderType.Skill ||
                                                                 triggerTimedPowerupCollection);

                bool collectingForVictory = IsTileNeededForGoal(tile);
                bool collectingForBoardCondition = IsTileNeededForBoardCondition(tile.Tag, out var boardTileCondition);
                // The objective flyer is used when the tile still counts toward victory or toward
                // a board condition.
                bool isObjectiveFlyerEnabled = collectingForVictory || collectingForBoardCondition;

                tile.IsBeingCollectedBySkill = beingCollectedBySkill;

                switch (clusterElement.ActionOnEnd)
                {
                    case EndingAction.Collect:

                        // Each callback carries the cluster so the result is booked against the
                        // right pending list.
                        var tileCollectingFactory = new TileActions.TileCollectingFactory
                        {
                            Cluster = cluster,
                            IsDelayedCollection = isPowerupActionDelayed,
                            IsObjectiveFlyerEnabled = isObjectiveFlyerEnabled,
                            IsSwoopCollecting = isSwoopCollecting && tile.IsBall && !tile.IsTiedUp,
                            BoardConditions = boardTileCondition,
                            OnPowerupTileDelayedActivation = tile => OnPowerupTileDelayedActivation(tile, cluster),
                            OnTileCollected = tile => OnTileCollected(tile, cluster),
                            OnTileCollectionAnimationComplete = OnTileCollectionAnimationComplete
                        };

                        tileCollectingFactory.CollectClusterElement(clusterElement);

                        break;
                    case EndingAction.Replace:
                    case EndingAction.CollectAndReplaceThenCollect:
                        var tileReplacing = tile.GameObject.AddComponent<TileActions.TileReplacing>();
                        // Replace swaps the tile after its delay; CollectAndReplaceThenCollect
                        // also collects and then taps the replacement, through OnTileReplaced with
                        // tap set.
                        if (clusterElement.ActionOnEnd == EndingAction.Replace)
                        {
                            tileReplacing.Init(clusterElement.CollectionDelay, t => OnTileReplaced(t, cluster, clusterElement.ReplaceTo, false, cluster.OnElementReplaced), cluster.ProviderType);
                        }
                        else if (clusterElement.ActionOnEnd == EndingAction.CollectAndReplaceThenCollect)
                        {
                            tileReplacing.Init(true, clusterElement.CollectionDelay, t => OnTileReplaced(t, cluster, clusterElement.ReplaceTo, true, cluster.OnElementReplaced),
                                isObjectiveFlyerEnabled, OnTileCollectionAnimationComplete, cluster.ProviderType, boardTileCondition);
                        }

                        break;
                    case EndingAction.Discard:
                        var tileDiscarding = tile.GameObject.AddComponent<TileActions.TileDiscarding>();
                        // Discarded tiles report through OnTileDiscarded, which also counts toward
                        // completing the cluster.
                        tileDiscarding.Init(clusterElement.CollectionDelay, t => OnTileDiscarded(t, cluster), true);
                        break;
                    case EndingAction.None:
                        break;
                }
                
                // If the powerup's action isn't delayed, immediately set the state of the
                // powerup to be active and let PowerupActionHook handle the cluster-continuation.
                if (isPowerupActionDelayed == false && tile.IsPowerup)
                {
                    var powerup = tile.GetComponent<Powerup>();
                    powerup.ActivatePowerupFx(cluster);
                }
            }
            
            // Each CollectCluster call takes its own input block, keyed by cluster. When this
            // cluster tracks no tiles, the block is released here, because no completion
            // callback will ever run to release it.
            if (clusterTiles.Any() == false)
            {
                collectInputBlocks.Remove(cluster);
                inputBlock.Dispose();
                inputBlock = null;
            }
        }

        /// <summary>
        /// Each Contains re-runs the full AvailableTiles query.
        /// </summary>
        internal bool AreBothAvailable(Tile tile, Tile otherTile)
        {
            return AvailableTiles.Contains(tile) && AvailableTiles.Contains(otherTile);
        }

        public void SilentDiscardTile(Tile tile) => SilentDiscardTile(tile, null);

        /// <summary>
        /// Discards a tile outside any cluster: after the optional delay it leaves AllTiles, is
        /// destroyed and OnTileDiscarded fires. OnUpdate uses this for tiles outside the level
        /// bounds.
        /// </summary>
        public void SilentDiscardTile(Tile tile, Time? delay)
        {
            var tileDiscarding = tile.GameObject.AddComponent<TileActions.TileDiscarding>();
            Action<Tile> callback = t =>
            {
                AllTiles.Remove(tile);
                DestroyTileGameObject(tile);
                World.GetGlobalComponent<EventManager>().OnTileDiscarded?.Invoke(tile);
            };

            tileDiscarding.Init(delay, callback, false);
        }

        /// <summary>
        /// Clears IsSensitive even when the cluster is already finished; the tile is removed from
        /// both the pending list and the cluster itself before the completion check.
        /// </summary>
        void OnPowerupTileDelayedActivation(Tile activatedPowerupTile, Cluster cluster)
        {
            activatedPowerupTile.IsSensitive = false;

            if (clustersToCollect.ContainsKey(cluster) == false)
                return;

            clustersToCollect[cluster].Remove(activatedPowerupTile);
            cluster.RemoveTileFromCluster(activatedPowerupTile);
            CheckIfClusterCollected(cluster);
        }

        void OnTileCollected(Tile collectedTile, Cluster clusterCollected, bool replaced = false)
        {
            // Callbacks for clusters not being tracked are ignored, which keeps the indexer below
            // from throwing.
            if (clustersToCollect.ContainsKey(clusterCollected) == false)
                return;

            List<Destructible.DestructibleItem> destructibleItems = new List<Destructible.DestructibleItem>();
            collectedTile.GameObject.AllActiveComponents
                .Where(component => component is Destructible.DestructibleItem)
                .ForEach(component => destructibleItems.Add(component as Destructible.DestructibleItem));

            // OnTileCollected fires only when the tile is really gone: no live destructible item
            // remains and it is not indestructible.
            if (destructibleItems.Any(item => item.IsAlive()) == false && collectedTile.Indestructible == false)
                World.GetGlobalComponent<EventManager>().OnTileCollected?.Invoke(collectedTile, replaced);

            clustersToCollect[clusterCollected].Remove(collectedTile);
            CheckIfClusterCollected(clusterCollected);
        }

        private void OnTileCollectionAnimationComplete(string tileTag)
        {
            World.GetGlobalComponent<EventManager>().OnTileCollectionAnimationComplete?.Invoke(tileTag);
        }

        /// <summary>
        /// Builds the replacement from the replaceTo template or table name and swaps it in without
        /// copying rotation. The old tile, still pending, is only frozen by RemoveTile and is
        /// destroyed when the cluster completes. The old tile is then booked as collected with
        /// replaced set.
        /// </summary>
        void OnTileReplaced(Tile collectedTile, Cluster clusterCollected, string replaceTo, bool tap, Action<Tile> OnTileReplaced)
        {
            GameObject newTile = TileSpawner.GenerateTileByTemplateOrTableName(replaceTo, false);

            var tile = newTile.GetComponent<Tile>();

            if (newTile.GetComponent<Powerup>() is { } powerup)
            {
                OnPowerupReplaced(powerup, tile, clusterCollected.ProviderType);
            }

            tile.GeneratedByDiscoBall = collectedTile.GeneratedByDiscoBall;
            
            ReplaceTile(tile, collectedTile, false);
            OnTileReplaced?.Invoke(tile);

            // When tap is set, the new tile is tapped through FreeBlastTapLogic after the swap.
            if (tap == true)
            {
                // Tap on new powerup after the replace
                World.GetGlobalComponent<FreeBlastTapLogic>().DeferredTap(newTile.GetComponent<Tile>(), true);
            }

            OnTileCollected(collectedTile, clusterCollected, true);
        }

        /// <summary>
        /// Only powerups spawned by a skill count as rewards, fire OnRewardSpawned and become
        /// comboable.
        /// </summary>
        void OnPowerupReplaced(Powerup powerup, Tile tile, ClusterProviderType providerType)
        {
            bool isReward = providerType == ClusterProviderType.Skill;
            
            if (isReward)
            {
                World.GetGlobalComponent<EventManager>().OnRewardSpawned?.Invoke(tile);
            }

            // Only skill spawned powerups are allowed to be collected by normal gameplay
            powerup.Comboable = isReward;
        }

        /// <summary>
        /// Counts the discarded tile as done for its cluster and fires OnTileDiscarded before the
        /// completion check.
        /// </summary>
        void OnTileDiscarded(Tile discardedTile, Cluster clusterCollected)
        {
            if (clustersToCollect.ContainsKey(clusterCollected) == false)
                return;

            clustersToCollect[clusterCollected].Remove(discardedTile);
            World.GetGlobalComponent<EventManager>().OnTileDiscarded?.Invoke(discardedTile);

            CheckIfClusterCollected(clusterCollected);
        }

        /// <summary>
        /// Callers check ContainsKey first, so the indexer has an entry. Nothing happens until the
        /// pending list is empty.
        /// </summary>
        void CheckIfClusterCollected(Cluster clusterCollected)
        {
            if (clustersToCollect[clusterCollected].Count == 0)
            {
                // A copy is reported because the original is removed from clustersToCollect and
                // tiles may be removed from the copy below.
                Cluster collected = new Cluster(clusterCollected);
                clustersToCollect.Remove(clusterCollected);

                List<Tile> destructed = new List<Tile>();
                List<Tile> undestructed = new List<Tile>();

                foreach (Tile tile in collected.TilesInCluster)
                {
                    List<Destructible.DestructibleItem> destructibleItems = new List<Destructible.DestructibleItem>();
                    tile.GameObject.AllActiveComponents
                        .Where(component => component is Destructible.DestructibleItem)
                        .ForEach(component => destructibleItems.Add(component as Destructible.DestructibleItem));

                    // destructed holds tiles that stay on the board because a destructible item is
                    // still alive or the tile is indestructible; undestructed holds the rest,
                    // which leave AllTiles.
                    if (destructibleItems.Any(item => item.IsAlive()) || tile.Indestructible)
                        destructed.Add(tile);
                    else
                    {
                        undestructed.Add(tile);
                        AllTiles.Remove(tile);
                    }
                }

                // Surviving tiles are taken out of the reported cluster unless they are tied up,
                // which stay in it.
                foreach (Tile tile in destructed)
                {
                    if (tile.IsTiedUp == false)
                    {
                        collected.RemoveTileFromCluster(tile);
                    }
                }

                World.GetGlobalComponent<EventManager>().OnClusterCollected?.Invoke(collected);

                //Destroy undestructed Tiles
                foreach (Tile tile in undestructed)
                {
                    DestroyTileGameObject(tile);
                }

                // When the last cluster finishes, a short extra block starts; OnUpdate releases it
                // after BoardUnlockDelayAfterCollection. A delay already running is not restarted.
                if (clustersToCollect.Any() == false && clusterCollectionCompleteTime == null)
                {
                    // block input for some time so player can't accidentally break anything when board is moving again
                    delayedCollectInputBlock = inputHandler.BlockInput(ScopeID());
                    clusterCollectionCompleteTime = World.TotalTime;
                }

                // Releases the block taken in CollectCluster for this cluster.
                var inputBlock = collectInputBlocks[clusterCollected];
                collectInputBlocks.Remove(clusterCollected);
                inputBlock.Dispose();
                inputBlock = null;
            }
        }

        /// <summary>
        /// The rigid body is reset before the object is destroyed.
        /// </summary>
        private void DestroyTileGameObject(Tile tile)
        {
            tile.ResetRigidBody();
            tile.GameObject.Destroy();
            tile.SetTexOffsetY(0f);
        }

        /// <summary>
        /// Compares squared distances to avoid a square root. Radii 10 and 10 with
        /// MaxNeighbourDistance 5 give a limit of 25, so centres 24 apart (576 ≤ 625) are
        /// neighbours.
        /// </summary>
        public bool AreNeighbours(Tile tile1, Tile tile2)
        {
            float distanceSq = tile1.GameObject.WorldPosition.DistanceSq(tile2.GameObject.WorldPosition);
            float radius = tile1.Radius + tile2.Radius + gameSettings.MaxNeighbourDistance;
            bool areNeighbours = distanceSq <= radius * radius;
            return areNeighbours;
        }

        /// <summary>
        /// Physics keeps contacts only but the board counts as frozen; CreateLevel ends here, so
        /// BlockInputAtStart waits for UnfreezeBoard.
        /// </summary>
        public void DisableBoard()
        {
            World.GetGlobalComponent<PhysicsBox2D>().PhysicsUpdateState = PhysicsBox2D.UpdateState.ContactsOnly;
            Frozen = true;
        }

        /// <summary>
        /// Stops physics updates entirely; like DisableBoard it sets Frozen.
        /// </summary>
        public void FreezeBoard()
        {
            World.GetGlobalComponent<PhysicsBox2D>().PhysicsUpdateState = PhysicsBox2D.UpdateState.Disabled;
            Frozen = true;
        }

        /// <summary>
        /// The only method here that clears Frozen; it also fires OnUnfreezeBoard.
        /// </summary>
        public void UnfreezeBoard()
        {
            World.GetGlobalComponent<PhysicsBox2D>().PhysicsUpdateState = PhysicsBox2D.UpdateState.Enabled;
            Frozen = false;

            World.GetGlobalComponent<EventManager>().OnUnfreezeBoard?.Invoke();
        }

        AxisBox2? levelBoundingBox;
        AxisBox3? localSafeArea;
        AxisBox3? globalSafeArea;

        /// <summary>
        /// Falls back to a fresh calculation when read before OnStart has set globalSafeArea.
        /// </summary>
        public AxisBox3 SafeArea => globalSafeArea ?? CalculateGlobalSafeArea();

        /// <summary>
        /// Maps the local corners through SafeTileArea to world space and widens z to -100..100, so
        /// Contains on 3D positions ignores depth within that range.
        /// </summary>
        AxisBox3 CalculateGlobalSafeArea()
        {
            AxisBox3 local = localSafeArea ?? CalculateLocalSafeArea();

            return new AxisBox3
            {
                MinEdge = SafeTileArea.ObjectToWorld(local.MinEdge).WithZ(-100f),
                MaxEdge = SafeTileArea.ObjectToWorld(local.MaxEdge).WithZ(100f),
            };
        }

        /// <summary>
        /// Counts how many global spawners list each tile type and picks at random among the types
        /// tied for the highest count. For example, spawners {Red, Blue} and {Red, Green} give Red
        /// 2, so Red is returned. With no enabled global spawner it returns "BallRed".
        /// </summary>
        public string GetWeightedTileTagFromGlobalSpawners()
        {
            var spawningPoints = World.EnumerateActiveComponents<SpawningPoint>()
                .Where(sp => sp?.Enabled == true && sp.IsGlobalSpawner);

            if (spawningPoints.Any())
            {
                var TileTypeCounter = new Dictionary<string, int>();
                foreach (var spawningPoint in spawningPoints)
                {
                    foreach (SpawningPoint.TileSettings tile in spawningPoint.TileTypesToSpawn)
                    {
                        int currTypeAmount = 0;
                        TileTypeCounter.TryGetValue(tile.TileType, out currTypeAmount);
                        TileTypeCounter[tile.TileType] = currTypeAmount + 1;
                    }
                }

                var prevailingColor = TileTypeCounter
                    .Where(x => x.Value == TileTypeCounter.Values.Max())
                    .Select(ballColor => ballColor.Key);

                return Random.Pick(prevailingColor);
            }
            else
            {
                return "BallRed";
            }
        }

        public IEnumerable<string> GetGlobalSpawnerTags()
        {
            // Only the first active global spawner is used.
            var behavior = World.EnumerateActiveComponents<SpawningPoint>().Where(sp => sp.IsGlobalSpawner).FirstOrDefault();
            if (behavior != null)
            {
                var tags = behavior.TileTypesToSpawn.Select(x => x.TileType);
                if (tags != null)
                {
                    return tags;
                }
            }

            return Enumerable.Empty<string>();
        }

        AxisBox3 CalculateLocalSafeArea()
        {
            // The safe area needs exactly two children as corners; any other count yields
            // AxisBox3.Empty. Children at (-300,-500) and (300,500) give min (-300,-500,0) and max
            // (300,500,0).
            if (SafeTileArea.ChildrenCount != 2)
            {
                return AxisBox3.Empty;
            }
            else
            {
                var corners = SafeTileArea.Children.Select(child => child.LocalPosition);

                return new AxisBox3
                {
                    MinEdge = new Vector3(corners.Min(corner => corner.X), corners.Min(corner => corner.Y), 0f),
                    MaxEdge = new Vector3(corners.Max(corner => corner.X), corners.Max(corner => corner.Y), 0f),
                };
            }
        }

        public bool IsTileUnderCollection(Tile tile)
        {
            // Returns true when membership in a pending list and tile.IsBeingCollected agree, both
            // true or both false.
            var isUnderCollection = clustersToCollect.Any(clusterToCollect => clusterToCollect.Value.Contains(tile));
            
            if(isUnderCollection == tile.IsBeingCollected)
                return true;
            return false;
        }

        public HashSet<Tile> GetAffected(Tile tile)
        {
            World.GetGlobalComponent<FreeBlastTapLogic>().GetAffectedCluster(tile, out var affected);
            return affected;
        }

        /// <summary>
        /// Marks the target tile fake, starts a flyer toward it and returns a Replace element whose
        /// delay equals the flight time, so collecting the element swaps in the item when the flyer
        /// arrives.
        /// </summary>
        public ClusterElement CreateFlyerTo(GameObject fromObject, Tile tileToReplace, DataTables.ItemData itemToSpawnData, Time waitBeforeFly, float flyerSpeed = 500, string pathTemplate = null, bool disableRotation = false, Action onComplete = null, EaseHelper easeHelper = null)
        {
            //hide tile underneath flyer pos

            tileToReplace.IsFakeTile = true;

            Time flyTime = CreateFlyerTo(new FlyerPosition(fromObject), 
                                         new FlyerPosition(tileToReplace.GameObject),
            itemToSpawnData, waitBeforeFly, flyerSpeed, pathTemplate, disableRotation, onComplete, easeHelper);
                           
            var flyerClusterElement = new ClusterElement
            {
                ActionOnEnd = EndingAction.Replace,
                CollectionDelay = flyTime,
                ReplaceTo = itemToSpawnData.TemplateFilename,
                Tile = tileToReplace,
            };

            return flyerClusterElement;
        }

        /// <summary>
        /// A path template, when given, switches the flyer from linear to path movement.
        /// </summary>
        Time CreateFlyerTo(FlyerPosition startPosition, FlyerPosition targetPosition, DataTables.ItemData itemToSpawnData, Time waitBeforeFly, float flyerSpeed = 500, string pathTemplate = null, bool disableRotation = false, Action onComplete = null, EaseHelper easeHelper = null)
        {
            var flyerParams = new EventManager.FlyerParameters
            {
                StartPosition = startPosition,
                TargetPosition = targetPosition,
                TemplateFilename = itemToSpawnData.GetBoardFlyerTemplate(),
                PathTemplateFilename = pathTemplate,
                MovementType = string.IsNullOrEmpty(pathTemplate) == false
                    ? EventManager.FlyerParameters.FlyerMovementType.Path
                    : EventManager.FlyerParameters.FlyerMovementType.Linear,
                FlySpeed = flyerSpeed,
                IntroDelay = waitBeforeFly,
                DisableRotation = disableRotation,
                EaseHelper = easeHelper,
                IntroPosition = new Vector3(1000, 1000, 1000),
                OnComplete = onComplete
            };

            // flyTime stays Time.Zero unless the callback runs before Invoke returns, including
            // when no CreateFlyer handler is set.
            Time flyTime = Time.Zero;

            World.GetGlobalComponent<EventManager>().CreateFlyer?.Invoke(flyerParams, returnParameters =>
            {
                flyTime = returnParameters.FlyTime;
            });

            return flyTime;
        }
        /// <summary>
        /// Picks up to numberOfTiles distinct replaceable balls; asking for 5 when only 3 exist
        /// returns those 3.
        /// </summary>
        public List<Tile> GetRandomReplaceableTiles(int numberOfTiles)
        {
            var replaceableTiles = ReplaceableBalls.ToList();

            List<Tile> pickedTiles = new List<Tile>();

            for (int i = 0; i < GameMath.Min(numberOfTiles, replaceableTiles.Count); i++)
            {
                // Each pick excludes tiles already chosen, so no tile appears twice.
                pickedTiles.Add(Random.Pick(replaceableTiles.Except(pickedTiles)));
            }
            
            return pickedTiles;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Maps each cluster being collected to its tiles that have not yet reported back; an empty
        /// list triggers completion.
        /// </summary>
        private readonly Dictionary<Cluster, List<Tile>> clustersToCollect = new Dictionary<Cluster, List<Tile>>();
        /// <summary>
        /// One input block per cluster, released when that cluster completes, when it tracks no
        /// tiles, or in OnStop.
        /// </summary>
        private readonly Dictionary<Cluster, InputBlockScope> collectInputBlocks = new Dictionary<Cluster, InputBlockScope>();
        GameSettings gameSettings = null;
        StagedLevel stagedLevel;
        readonly List<RigidBody2D> frozenBodies = new List<RigidBody2D>();
        readonly List<Catenary2D> frozenCatenaries = new List<Catenary2D>();
        /// <summary>
        /// Time the last cluster finished; non-null while the delayed input block is waiting to be
        /// released.
        /// </summary>
        Time? clusterCollectionCompleteTime = null;
        InputHandler inputHandler;
        InputBlockScope delayedCollectInputBlock;
        /// <summary>
        /// Invoked from the TileSpawner.OnStarted handler right after CreateLevel.
        /// </summary>
        public DeferredAction OnLevelLoaded { get; set; } = new DeferredAction();
        public List<TileCollectionCondition> BoardTileConditions { get; private set; } = new List<TileCollectionCondition>();
        private const string kReferencesCategory = "References";
        [Category(kReferencesCategory)]
        public GameObject SafeTileArea { get; set; }
        [Category(kReferencesCategory)]
        public GameObject SkillBlockerAreas { get; set; }

        #endregion
    }
}
