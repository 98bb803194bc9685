/*
 * Turns pointer input and scripted taps into tile selections and cluster collections on the board.
 * Touch events arrive through an input hook at ProcessInput, which forwards them to OnPointerMove
 * and OnPointerUp. A press on a tile enters through OnTilePointerDown, which builds
 * currentHighlight and CurrentSelectionCluster with GetAffectedCluster. On release the cluster is
 * recomputed and then merged as a powerup combo, used by an explosive booster, or collected by the
 * level. Deferred taps (a queue) and timed taps (a list) replay OnTileTapped from OnUpdate, and
 * each holds an input block until it fires or is cleared. The same state feeds IsTimeToHelp and
 * IsStuck, and Pause/Resume freeze processing and shift timed-tap deadlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Boosters;
using Game.BoardEffects;
using Game.Characters;
using Game.Components;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Scripts.Stages;
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Ixtarex.VSS;
using Game.VFX;

namespace Game.Scripts.TapLogic
{
    /// <summary>
    /// Level and Clusterizer are read from this component's own object in OnStart; everything else
    /// it depends on is a world-global component.
    /// </summary>
    public class FreeBlastTapLogic : Component, ICustomPausable
    {
        private Level level;
        private StagedLevel stagedLevel;
        private Clusterizer clusterizer;
        private PowerupCombinator powerupCombinator;
        private InputHook inputHook;
        private GameSettings gameSettings;
        private GameLogic gameLogic;
        /// <summary>
        /// Tiles shown as selected. HandleNormalPointerDown and OnPointerUp replace this field
        /// through GetAffectedCluster's out parameter, so a reference to the set taken earlier can
        /// go stale.
        /// </summary>
        private HashSet<Tile> currentHighlight = new HashSet<Tile>();
        private BoardEffectManager boardEffectManager;
        private InputHandler inputHandler;
        private bool paused = false;
        /// <summary>
        /// The tile the current press started on, or the explosive booster's FakeTile. OnPointerUp
        /// writes it back into the cluster's FirstTile before deciding what to collect.
        /// </summary>
        private Tile tappedTile = null;
        /// <summary>
        /// Holds the pressed tile's world position, not the raw pointer position; move and release
        /// distances are measured from here.
        /// </summary>
        private Vector2 pointerDownWorldPosition;
        /// <summary>
        /// Written by Pause and read by Resume to find how long the pause lasted.
        /// </summary>
        private Time pausedAt;
        /// <summary>
        /// Reset by taps, collections and stage transitions; IsTimeToHelp measures elapsed time
        /// from this value.
        /// </summary>
        private Time lastInteractionTime;
        /// <summary>
        /// Seconds since the selection was last recomputed. The posted RefreshSelection adds
        /// DeltaTime every frame and recomputes only once this reaches RefreshSelectionTime.
        /// </summary>
        private float selectionRefreshTimer = 0;
        /// <summary>
        /// FIFO of taps replayed at most one per update. Each entry owns an input block that must
        /// be disposed when the tap fires or is cleared.
        /// </summary>
        private readonly Queue<DeferredTapData> deferredTaps = new Queue<DeferredTapData>();
        /// <summary>
        /// Taps due at a world time, kept unordered; the earliest due one is picked each update.
        /// </summary>
        private readonly List<TimedTapData> timedTaps = new List<TimedTapData>();

        /// <summary>
        /// Release or drag distance, in world units, beyond which a press is cancelled. A pointer
        /// 10 units from the pressed tile exceeds 9.375, so OnPointerMove clears the selection and
        /// OnPointerUp does not collect.
        /// </summary>
        public float PointerCancelDistance { get; set; } = 9.375f;

        public bool IsTimeToHelp
        {
            get
            {
                // This getter has a side effect: while the level is collecting it resets
                // lastInteractionTime. Help is therefore never reported during a collection, and
                // the wait starts over once the collection ends.
                if (level.IsCollecting)
                {
                    lastInteractionTime = World.TotalTime;
                }

                // Also false during a stage transition, even after the full TimeBeforeHelp has
                // passed.
                return World.TotalTime - lastInteractionTime >= gameSettings.TimeBeforeHelp &&
                       !(stagedLevel?.IsInTransition ?? false);
            }
        }

        /// <summary>
        /// Minimum interval, in seconds, between selection recomputations while tiles move.
        /// </summary>
        public float RefreshSelectionTime { get; private set; } = 0.2f;

        public bool IsMerging => powerupCombinator.IsMerging;

        /// <summary>
        /// Null when nothing is selected, and also when GetAffectedCluster found no cluster for the
        /// pressed tile.
        /// </summary>
        public Cluster CurrentSelectionCluster { get; private set; }
        /// <summary>
        /// When set, only these tiles accept a pointer down. It also stops an empty release from
        /// ending an explosive booster.
        /// </summary>
        public HashSet<Tile> LimitTapToTiles { get; set; } = null;

        /// <summary>
        /// Looked up from the world on every access instead of being cached in OnStart.
        /// </summary>
        private EventManager eventManager => World.GetGlobalComponent<EventManager>();

        [Debug("Debug")]
        public static void StressTest()
        {
            var level = GameApplication.Instance.World.GetGlobalComponent<Level>();

            foreach (var tile in level.TilesOnStageInSafeArea.Where((t, i) => i % 2 == 0))
            {
                level.CollectTile(tile, Time.Zero, ClusterProviderType.Skill);
            }
        }

        public override void OnStart()
        {
            level = GetComponent<Level>();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            clusterizer = GetComponent<Clusterizer>();
            powerupCombinator = World.GetGlobalComponent<PowerupCombinator>();
            gameSettings = World.GetGlobalComponent<GameSettings>();
            // Starts the help timer at level start, not at the first tap.
            lastInteractionTime = World.TotalTime;
            gameLogic = World.GetGlobalComponent<GameLogic>();
            boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
            inputHandler =  World.GetGlobalComponent<InputHandler>();

            // Both the start and the end of a transition reset the help timer and drop any
            // selection.
            eventManager.OnStageTransitionStarted += OnStageTransition;
            eventManager.OnStageTransitionFinished += OnStageTransition;
            eventManager.OnClusterCollected += OnClusterCollected;
        }

        protected override void OnDestroy()
        {
            // eventManager is resolved again here and may be null during teardown, so
            // unsubscription is guarded.
            if (eventManager != null)
            {
                eventManager.OnStageTransitionStarted -= OnStageTransition;
                eventManager.OnStageTransitionFinished -= OnStageTransition;
                eventManager.OnClusterCollected -= OnClusterCollected;
            }
        }

        public override void OnPostStart()
        {
            // ProcessInput is installed as the hook's callback. OnStop disposes the hook.
            inputHook = new InputHook(ProcessInput, 20, World);
        }

        public override void OnStop()
        {
            base.OnStop();
            // Disposing the hook stops input delivery. The pending taps are then cleared so that
            // their input blocks are released.
            inputHook?.Dispose();
            inputHook = null;
            
            ClearQueuedTaps();
        }

        public override void OnUpdate()
        {
            // While paused nothing advances, including selectionRefreshTimer and timed-tap checks;
            // Resume shifts due times instead.
            if (paused)
            {
                return;
            }

            // Deferred taps wait until a stage transition ends. Timed taps are filtered separately
            // in GetTriggerableTimedTaps.
            if (!(stagedLevel?.IsInTransition ?? false))
            {
                TriggerClosestDeferredTap();
            }

            // Taps on destroyed tiles are dropped before choosing one, so no timed tap fires on a
            // destroyed tile.
            RemoveDestroyedTimedTaps();
            TriggerClosestTimedTap();
            RefreshSelection();
        }

        private void TriggerClosestDeferredTap()
        {
            if (deferredTaps.Any())
            {
                // The entry is dequeued before the tap runs, so IsDeferred already reports false
                // for this tile during OnTileTapped.
                var tapData = deferredTaps.Dequeue();
                TriggerDeferredTap(tapData);
            }
        }

        private void TriggerDeferredTap(DeferredTapData tapData)
        {
            var tile = tapData.Tile;
            
            // Deferred taps never count as moves. The input block is released only after the tap
            // has run. Any timed tap on the same tile is then cancelled so the tile is not tapped
            // twice.
            OnTileTapped(tile, false, tapData.TriggerTimedPowerupCollection);
            tapData.InputBlock.Dispose();
            RemoveTileFromTimedTaps(tile);
        }

        private void TriggerClosestTimedTap()
        {
            var triggerableTaps = GetTriggerableTimedTaps();

            if (triggerableTaps.Any())
            {
                // The earliest due tap wins. For example, with taps due at 3.0s and 2.5s and world
                // time 3.1s, the 2.5s tap fires now and the other fires next frame.
                var tapData = triggerableTaps.MinBy(tap => tap.TriggerAt);

                TriggerTimedTap(tapData);
            }
        }

        private IEnumerable<TimedTapData> GetTriggerableTimedTaps()
        {
            // A tap becomes due once its time has passed. While any tile on the board reports an
            // active TapExecutionDelay, however, no due tap fires at all, not only the tap on that
            // tile.
            var triggerableTaps = timedTaps.Where(tapData => 
                tapData.TriggerAt <= World.TotalTime && 
                !level.AllTiles.Any(tile => tile.GetComponent<TapExecutionDelay>()?.IsDelaying ?? false));

            // During a stage transition only taps on tiles with a RussianDoll component may fire;
            // the others wait until it ends.
            return (stagedLevel?.IsInTransition ?? false)
                ? triggerableTaps.Where(timedTapData => IsCollectableFromOutOfStage(timedTapData.Tile))
                : triggerableTaps;
        }

        private void TriggerTimedTap(TimedTapData tapData)
        {
            var tile = tapData.Tile;
            
            // Timed taps never count as moves and never trigger timed powerup collection.
            OnTileTapped(tile, false, false);
            timedTaps.Remove(tapData);

            if (tile.IsPowerup)
            {
                tile.GetComponent<Powerup>()?.TimedTapTriggered();
            }

            tapData.InputBlock.Dispose();
        }

        private void RemoveDestroyedTimedTaps()
        {
            // Taps on destroyed tiles are discarded and their blocks disposed, without resetting
            // the powerup's comboable state.
            RemoveAllTimedTaps(tapData => tapData.Tile.Destroyed);
        }

        private void ClearQueuedTaps()
        {
            // Every input block is disposed before the collections are emptied; otherwise input
            // could stay blocked after the component stops.
            foreach (var tap in deferredTaps)
            {
                tap.InputBlock.Dispose();
            }
            
            deferredTaps.Clear();            
            RemoveAllTimedTaps(arg => true);
        }

        private void RemoveAllTimedTaps(Func<TimedTapData, bool> match)
        {
            // Matches are copied to a list first, because removing from timedTaps while
            // enumerating the lazy Where would invalidate the enumeration.
            var matchedTimedTaps = timedTaps.Where(match).ToList();

            foreach (var tap in matchedTimedTaps)
            {
                tap.InputBlock.Dispose();
                timedTaps.Remove(tap);
            }
        }
        
        public void RemoveTileFromTimedTaps(Tile tile)
        {
            // A null tile is accepted: the component lookup is skipped, and only taps whose Tile
            // is null would match.
            tile?.GetComponent<Powerup>()?.ResetComboable();
            RemoveAllTimedTaps(x => x.Tile == tile);
        }

        /// <summary>
        /// newStage is not used; every transition event has the same effect.
        /// </summary>
        private void OnStageTransition(Stage newStage)
        {
            lastInteractionTime = World.TotalTime;
            ClearSelection();
        }

        private void OnClusterCollected(Cluster cluster)
        {
            lastInteractionTime = World.TotalTime;
        }

        private void RefreshSelection()
        {
            // Movement is sampled now, but the refresh itself is posted to World.Context and runs
            // later with this snapshot.
            var isAreaTilesMoving = level.AreTilesMoving || IsExplosiveBoosterInUse();
            World.Context.Post(arg => RefreshSelection(isAreaTilesMoving), this);
        }

        private void RefreshSelection(bool areTilesMoving)
        {
            // A refresh needs all of these: the interval has elapsed, something is selected, tiles
            // are moving or an explosive booster cluster is selected, nothing is being collected,
            // and the level has not ended. At 60 frames per second with the default 0.2s, this
            // passes about every 12 frames.
            if (selectionRefreshTimer >= RefreshSelectionTime && currentHighlight.Any() && areTilesMoving && !level.IsCollecting && !gameLogic.IsLevelEnded)
            {
                selectionRefreshTimer = 0;

                // Recomputed from the selection's first tile with powerup countdown off and no
                // forced update.
                var cluster = GetAffectedCluster(CurrentSelectionCluster.FirstTile, out var updatedHighlight, false);

                // An identical tile set leaves everything as it is. An empty result also keeps the
                // old selection rather than clearing it.
                if (!updatedHighlight.SetEquals(currentHighlight))
                {
                    if (updatedHighlight.Any())
                    {
                        // With an explosive booster active, the board is darkened and each tile of
                        // the new cluster gets a skill highlight.
                        if (gameLogic.IsAnyExplosiveBoosterActive)
                        {
                            boardEffectManager.DarkenTiles(0.001f);
                            foreach (var clusterTile in cluster)
                            {
                                boardEffectManager.HighlightSkillTile(clusterTile.Tile);
                            }
                        }

                        // Refilled in place rather than reassigned.
                        currentHighlight.Clear();
                        currentHighlight.UnionWith(updatedHighlight);

                        CurrentSelectionCluster = null;
                        CurrentSelectionCluster = cluster;
                        
                        // The first element of the HashSet is passed as the selected tile. HashSet
                        // order is not defined, so this need not be the cluster's FirstTile.
                        boardEffectManager.SelectTile(updatedHighlight.First(), updatedHighlight.ToList());
                        eventManager.OnTileHighlighted?.Invoke(cluster.FirstTile);
                    }
                }
            }

            // The timer grows on every pass, including passes that did not refresh.
            selectionRefreshTimer += World.DeltaTime.Seconds;
        }

        /// <summary>
        /// <para>Returns true if none of the tiles in the board are collectible in some way (even with boosters)</para>
        /// <para>Returns false if the board is collectible</para>
        /// </summary>
        public bool IsStuck()
        {
            // Checks run in order: a character skill that can activate, then any powerup cluster,
            // then any valid ball cluster. The first one that succeeds means the board is not
            // stuck.
            if (World.GetGlobalComponent<CharacterManager>()?.Character?.Skill?.CanActivate() ?? false)
            {
                return false;
            }

            // Clusters from Timed or Targeted providers count as poppable powerups, whatever their
            // size.
            var canPopPowerups = clusterizer.AllClusters.Any(x => IsPowerupCluster(x.Value));
            if (canPopPowerups)
            {
                return false;
            }

            // A ball cluster counts only if at least one of its tiles is not tied up and the
            // clusterizer accepts it as a selection cluster.
            var areAnyValidBalls = (clusterizer.UniqueBallClusters
                .Where(cluster => cluster.Any(clusterElement => !clusterElement.Tile.IsTiedUp))
                ?.Count(IsValidCluster) ?? 0) >= 1;
            if (areAnyValidBalls)
            {
                return false;
            }

            return true;
        }

        private bool IsPowerupCluster(Cluster cluster)
        {
            // Null clusters, and all provider types other than Timed and Targeted, give false.
            if (cluster != null)
            {
                switch (cluster.ProviderType)
                {
                    case ClusterProviderType.Timed:
                    case ClusterProviderType.Targeted:
                        return true;
                }
            }

            return false;
        }

        private bool IsValidCluster(Cluster cluster)
        {
            return clusterizer.IsValidSelectionCluster(cluster);
        }

        /// <summary>
        /// A true return marks the event as handled. Both touch cases turn the normalized screen
        /// point into a world position through the main camera.
        /// </summary>
        private bool ProcessInput(InputEvent inputEvent)
        {
            switch (inputEvent.type)
            {
                // Every TUP event is consumed and forwarded as a counted move, whether or not a
                // selection exists.
                case InputManager.InputEventType.TUP:
                    TouchPadEvent mouseButtonUpEvent = (TouchPadEvent) inputEvent;
                    Vector3 worldPositionUp =
                        World.MainCamera.ScreenRatioToWorld(mouseButtonUpEvent.GetNormalizedPoint())
                            .NearestPointToPosition(Vector3.Zero);

                    OnPointerUp(new Vector2(worldPositionUp), true);
                    return true;
                case InputManager.InputEventType.TDOWN:
                    TouchPadEvent mouseButtonDownEvent = (TouchPadEvent) inputEvent;
                    Vector3 worldPositionDown =
                        World.MainCamera.ScreenRatioToWorld(mouseButtonDownEvent.GetNormalizedPoint())
                            .NearestPointToPosition(Vector3.Zero);

                    // A down event while something is selected is treated as a drag and consumed.
                    // Otherwise it only moves an active board rearrange booster, and the event is
                    // left unhandled.
                    if (currentHighlight.Any())
                    {
                        // With snapping on, the position becomes the world position of the first
                        // active pointer-down handler whose enabled Collider2D contains the touch
                        // point.
                        if (gameLogic.IsAnyExplosiveBoosterActive && Hammer.SnapOnTile)
                        {
                            var positionVec3 = new Vector2(worldPositionDown);
                            foreach (var pointerDownHandler in World.EnumerateActiveComponents<IPointerDownHandler>())
                            {
                                var baseColliderComp = pointerDownHandler.GameObject.GetComponent<Collider2D>();
                                if ((baseColliderComp != null) && (baseColliderComp.Enabled))
                                {
                                    if (baseColliderComp.Intersects(positionVec3))
                                    {
                                        worldPositionDown = pointerDownHandler.GameObject.WorldPosition;
                                        break;
                                    }
                                }
                            }
                        }
                        
                        OnPointerMove(worldPositionDown);
                        return true;
                    }
                    else if (gameLogic.BoardRearrangeBooster.IsActive)
                    {
                        gameLogic.BoardRearrangeBooster.MoveTo(worldPositionDown);
                    }

                    break;
            }

            return false;
        }

        public void OnTilePointerDown(Tile tile, bool countAsMove = true)
        {
            if (!Enabled || IsPointerDownDisabled(tile))
            {
                return;
            }

            // Pop effects are configured per tile. The flag passed is false when the object's name
            // contains "round".
            World.GetGlobalComponent<VFXPoolManager>().ConfigurePopVFX(!tile.GameObject.Name.Contains("round"));

            // Resetting the timer delays the first refresh of the new selection by
            // RefreshSelectionTime.
            selectionRefreshTimer = 0;

            pointerDownWorldPosition = new Vector2(tile.GameObject.WorldPosition);
            ClearSelection();

            // After the level ends, only taps with countAsMove false, such as deferred and timed
            // taps, still select tiles.
            if (!gameLogic.IsLevelEnded || !countAsMove)
            {
                if (gameLogic.IsAnyExplosiveBoosterActive)
                {
                    HandleExplosiveBoosterPointerDown(tile);
                }
                else
                {
                    // The rearrange booster takes the press and returns before any highlight,
                    // audio or event below.
                    if (gameLogic.BoardRearrangeBooster.IsActive)
                    {
                        gameLogic.BoardRearrangeBooster.MoveTo(tile.GameObject.WorldPosition);
                        return;
                    }
                    
                    HandleNormalPointerDown(tile);
                }
            }


            // Also reached when nothing was selected; the highlight set is then empty and no
            // feedback plays.
            if (currentHighlight.Any())
            {
                // tappedTile is passed as the selected tile; for an explosive booster this is the
                // booster's FakeTile.
                boardEffectManager.SelectTile(tappedTile, currentHighlight.ToList());
                
                PlaySelectTileAudio();
                
                lastInteractionTime = World.TotalTime;
                // The highlight event is raised only for normal selections. Hammer UI deactivation
                // is raised for both kinds.
                if (!gameLogic.IsAnyExplosiveBoosterActive)
                {
                    eventManager.OnTileHighlighted?.Invoke(tile);
                }

                eventManager.UI_OnHammerActivate?.Invoke(false);
            }
        }

        private void PlaySelectTileAudio()
        {
            var audioGlobalComp = World.GetGlobalComponent<AudioGlobalActorComponent>();
            // Relies on CurrentSelectionCluster being set. A first tile with an Explosive
            // component picks the targeting sound instead of the ball sound.
            var soundId = (CurrentSelectionCluster.FirstTile.GetComponent<Explosive>() == null)
                ? "sfx_select_ball"
                : "sfx_ui_targeting_booster";
            audioGlobalComp?.StartAction(soundId);
        }

        private bool IsPointerDownDisabled(Tile tile)
        {
            // Presses are refused for tiles outside LimitTapToTiles when that set is given, and
            // for every tile while the skill charge booster is active.
            return (LimitTapToTiles != null && !LimitTapToTiles.Contains(tile)) || gameLogic.SkillChargeBooster.IsActive;
        }


        private void HandleNormalPointerDown(Tile tile)
        {
            // The out parameter replaces currentHighlight with a new set, using a forced update.
            // Tiles whose objects are already disposed are then removed so they are not drawn as
            // selected.
            CurrentSelectionCluster = GetAffectedCluster(tile, out currentHighlight, false, true);
            currentHighlight.RemoveWhere(t => t.GameObject.IsDisposed());
            tappedTile = tile;
        }

        private void HandleExplosiveBoosterPointerDown(Tile tile)
        {
            // SingleOrDefault throws if more than one booster reports IsActive at the same time.
            ExplosiveBoosterComponent explosiveBooster =
                gameLogic.ExplosiveBoosters.SingleOrDefault(b => b.IsActive);

            if (explosiveBooster != null)
            {
                explosiveBooster.MoveTo(tile.GameObject.WorldPosition);
                
                tappedTile = explosiveBooster.FakeTile;

                var powerup = tappedTile.GetComponent<Powerup>();

                currentHighlight.Add(tappedTile);
                // The selection is a one-tile cluster around the FakeTile, using the booster's
                // powerup ClusterDelay and the ExplosiveBooster provider type.
                CurrentSelectionCluster = new Cluster(powerup.ClusterDelay, ClusterProviderType.ExplosiveBooster, tappedTile);
                clusterizer.OverrideTileCluster(tappedTile, null);

                // IsExplosiveBoosterInUse is now true, and the timer is already at the interval,
                // so the next refresh pass can recompute at once.
                selectionRefreshTimer = RefreshSelectionTime;
            }
        }

        public void OnPointerMove(Vector3 position)
        {
            if (!Enabled)
            {
                return;
            }

            // Precedence is: an active explosive booster, then the board rearrange booster, then
            // cancelling a plain selection by distance.
            if (gameLogic.IsAnyExplosiveBoosterActive)
            {
                // The booster follows the pointer only inside the level's safe area; dragging out
                // of it drops the selection.
                if (level.SafeArea.Contains(position.WithZ(0)))
                {
                    ExplosiveBoosterComponent explosiveBooster =
                        gameLogic.ExplosiveBoosters.SingleOrDefault(b => b.IsActive);
                    explosiveBooster.MoveTo(position);
                }
                else
                {
                    ClearSelection();
                }
            }
            else if (gameLogic.BoardRearrangeBooster.IsActive)
            {
                gameLogic.BoardRearrangeBooster.MoveTo(position);
            }
            else if (currentHighlight.Any())
            {
                // For example, a press on a tile at (0,0) dragged to (10,0) is 10 units away, more
                // than 9.375, so the selection is cancelled before release.
                if (Vector2.Distance(new Vector2(position), pointerDownWorldPosition) > PointerCancelDistance)
                {
                    ClearSelection();
                }
            }
        }
        
        public void ExplosiveBoosterEnding()
        {
            // The booster is used only when more than one tile is highlighted. Otherwise every
            // darkenable tile is reset and the booster is left unused.
            if (currentHighlight.Count > 1)
            {
                ExplosiveBoosterComponent explosiveBooster = gameLogic.ExplosiveBoosters.SingleOrDefault(b => b.IsActive);
                explosiveBooster.UseOnTile();
            }
            else
            {
                foreach (var explodableTile in level.Darkenables)
                {
                    boardEffectManager.ResetTile(explodableTile);
                }
            }
        }

        public void OnPointerUp(Vector2 position, bool countAsMove = true, bool triggerTimedPowerupCollection = false,
            Tile tile = null)
        {
            if (!Enabled)
            {
                return;
            }

            // Releases during the skill charge booster are ignored entirely, and any selection is
            // left as it was.
            if (gameLogic.SkillChargeBooster.IsActive)
            {
                return;
            }

            eventManager.UI_OnHammerActivate?.Invoke(true);
            // Highlights are turned off visually first, but currentHighlight keeps its tiles until
            // the end of this method.
            DisableHighlights();

            if (currentHighlight.Any())
            {
                // A release counts as a tap only within PointerCancelDistance of the pressed tile.
                // An active explosive booster accepts a release anywhere.
                if (Vector2.Distance(position, pointerDownWorldPosition) < PointerCancelDistance || gameLogic.IsAnyExplosiveBoosterActive)
                {
                    // Unless the tap came from a tile with a HammerBlast component, the cluster is
                    // recomputed at release time with a forced update. This can empty the
                    // highlight if the board changed since the press.
                    if (tile == null || tile.GetComponent<HammerBlast>() == null)
                    {
                        CurrentSelectionCluster = GetAffectedCluster(CurrentSelectionCluster.FirstTile, out currentHighlight,
                            triggerTimedPowerupCollection,true);
                    }

                    if (currentHighlight.Any())
                    {
                        if (gameLogic.IsAnyExplosiveBoosterActive)
                        {
                            ExplosiveBoosterComponent explosiveBooster = gameLogic.ExplosiveBoosters.SingleOrDefault(b => b.IsActive);
                            explosiveBooster.MoveTo(CurrentSelectionCluster.FirstTile.GameObject.WorldPosition);
                            ExplosiveBoosterEnding();
                        }
                        else
                        {
                            // tappedTile is written back as FirstTile before the checks below.
                            CurrentSelectionCluster.FirstTile = tappedTile;
                            // A User cluster whose first tile is not a powerup needs at least two
                            // non-sensitive tiles. For example, one plain ball next to one
                            // sensitive powerup has only one, so nothing is collected and no move
                            // is spent.
                            if (!(CurrentSelectionCluster.ProviderType == ClusterProviderType.User && (!CurrentSelectionCluster.FirstTile.IsPowerup && CurrentSelectionCluster.TilesInCluster.Count(tileInSelection => !tileInSelection.IsSensitive) < 2)))
                            {
                                bool isValidCluster = true;

                                if (CurrentSelectionCluster.FirstTile.IsPowerup)
                                {
                                    // A combo cluster is merged instead of collected. It is
                                    // removed from the clusterizer's cache, merged, and marked
                                    // invalid so that CollectCluster is skipped.
                                    var powerup = CurrentSelectionCluster.FirstTile.GetComponent<Powerup>();
                                    if (!gameLogic.IsAnyExplosiveBoosterActive && !gameLogic.IsLevelEnded)
                                    {
                                        if (powerupCombinator.IsComboCluster(CurrentSelectionCluster))
                                        {
                                            clusterizer.RemoveClusterFromCache(CurrentSelectionCluster);
                                            powerupCombinator.Merge(CurrentSelectionCluster);
                                            isValidCluster = false;
                                        }
                                    }

                                }
                                else if(!IsExplosiveBoosterInUse())
                                {
                                    // For plain tiles, the paint area logic may pick a different
                                    // first tile. The cluster is then regenerated and rejected if
                                    // the clusterizer no longer accepts it as a selection.
                                    Tile firstTileFromPaintArea;

                                    if (World.GetGlobalComponent<PaintAreaLogic>()?.ShouldAlterCollectionOrder(CurrentSelectionCluster, out firstTileFromPaintArea) ?? false)
                                    {
                                        CurrentSelectionCluster.FirstTile = firstTileFromPaintArea;
                                    }

                                    CurrentSelectionCluster =
                                        clusterizer.RegenerateTileCluster(CurrentSelectionCluster);

                                    if (!IsValidCluster(CurrentSelectionCluster))
                                    {
                                        isValidCluster = false;
                                    }
                                }

                                // A move is counted even if the cluster was merged or proved
                                // invalid, as long as countAsMove is set and no explosive booster
                                // is active.
                                if (countAsMove && !gameLogic.IsAnyExplosiveBoosterActive)
                                {
                                    gameLogic.Move(CurrentSelectionCluster.FirstTile);
                                }

                                if (isValidCluster)
                                {
                                    level.CollectCluster(CurrentSelectionCluster, triggerTimedPowerupCollection);
                                }
                            }
                        }

                    }
                }

                // Selection state is reset whether or not anything was collected, and the help
                // timer restarts.
                currentHighlight.Clear();
                CurrentSelectionCluster = null;
                tappedTile = null;
                lastInteractionTime = World.TotalTime;
            }
            else
            {
                // With no selection, a release ends an explosive booster only when taps are not
                // limited. Otherwise it uses an active rearrange booster.
                if (gameLogic.IsAnyExplosiveBoosterActive && LimitTapToTiles == null)
                {
                    ExplosiveBoosterEnding();
                }
                else if (gameLogic.BoardRearrangeBooster.IsActive)
                {
                    gameLogic.BoardRearrangeBooster.Use();
                }
            }
        }

        /// <summary>
        /// Simulates a full press and release at the tile's own position, so the cancel-distance
        /// check always passes. Destroyed tiles are skipped.
        /// </summary>
        public void OnTileTapped(Tile tile, bool countAsMove = true, bool triggerTimedPowerupCollection = false)
        {
            if (tile.GameObject.Destroyed)
                return;
            
            OnTilePointerDown(tile, countAsMove);
            OnPointerUp(new Vector2(tile.GameObject.WorldPosition), countAsMove, triggerTimedPowerupCollection, tile);
        }

        /// <summary>
        /// Input stays blocked from the moment of queueing until the tap fires in a later update or
        /// the queue is cleared.
        /// </summary>
        public void DeferredTap(Tile tile, bool triggerTimedCollectionOnPowerups = false)
        {
            var deferredTap = new DeferredTapData
            {
                Tile = tile,
                TriggerTimedPowerupCollection = triggerTimedCollectionOnPowerups,
                InputBlock = inputHandler.BlockInput("DeferredTap")
            };

            deferredTaps.Enqueue(deferredTap);
        }

        public void TimedTap(Tile tile, float tapDelaySec)
        {
            // The tile is marked tappable so that GetAffectedCluster accepts it when the tap
            // fires. For example, a delay of 1.5 at world time 10s gives TriggerAt 11.5s, pushed
            // back further by any pause.
            tile.IsTappable = true;

            var timedTap = new TimedTapData
            {
                Tile = tile,
                TriggerAt = World.TotalTime + Time.FromSeconds(tapDelaySec),
                InputBlock = inputHandler.BlockInput("TimedTap")
            };

            timedTaps.Add(timedTap);
        }

        public bool IsDeferred(Tile tile)
        {
            return deferredTaps.Any(tap => tap.Tile == tile);
        }

        public bool IsTimed(Tile tile)
        {
            return timedTaps.Any(tap => tap.Tile == tile);
        }

        public bool HasTimedTaps()
        {
            return timedTaps.Any();
        }

        public IEnumerable<DeferredTapData> GetDeferredTaps()
        {
            // Returns the live queue, not a copy. Enumerating it while taps are queued or dequeued
            // throws.
            return deferredTaps;
        }

        private void ClearSelection()
        {
            // With an explosive booster active, no highlight events are raised; each selected tile
            // is handed to the BoardFader instead.
            if (gameLogic.IsAnyExplosiveBoosterActive)
            {
                boardEffectManager.ClearSelectedTiles(currentHighlight);
                foreach(var tile in currentHighlight)
                {
                    World.GetGlobalComponent<BoardFader>().AddTileToCurrent(tile);
                }
                currentHighlight.Clear();
                CurrentSelectionCluster = null;
            }
            else
            {
                DisableHighlights();
                currentHighlight.Clear();
                CurrentSelectionCluster = null;
            }
        }

        private void DisableHighlights()
        {
            // The null-tile highlight event is raised only when something was highlighted, but
            // OnHighlightEnded is raised every time.
            if (currentHighlight.Any())
            {
                boardEffectManager.ClearSelectedTiles(currentHighlight);
                eventManager.OnTileHighlighted?.Invoke(null);
            }

            eventManager.OnHighlightEnded?.Invoke();
        }

        internal Cluster GetAffectedCluster(Tile tile, out HashSet<Tile> tilesToHighlight,
            bool triggerPowerupCountdown = false, bool forceUpdate = false)
        {
            // A fresh set is always returned through the out parameter, and it is empty whenever
            // the method returns null.
            tilesToHighlight = new HashSet<Tile>();

            // Tiles that are being collected, not tappable or tied up give no cluster.
            if (tile.IsBeingCollected || !tile.IsTappable || tile.IsTiedUp)
            {
                return null;
            }

            var isTimedTap = tile.IsPowerup && IsTimed(tile);
            var isLastLineOfNextStage = false;

            // A tile qualifies if it has a RussianDoll component, is on stage in the safe area, or
            // is on the next stage. The assignment inside the condition runs only when the first
            // two tests fail; when it matches, isLastLineOfNextStage is passed to the clusterizer.
            if (!IsCollectableFromOutOfStage(tile) &&
                !level.TilesOnStageInSafeArea.Contains(tile) &&
                !(isLastLineOfNextStage = stagedLevel?.NextStage?.GetTilesOnStage(new List<Tile> { tile }).Any() ?? false))
            {
                return null;
            }

            Cluster cluster = clusterizer.GetTargetCluster(tile, triggerPowerupCountdown, isLastLineOfNextStage, forceUpdate);

            if (cluster == null || !cluster.Any())
            {
                return null;
            }

            // FirstTile is set to the requested tile, whatever tile the clusterizer placed first.
            cluster.FirstTile = tile;

            if (tile.IsPowerup)
            {
                // For powerups, only elements flagged ShowHighlight are shown.
                tilesToHighlight.UnionWith(
                    cluster.Where(clusterElement => clusterElement.ShowHighlight)
                        .Select(clusterElement => clusterElement.Tile));
            }
            else // if not powerup
            {
                var tilesToHighlightWithoutSensitivePowerups =
                    cluster.TilesInCluster.Where(t => !t.IsSensitive);

                // A non-powerup cluster highlights all its tiles when at least two are not
                // sensitive. Otherwise only its non-sensitive tiles are highlighted; for example,
                // one plain tile with sensitive powerups highlights just that tile.
                if (tilesToHighlightWithoutSensitivePowerups.Count() < 2)
                {
                    tilesToHighlight.UnionWith(tilesToHighlightWithoutSensitivePowerups);
                }
                else
                {
                    tilesToHighlight.UnionWith(cluster.TilesInCluster);
                }
            }

            return cluster;
        }

        private bool IsCollectableFromOutOfStage(Tile tile) => tile.GetComponent<RussianDoll>() != null;

        /// <summary>
        /// True only while the selection was built by HandleExplosiveBoosterPointerDown.
        /// </summary>
        private bool IsExplosiveBoosterInUse() => CurrentSelectionCluster?.ProviderType == ClusterProviderType.ExplosiveBooster;

        void ICustomPausable.Pause()
        {
            // The selection is dropped before pausing so that no highlight stays on screen during
            // the pause.
            ClearSelection();
            paused = true;
            pausedAt = World.TotalTime;
        }

        void ICustomPausable.Resume()
        {
            paused = false;

            // Due times are shifted by the pause length so the remaining delays are kept. A tap
            // due at 12s, paused from 10s to 15s, becomes due at 17s. Deferred taps are not
            // affected.
            var pauseDuration = World.TotalTime - pausedAt;
            timedTaps.ForEach(timedTap => timedTap.TriggerAt += pauseDuration);
        }
    }
}
