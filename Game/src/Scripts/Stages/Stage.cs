/*
 * Tracks which tiles and spawning points lie inside one stage's area and whether the stage's
 * conditions are met. OnStart subscribes to tile events, gathers the StageCondition components on
 * the same GameObject and builds axis boxes from StageArea's box colliders, falling back to the
 * level's safe area when the level has a single stage. The tile events only set a dirty flag;
 * GetTilesOnStage rebuilds its cached list when that flag is set, when the cache is older than 0.4
 * seconds, or when asked to. StageActivated enables the conditions, and each condition change
 * re-evaluates them with All or Any logic, raising ConditionFulfilled on a change from unmet to
 * met. OnDestroy removes the event subscriptions.
 */
using Game.DataTables;
using Game.Scripts.Conditions;
using Game.Scripts.Conditions.StageConditions;
using Game.Scripts.Events;
using Game.Scripts.Spawning;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Game.Scripts.Conditions.ConditionHandler;

namespace Game.Scripts.Stages
{
    public class Stage : Component, IFastAccess
    {
        private const string kConfigCategory = "Config";

        #region InspectorDatas

        /// <summary>
        /// Read only through Fulfilled, where it lets a call to FollowingStageFulfilled count as
        /// this stage being fulfilled.
        /// </summary>
        [Category(kConfigCategory)]
        public bool CanBeFulfilledByFollowingStages { get; set; } = false;

        [Category(kConfigCategory)]
        public CameraMode StageCameraMode { get; set; } = CameraMode.LockedToStage;

        [Category(kConfigCategory)]
        public bool ClearTilesAfterLeave { get; set; } = false;

        [Category(kConfigCategory)]
        public bool ClearObstaclesAfterLeave { get; set; } = false;

        [Category("Config")]
        public MatchConditionType MatchCondition { get; set; }

        [Category("Config")]
        public int AmountOfBalls { get; set; }

        [Category("Config")]
        public int AmountOfBallsForTurtle { get; set; } = 99;

        [Category(kConfigCategory)]
        public bool EveryTileCountsAsBall { get; set; } = true;

        [Category(kConfigCategory)]
        public bool ShowOnPreview { get; set; } = true;

        [Category(kConfigCategory)]
        public GameObject StageArea { get; set; }

        #endregion InspectorDatas

        /// <summary>
        /// Editable only while StageCameraMode is FollowTileWithTag, through
        /// IsFollowingTileWithTag.
        /// </summary>
        [Category(kConfigCategory)]
        [Choice("Tags")]
        [EnabledIf(nameof(IsFollowingTileWithTag))]
        public string TargetTag { get; set; }

        public List<SpawningPoint> SpawnerPoints { get; private set; } = new List<SpawningPoint>();
        /// <summary>
        /// A snapshot written only when GetTilesOnStage runs with currentStage set; calls without
        /// it return whatever the last such call stored.
        /// </summary>
        public List<Tile> TilesOnWholseStage { get; set; } = new List<Tile>();

        public event Action ConditionFulfilled;

        /// <summary>
        /// True once the conditions have been met, or once a following stage reported fulfilment
        /// and this stage allows that.
        /// </summary>
        public bool Fulfilled
        {
            get
            {
                return fulfilled || CanBeFulfilledByFollowingStages && followingStageFulfilled;
            }
        }

        private bool followingStageFulfilled = false;
        private List<AxisBox2> stageAreaBoxes;
        /// <summary>
        /// Starts at -1, and tilesChanged starts true, so the first GetTilesOnStage call always
        /// rebuilds the cache.
        /// </summary>
        private float lastTileRefreshTime = -1;
        private List<Tile> tilesOnStage = new List<Tile>();
        private bool tilesChanged = true;
        /// <summary>
        /// While false, CalculateStageAreaSize and the cached GetTilesOnStage return null.
        /// </summary>
        private bool stageAreaKnown = false;
        private bool fulfilled = false;
        private const float refreshTilesOnStageThresholdSec = 0.4f;

        private List<StageCondition> stageConditions = new List<StageCondition>();

        public IReadOnlyList<Condition> StageConditions => stageConditions;

        private Level level;

        private bool IsFollowingTileWithTag => StageCameraMode == CameraMode.FollowTileWithTag;

        private Dictionary<string, string> Tags => World.GetGlobalComponent<ItemDataTable>().TagsDict;

        public enum CameraMode
        {
            FollowTileWithTag,
            LockedToStage
        }

