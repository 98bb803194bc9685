/*
 * A critter that rides on a board tile, reacts to hits and cluster collections by turning dizzy
 * and hopping to other tiles, and dies when hit while dizzy or when it has nowhere to go. Event
 * manager and game logic callbacks drive it; stage checks decide whether those subscriptions are
 * active, and OnUpdate polls until the critter's position lies on a stage. A hit arrives through
 * the current tile's DestructibleItem.OnBeforeHit. It advances State and calls CritterJump, which
 * either lands on an existing tile or swaps a target tile for a footprint object that carries the
 * tile's contents. StartJumpAnimationCoroutine then tweens the critter onto its new tile. At the
 * end of each move, OnMoveEnded steps the dizzy states and runs any jump deferred from a cluster
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.BoardEffects;
using Game.BoardElements;
using Game.Components;
using Game.DataTables;
using Game.Scripts.BoardElements;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.Critter
{
    [Component("Scripts/Critter")]
    public class Critter : Attachment, IDarkenable, IBoardActivity
    {
        /// <summary>
        /// Transitions in this class: a hit makes Idle become JustBecameDizzy; at move end
        /// JustBecameDizzy becomes Dizzy and Dizzy becomes Idle; KillCritter sets Death. Nothing
        /// here assigns Jumping.
        /// </summary>
        public enum CritterState
        {
            Idle,
            JustBecameDizzy,
            Dizzy,
            Death,
            Jumping
        }

        public CritterState State { get; set; }
        
        public string FootprintTemplateFile { get; set; }

        public GameObject CurrentTileGameObject { get; set; }
        
        public Tile CurrentTile => CurrentTileGameObject?.GetComponent<Tile>();
        
        public DestructibleItem DestructibleItem =>
            CurrentTileGameObject?.GetComponent<DestructibleItem>();
        public CritterUtil CritterUtil { get; set; }
        /// <summary>
        /// Health given to each footprint created by CreateFootPrintGameObject.
        /// </summary>
        public int FootprintHealth { get; set; } = 2;

        public CritterAnimator AnimatorComponent { get; set; }
        
        public Action<Critter> OnCritterGotHit { get; set; }
        
        public Action<Critter> OnCrittedJumped { get; set; }

        /// <summary>
        /// Tiles of the last cluster collected, minus those that will survive the hit (health above
        /// 1), passed to CritterUtil when choosing jump targets.
        /// </summary>
        private List<Tile> clusterTiles = new List<Tile>();
        private bool clusterContainsCritter = false;
        /// <summary>
        /// Set when a cluster away from the critter is collected by a provider other than an
        /// explosive booster or a skill; consumed in OnMoveEnded and cleared by a direct hit.
        /// </summary>
        private bool delayedJump = false;
        /// <summary>
        /// Lets only the first hit within one collection count; reset only when a collection that
        /// includes the critter's tile begins.
        /// </summary>
        private bool hitByCurrentCollection = false;
        /// <summary>
        /// Cleared by OnMoved and restored at the end of OnMoveEnded or at the start of a jump, so
        /// the dizzy states only advance after moves that raised OnMoved without a jump since.
        /// </summary>
        private bool moved = true;
        /// <summary>
        /// False when the starting position lies on no stage; OnUpdate then polls until it does.
        /// </summary>
        private bool hasStage = true;
        public bool IsExecuting { get; set; } = false;

        
        /// <summary>
        /// A null tile counts as unprotected; a disposed critter can never move.
        /// </summary>
        private bool CanMove
        {
            get { return !(CurrentTile?.IsProtected ?? false) && !GameObject.IsNullOrDisposed(); }
        }
        private Vector2 critterPositionXY => GameObject.WorldPosition.Sizzle.XY;

        private Clusterizer clusterizer;
        private Level level;
        private EventManager eventManager;
        private GameLogic gamelogic;
        private StagedLevel stagedLevel;

        private InputBlockScope inputBlock;
        private float jumpAnimationTimeMs = 420;
        private InputHandler inputHandler => World.GetGlobalComponent<InputHandler>();
        /// <summary>
        /// Updates left until the next stage poll in OnUpdate.
        /// </summary>
        private int stageCheckFrameCount = 10;
        
        private Coroutine jumpCoroutine;

        /// <summary>
        /// Resolves global components, hooks level and stage events, and computes hasStage once
        /// from the spawn position.
        /// </summary>
        public override void OnStart()
        {
            MeshObj = GameObject.GetChildByName("character_pumbaa", false);
            CritterUtil = GetComponent<CritterUtil>();
            clusterizer = World.GetGlobalComponent<Clusterizer>();
            level = World.GetGlobalComponent<Level>();
            AnimatorComponent = GetComponent<CritterAnimator>();
            
            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnJokerReplaced += OnJokerReplaced;
            eventManager.OnLevelStarted += OnLevelStarted;
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
            eventManager.OnStageTransitionStarted += OnStageTransitionStarted;
            
            gamelogic = World.GetGlobalComponent<GameLogic>();

            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            hasStage = stagedLevel.Stages.ToList().Any(s => s.IsPointOnStage(critterPositionXY));
        }

        public override void OnStop()
        {
            if (gamelogic != null)
                gamelogic.OnMoveEnded -= OnMoveEnded;
        }

        /// <summary>
        /// Polls every tenth update, e.g. the counter goes 10 to 0 over ten updates before the
        /// first check. While CurrentStage is null the counter is not reset, so the check repeats
        /// every update. Once the critter lies on the current stage, it is enabled once and polling
        /// stops.
        /// </summary>
        public override void OnUpdate()
        {
            if (hasStage)
                return;

            stageCheckFrameCount--;
            if (stageCheckFrameCount > 0)
                return;

            Stage currentStage = stagedLevel.CurrentStage;
            if (currentStage == null)
                return;

            stageCheckFrameCount = 10;
            if (!currentStage.IsPointOnStage(critterPositionXY))
                return;
            
            hasStage = true;
            EnableCritter();
        }

        /// <summary>
        /// Ends any input block and tween, then detaches the handlers this class attached to the
        /// event manager and to the current tile.
        /// </summary>
        protected override void OnDestroy()
        {
            inputBlock?.Dispose();
            RemoveCoroutine();
            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnJokerReplaced -= OnJokerReplaced;
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
            eventManager.OnLevelStarted -= OnLevelStarted;
            eventManager.OnTileAddedDisposable -= TryMoveToTileGameObject;
            eventManager.BeforeClusterCollectionStarted -= OnBeforeCollectionStartedJumpVersion;
            if (DestructibleItem != null)
                DestructibleItem.OnBeforeHit -= OnBeforeHit;
        }

        /// <summary>
        /// Puts the critter at the origin of its starting tile, then turns that tile into a
        /// footprint. If ReplaceToTileFootprinted returns null (the tile is a Container), the hit
        /// handler is hooked on the original tile directly. The footprint mesh, which
        /// ReplaceToTileFootprinted hides, is shown right away here instead of after a tween.
        /// </summary>
        private void OnLevelStarted()
        {
            Tile currentTile = CurrentTileGameObject?.GetComponent<Tile>();
            Tile originalTile = currentTile;
            
            if (currentTile == null)
                return;

            GameObject.Parent = CurrentTileGameObject;
            CurrentTile.Attachments.Add(this);
            GameObject.LocalPosition = Ixtarex.Engine.Vector3.Zero;
            if (ReplaceToTileFootprinted(originalTile) == null)
                DestructibleItem.OnBeforeHit += OnBeforeHit;
            
            CurrentTile.MeshObj.Enabled = true;
        }

        /// <summary>
        /// Follows the joker-to-tile swap so later lookups use the new tile object.
        /// </summary>
        private void OnJokerReplaced(GameObject jokerGameObject, GameObject tileGameObject)
        {
            if (CurrentTileGameObject == jokerGameObject)
                CurrentTileGameObject = tileGameObject;
        }

        /// <summary>
        /// Stops move-end processing while the stage changes; OnStageTransitionFinished restores it
        /// if the critter is still in play.
        /// </summary>
        private void OnStageTransitionStarted(Stage obj)
        {
            gamelogic.OnMoveEnded -= OnMoveEnded;
        }

        /// <summary>
        /// A critter on the current or previous stage stays active; only a previous-stage critter
        /// also waits for a newly added tile to hop onto.
        /// </summary>
        private void OnStageTransitionFinished(Stage stage)
        {
            bool isInCurrentStage = stagedLevel.CurrentStage.IsPointOnStage(critterPositionXY);
            bool isInPreviousStage =
                stagedLevel.PreviousStage?.IsPointOnStage(critterPositionXY) ?? false;
            
            if (isInCurrentStage || isInPreviousStage)
                EnableCritter(isInPreviousStage);
            else
                DisableCritter();
        }

        private void DisableCritter()
        {
            eventManager.BeforeClusterCollectionStarted -= OnBeforeCollectionStartedJumpVersion;
            gamelogic.OnMoveEnded -= OnMoveEnded;
            eventManager.OnMoved -= OnMoved;
        }

        /// <summary>
        /// Each subscription is removed before it is added, so repeated calls leave exactly one
        /// handler per event.
        /// </summary>
        public void EnableCritter(bool isCritterOnPreviousStage = false)
        {
            OnBeforeClusterCollectionSubscribe();
            eventManager.OnMoved -= OnMoved;
            eventManager.OnMoved += OnMoved;
            gamelogic.OnMoveEnded -= OnMoveEnded;
            gamelogic.OnMoveEnded += OnMoveEnded;
            
            if (isCritterOnPreviousStage)
            {
                eventManager.OnTileAddedDisposable -= TryMoveToTileGameObject;
                eventManager.OnTileAddedDisposable += TryMoveToTileGameObject;
            }
        }

        /// <summary>
        /// One-shot: after the first tile that CritterUtil accepts, the critter replaces it with a
        /// footprint and stops listening.
        /// </summary>
        private void TryMoveToTileGameObject(Tile tile)
        {
            if (GameObject.IsDisposed()
                || !CritterUtil.ProperCritterTile(tile))
            {
                return;
            }

            AnimatorComponent.SetCurrentClipName(State == CritterState.Idle
                ? "jump" : "jump_dizzy");
            ReplaceToTileFootprinted(tile);
            eventManager.OnTileAddedDisposable -= TryMoveToTileGameObject;
        }

        private void OnMoved(Tile tile)
        {
            moved = false;
        }

        /// <summary>
        /// Trace: a hit on an Idle critter makes it JustBecameDizzy, and CritterJump sets moved to
        /// true, so that move's end changes nothing. The next move with OnMoved makes it Dizzy, and
        /// one more makes it Idle. A pending delayedJump is only taken when the critter can move
        /// and OnMoved fired.
        /// </summary>
        private void OnMoveEnded()
        {
            if (GameObject.IsNullOrDisposed() || CurrentTileGameObject.IsNullOrDisposed())
                return;

            if (CanMove && !moved)
            {
                if (State == CritterState.Dizzy)
                {
                    State = CritterState.Idle;
                    AnimatorComponent.SetCurrentClipName(AnimatorComponent.GetIdleAnimationClipName());
                }
                else if (State == CritterState.JustBecameDizzy)
                {
                    State = CritterState.Dizzy;
                    AnimatorComponent.SetCurrentClipName("dizzy");
                }

                if (delayedJump)
                    CritterJump();
            }

            moved = true;
        }

        /// <summary>
        /// A cluster without the critter's tile only decides whether to jump later. A cluster with
        /// it resets the per-collection hit guard and unsubscribes until OnBeforeHit or the end of
        /// a jump resubscribes.
        /// </summary>
        private void OnBeforeCollectionStartedJumpVersion(Cluster cluster, bool hasFollowUp)
        {
            clusterTiles = new List<Tile>(cluster.TilesInCluster);
            clusterContainsCritter = cluster.TilesInCluster.Contains(CurrentTile);
            if (!clusterContainsCritter)
                delayedJump = cluster.ProviderType != ClusterProviderType.ExplosiveBooster
                              && cluster.ProviderType != ClusterProviderType.Skill;
            else
            {
                hitByCurrentCollection = false;
                eventManager.BeforeClusterCollectionStarted -= OnBeforeCollectionStartedJumpVersion;
            }

            clusterTiles.RemoveAll(t =>
            {
                var destructibleItem = t.GetComponent<DestructibleItem>();
                return destructibleItem != null && destructibleItem.CurrentHealth > 1;
            });
        }

        /// <summary>
        /// Observers are notified and delayedJump is cleared even when the tile is protected. Only
        /// the first hit of a collection counts: a dizzy critter dies, and an idle one becomes
        /// JustBecameDizzy and jumps.
        /// </summary>
        private void OnBeforeHit(DestructibleItem item)
        {
            OnCritterGotHit?.Invoke(this);
            OnBeforeClusterCollectionSubscribe();
            delayedJump = false;
            if (CanMove && !hitByCurrentCollection)
            {
                hitByCurrentCollection = true;

                if (State == CritterState.Dizzy || State == CritterState.JustBecameDizzy)
                    KillCritter();
                else
                {
                    if (State == CritterState.Idle)
                    {
                        State = CritterState.JustBecameDizzy;
                        AnimatorComponent.SetCurrentClipName("dizzy");
                    }
                    CritterJump();
                }
            }
        }

        /// <summary>
        /// An in-flight tween is cancelled without finalizing, so its completion callback does not
        /// run, which is why its input block is disposed here. A dizzy critter lands on an existing
        /// fallback tile, without a footprint, or dies if none is found. An idle critter takes a
        /// replacement tile through a footprint, or stays put. The input block taken here is
        /// released when the tween completes.
        /// </summary>
        public void CritterJump()
        {
            if (jumpCoroutine != null)
            {
                jumpCoroutine.Cancel(finalize: false);
                inputBlock?.Dispose();
            }
            moved = true;

            var critters = World.EnumerateActiveComponents<Critter>();
            var farTiles = CritterUtil.TryGetFarFootPrintedTiles(this, critters, clusterTiles);
            AnimatorComponent.Animator.Loop = false;
            if (State == CritterState.Dizzy || State == CritterState.JustBecameDizzy)
            {
                var fallBackTile = CritterUtil.TryGetFallBackTile(farTiles);
                if (fallBackTile != null)
                {
                    inputBlock = inputHandler.BlockInput(nameof(Critter));
                    AnimatorComponent.SetCurrentClipName("jump_dizzy");
                    MoveToTileGameObject(fallBackTile.GameObject);
                }
                else
                {
                    KillCritter();
                }
            }
            else if (State == CritterState.Idle)
            {
                var targetTile = CritterUtil.TryGetReplacementTile(farTiles, critters);
                if (targetTile != null)
                {
                    inputBlock = inputHandler.BlockInput(nameof(Critter));
                    AnimatorComponent.SetCurrentClipName("jump");
                    GameObject newCritterObject = ReplaceToTileFootprinted(targetTile);
                }
            }
        }

        /// <summary>
        /// Containers, footprints included, are rejected and return null. The footprint is built
        /// before the target is removed so it can copy the target's attachments and item data. The
        /// critter moves onto it, the level and clusterizer drop the target, and the footprint is
        /// added in its place with its mesh hidden until the tween completes.
        /// </summary>
        private GameObject ReplaceToTileFootprinted(Tile targetTile)
        {
            if (targetTile == null || targetTile.GetComponent<Container>() != null)
                return null;
            GameObject footPrintGameObject = CreateFootPrintGameObject(targetTile);
            MoveToTileGameObject(footPrintGameObject);
            level.RemoveTile(targetTile);
            clusterizer.NotifyTileRemoved(targetTile);
            level.AddTile(CurrentTile);
            CurrentTile.MeshObj.Enabled = false;
            return footPrintGameObject;
        }

        /// <summary>
        /// The footprint is placed at the target's world position under the level, with the
        /// target's non-critter attachment templates and FootprintHealth. The target tile's Tag is
        /// looked up in ItemDataTable to name the item template and mesh the container holds.
        /// </summary>
        private GameObject CreateFootPrintGameObject(Tile targetTile)
        {
            var tileFootprint = World.CreateObjectFromFile(FootprintTemplateFile);
            tileFootprint.WorldPosition = targetTile.GameObject.WorldPosition;
            tileFootprint.Parent = level.GameObject;
            tileFootprint.GetComponent<Container>().AttachmentTemplates =
                GetNonCritterAttachments(targetTile).ToList();
            tileFootprint.GetComponent<DestructibleItem>().CurrentHealth = FootprintHealth;
            tileFootprint.MakeNameUnique();
            var container = tileFootprint.GetComponent<Container>();
            ItemData itemData = World
                .GetGlobalComponent<ItemDataTable>().Items[targetTile.Tag];
            container.ContainedTemplateName = itemData.TemplateFilename;
            container.ItemToShowTemplateName = itemData.MeshTemplate;
            return tileFootprint;
        }

        /// <summary>
        /// All or nothing: if any remaining attachment lacks a template, no templates are carried
        /// over.
        /// </summary>
        private IEnumerable<string> GetNonCritterAttachments(Tile targetTile)
        {
            var attachments = targetTile.Attachments.Where(x =>
                x != null && x.GetComponent<Critter>() == null)
                .ToList();
            var nullTemplates = attachments
                .Where(x => x.GameObject.Template == null);
            if (nullTemplates.Any())
                return Enumerable.Empty<string>();
            return attachments.Select(x => x.GameObject.Template.SourceName);
        }

        /// <summary>
        /// Keeps the world position so the critter does not snap to the new tile; the visual travel
        /// is left to StartJumpAnimationCoroutine. The hit handler moves from the old tile's
        /// DestructibleItem to the target's, so the target must have one.
        /// </summary>
        private void MoveToTileGameObject(GameObject target)
        {
            var position = GameObject.WorldPosition;
            if (DestructibleItem != null)
                DestructibleItem.OnBeforeHit -= OnBeforeHit;
            
            CurrentTile?.Detach(this);
            CurrentTileGameObject = target;
            DestructibleItem.OnBeforeHit += OnBeforeHit;
            GameObject.Parent = CurrentTileGameObject;
            CurrentTile.Attachments.Add(this);
            GameObject.WorldPosition = position;
        }

        /// <summary>
        /// Without a current tile object the critter dies at once. Otherwise it tweens onto the
        /// tile over jumpAnimationTimeMs (420 ms). Destroying is watched only during flight, so
        /// losing the tile mid-jump kills the critter. On completion the cluster subscription is
        /// restored, the tile mesh is shown and observers are told of the jump. The input block is
        /// released even when the critter has been disposed.
        /// </summary>
        public void StartJumpAnimationCoroutine()
        {
            if (CurrentTileGameObject.IsNullOrDisposed())
            {
                KillCritter();
                return;
            }

            jumpCoroutine = GameObject.AddComponent<Coroutine>(
                GameObject.MoveTowardsGameObject(CurrentTileGameObject, Time.FromMilliseconds(jumpAnimationTimeMs), 
                    OnComplete: () =>
                    {
                        jumpCoroutine = null;
                        if (!GameObject.IsDisposed())
                        {
                            CurrentTile.Destroying -= TileDestroying;
                            OnBeforeClusterCollectionSubscribe();
                            RemoveCoroutine();
                            CurrentTile.MeshObj.Enabled = true;
                            MeshObj.LocalPosition = Ixtarex.Engine.Vector3.Zero;
                            OnCrittedJumped?.Invoke(this);
                        }

                        inputBlock?.Dispose();
                    }));

            CurrentTile.Destroying += TileDestroying;
        }


        private void TileDestroying(Ixtarex.Engine.Component comp)
        {
            if (!GameObject.IsNullOrDisposed())
                KillCritter();
        }

        /// <summary>
        /// Remove-then-add keeps a single subscription however often this runs.
        /// </summary>
        private void OnBeforeClusterCollectionSubscribe()
        {
            eventManager.BeforeClusterCollectionStarted -= OnBeforeCollectionStartedJumpVersion;
            eventManager.BeforeClusterCollectionStarted += OnBeforeCollectionStartedJumpVersion;
        }

        /// <summary>
        /// Removes whatever Coroutine component the critter object has, not only jumpCoroutine.
        /// </summary>
        public void RemoveCoroutine()
        {
            var coroutine = GameObject.GetComponent<Coroutine>();
            if (coroutine != null)
            {
                GameObject.RemoveComponent<Coroutine>();
            }
        }

        /// <summary>
        /// Marks the critter as executing and clears the tween and tile hooks. It then reparents
        /// the critter to the world root at its current world position, so the non-looping death
        /// clip plays where it stood after detaching from the tile.
        /// </summary>
        private void KillCritter()
        {
            IsExecuting = true;
            RemoveCoroutine();

            if (CurrentTile != null)
                CurrentTile.Destroying -= TileDestroying;

            gamelogic.OnMoveEnded -= OnMoveEnded;
            var position = GameObject.WorldPosition;
            CurrentTile?.Detach(this);
            GameObject.Parent = World.Root;
            GameObject.WorldPosition = position;
            AnimatorComponent.SetCurrentClipName("death");
            AnimatorComponent.Animator.Loop = false;
            State = CritterState.Death;
        }

        #region Darkening

        /// <summary>
        /// The interface event is stored in onExecutingChanged.
        /// </summary>
        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add => onExecutingChanged += value;
            remove => onExecutingChanged -= value;
        }

        protected EventHandler onExecutingChanged;

        public TileLightUp TileLightUp { get; set; }

        /// <summary>
        /// Darkening works on the critter mesh only; with no MeshObj these calls do nothing.
        /// </summary>
        public void DarkenTile()
        {
            MeshObj?.SetFadeToColorEnabled(true);
        }
        public void ResetDarkening()
        {
            MeshObj?.SetFadeToColorEnabled(false);
        }

        public void SetTileFadeColor(Ixtarex.Engine.Color fadeTo)
        {
            MeshObj?.SetFadeToColorShaderParam(fadeTo);
        }

        #endregion
    }
}