        public override void OnStart()
        {
            base.OnStart();

            World.GetGlobalComponent<EventManager>().OnClusterCollected += OnClusterCollected;
            World.GetGlobalComponent<EventManager>().OnTileDiscarded += OnTileDiscarded;
            World.GetGlobalComponent<EventManager>().OnTileAdded += OnTileAdded;
            World.GetGlobalComponent<EventManager>().OnTileRemoved += OnTileRemoved;

            level = World.GetGlobalComponent<Level>();

            // Only conditions on this stage's own GameObject are collected; each one is bound to
            // this stage and subscribed to.
            foreach (var stageCondition in GameObject.AllComponents.OfType<StageCondition>())
            {
                AddStageCondition(stageCondition);
            }

            var boxColliders = StageArea?.GetComponents<BoxCollider2D>();
            stageAreaBoxes = boxColliders?.Select(boxCollider => BoxFromBoxCollider(boxCollider)).ToList();

            // Needs StageArea set and at least one BoxCollider2D on it.
            stageAreaKnown = StageArea != null && stageAreaBoxes != null && stageAreaBoxes.Count > 0;

            // A null Stages list compares as not equal to 1, so in that case no fallback area is
            // used.
            var isSingleStageLevel = World.GetGlobalComponent<StagedLevel>().Stages?.Count == 1;
            if (!stageAreaKnown && isSingleStageLevel)
            {
                stageAreaKnown = true;
                var safeArea = World.GetGlobalComponent<Level>().SafeArea;
                // The single box spans the XY of the safe area's min and max edges.
                stageAreaBoxes = new List<AxisBox2> { AxisBox2.FromOrderedPoints(safeArea.MinEdge.Sizzle.XY, safeArea.MaxEdge.Sizzle.XY) };
            }
        }

        /// <summary>
        /// Conditions stay disabled until the stage is activated.
        /// </summary>
        public void StageActivated()
        {
            stageConditions.ForEach(stageCondition => stageCondition.EnableCondition());
        }

        protected override void OnDestroy()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();

            if (eventManager != null)
            {
                eventManager.OnClusterCollected -= OnClusterCollected;
                eventManager.OnTileDiscarded -= OnTileDiscarded;
                eventManager.OnTileAdded -= OnTileAdded;
                eventManager.OnTileRemoved -= OnTileRemoved;
            }

            // Unsubscribes from every condition that AddStageCondition subscribed to.
            stageConditions.ForEach(x =>
            {
                x.ConditionChanged -= StageConditionChanged;
            });

            base.OnDestroy();
        }

        /// <summary>
        /// Returns the bounding box of all area boxes; for boxes (0,0)-(2,1) and (1,-1)-(4,3) the
        /// result spans (0,-1)-(4,3).
        /// </summary>
        public AxisBox2? CalculateStageAreaSize()
        {
            if (!stageAreaKnown)
            {
                return null;
            }

            var maxX = stageAreaBoxes.Max(axisBox => axisBox.MaxEdge.X);
            var maxY = stageAreaBoxes.Max(axisBox => axisBox.MaxEdge.Y);
            var minX = stageAreaBoxes.Min(axisBox => axisBox.MinEdge.X);
            var minY = stageAreaBoxes.Min(axisBox => axisBox.MinEdge.Y);

            return AxisBox2.FromPoints(new Vector2(maxX, maxY), new Vector2(minX, minY));
        }

        /// <summary>
        /// tilesToCheck is read only when a refresh happens; otherwise the cached list is returned.
        /// With a refresh at 10.0 s and no tile events, a call at 10.3 s returns the cache and a
        /// call at 10.5 s rebuilds it.
        /// </summary>
        public List<Tile> GetTilesOnStage(IEnumerable<Tile> tilesToCheck, bool currentStage = false, bool returnWholeStageTiles = false, bool forceUpdate = false)
        {
            if (!stageAreaKnown)
            {
                return null;
            }

            if ((World.TotalTime.Seconds - lastTileRefreshTime > refreshTilesOnStageThresholdSec || tilesChanged) || forceUpdate)
            {
                tilesChanged = false;
                RefreshTilesOnStage(tilesToCheck);
            }

            // Saves the full area list in TilesOnWholseStage first, then returns the tiles inside
            // the level's safe area, leaving the cached list whole.
            if (currentStage)
            {
                TilesOnWholseStage = new List<Tile>(tilesOnStage);
                return returnWholeStageTiles ? TilesOnWholseStage : tilesOnStage.Where(t => level.IsInSafeArea(t)).ToList();
            }

            return returnWholeStageTiles ? TilesOnWholseStage : tilesOnStage;
        }

        /// <summary>
        /// Uses the given stage's boxes rather than this one's, with no caching, and tests only
        /// each tile's world position, not its collider.
        /// </summary>
        public List<Tile> GetTilesOnStage(IEnumerable<Tile> tilesToCheck, Stage stage)
        {
            var tilesOnStage = new List<Tile>();

            foreach (var tile in tilesToCheck)
            {
                if (stage.IsPointOnStage(tile.GameObject.WorldPosition.Sizzle.XY))
                {
                    tilesOnStage.Add(tile);
                }
            }

            return tilesOnStage;
        }

        public bool IsPointOnStage(Vector2 point)
        {
            return stageAreaBoxes.Any(areaCollider => IsInRectangle(areaCollider, point));
        }

        public void FollowingStageFulfilled()
        {
            followingStageFulfilled = true;
        }

        /// <summary>
        /// Builds a box from the min edge of one box chosen from stage1 to the max edge of one box
        /// chosen from stage2, with the choice following AxisBox2's own ordering, and tests the
        /// point against it.
        /// </summary>
        public static bool IsPointBetweenStages(Stage stage1, Stage stage2, Vector2 point)
        {
            var stage1Box = stage1.stageAreaBoxes.Max();
            var stage2Box = stage2.stageAreaBoxes.Min();

            var spawnBox = AxisBox2.FromPoints(stage1Box.MinEdge, stage2Box.MaxEdge);
            return IsInRectangle(spawnBox, point);
        }

        private static bool IsInRectangle(AxisBox2 box, Vector2 point)
        {
            return box.Contains(point);
        }

        private void AddStageCondition(StageCondition condition)
        {
            condition.SetStage(this);
            stageConditions.Add(condition);
            condition.ConditionChanged += StageConditionChanged;
        }

        /// <summary>
        /// Centres the box on the collider's world XY plus its offset and extends half the size
        /// each way; position (5,5), offset (1,0) and size (2,4) give (5,3)-(7,7).
        /// </summary>
        private AxisBox2 BoxFromBoxCollider(BoxCollider2D boxCollider)
        {
            var position = boxCollider.GameObject.WorldPosition.Sizzle.XY + boxCollider.Offset;
            var v1 = position - boxCollider.Size / 2;
            var v2 = position + boxCollider.Size / 2;

            return AxisBox2.FromPoints(v1, v2);
        }

        /// <summary>
        /// A tile counts as on the stage if any vertex of any collider shape falls inside any area
        /// box. A tile with no collider always counts.
        /// </summary>
        private void RefreshTilesOnStage(IEnumerable<Tile> tilesToCheck)
        {
            lastTileRefreshTime = World.TotalTime.Seconds;
            tilesOnStage.Clear();

            // Tiles that are being collected, inactive or disposed are skipped.
            var cleanTilesToCheck = tilesToCheck.Where(tile => !tile.IsBeingCollected && tile.Active && !tile.GameObject.IsDisposed());

            foreach (var areaCollider in stageAreaBoxes)
            {
                // Except drops tiles an earlier box already added, so each tile appears at most
                // once.
                foreach (var tile in cleanTilesToCheck.Except(tilesOnStage))
                {
                    if (tile.Collider == null)
                    {
                        tilesOnStage.Add(tile);
                        continue;
                    }

                    bool exitLoops = false;

                    int shapeCount = tile.Collider.GetShapeCount();
                    // exitLoops ends the shape loop as well once a vertex has matched.
                    for (int j = 0; !exitLoops && j < shapeCount; ++j)
                    {
                        int vertexCount = tile.Collider.GetShapeVertexCount(j);
                        for (int k = 0; k < vertexCount; ++k)
                        {
                            var vertex = new Vector3(tile.Collider.GetShapeVertex(j, k), 0f);
                            // The vertex is divided by the applied scale before the
                            // object-to-world transform.
                            vertex = tile.Collider.GameObject.ObjectToWorld(vertex / tile.Collider.GameObject.AppliedScale);

                            if (IsInRectangle(areaCollider, new Vector2(vertex)))
                            {
                                tilesOnStage.Add(tile);
                                exitLoops = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Spawning points are refreshed together with the tiles, so they are only as current
            // as the last tile refresh.
            SpawnerPoints = World.EnumerateActiveComponents<SpawningPoint>().Where(sp => sp?.Enabled ?? false).Where(sp => IsPointOnStage(new Vector2(sp.GameObject.WorldPosition))).ToList();
        }

        private void StageConditionChanged()
        {
            // Inactive conditions are ignored. With no active conditions, All yields true and Any
            // yields false.
            bool isFulfilled = MatchCondition == MatchConditionType.All ? stageConditions.Where(c => c.Active).All(c => c.Fulfilled) : stageConditions.Where(c => c.Active).Any(c => c.Fulfilled);

            // The event fires only when the state changes from unmet to met. Falling back to unmet
            // only clears the flag, so the event can fire again the next time the conditions are
            // met.
            if (!fulfilled && isFulfilled)
            {
                fulfilled = true;
                ConditionFulfilled?.Invoke();
            }
            else if (fulfilled && !isFulfilled)
            {
                fulfilled = false;
            }
        }

        /// <summary>
        /// Each tile event handler only marks the cache dirty; the actual rebuild waits for the
        /// next GetTilesOnStage call.
        /// </summary>
        private void OnTileDiscarded(Tile tile)
        {
            tilesChanged = true;
        }

        private void OnClusterCollected(Cluster obj)
        {
            tilesChanged = true;
        }

        private void OnTileAdded(Tile newTile)
        {
            tilesChanged = true;
        }

        private void OnTileRemoved(Tile newTile)
        {
            tilesChanged = true;
        }
    }
}
