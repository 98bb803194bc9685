/*
 * Moves a critter along numbered stumps. A hit on its stump makes it hop to the lowest-numbered
 * remaining stump whose number is not below its own; with none left, it dies and leaps at an
 * obstacle. Stub.Hit gates each hit through CanHit, which holds isMoving until an update sees the
 * level not collecting. A hop blocks input, reparents the critter to the target stump at once,
 * waits JumpDelay, destroys the old stump and then moves; on arrival it attaches to the new tile
 * and lifts the block.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Components;
using Game.Scripts.BoardElements;
using Game.Scripts.TapLogic;
using Game.BoardElements;
using Game.Utils;

namespace Game.Scripts.Beaver
{
    [Component("Scripts/Beaver", launchInEditMode: false)]
    public class Beaver : Attachment, IDarkenable, IBoardActivity
    {
        public BeaverAnimator AnimatorComponent { get; set; }
        public GameObject CurrentStubGameObject { get; set; }

        public int JumpDelay { get; set; }
        public float JumpTime { get; set; }
        public float ObstacleSittingOffset { get; set; }
        public int ObstacleDestroyDelay { get; set; }
        /// <summary>
        /// Backs the explicitly implemented IBoardActivity.OnExecutingChanged, so handlers added
        /// through the interface land here.
        /// </summary>
        protected EventHandler onExecutingChanged;

        /// <summary>
        /// Set true when the critter starts dying and set false by BeaverAnimator once the destroy
        /// clip ends.
        /// </summary>
        public bool IsExecuting { get; set; } = false;

        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add => onExecutingChanged += value;
            remove => onExecutingChanged -= value;
        }

        public Game.BoardEffects.TileLightUp TileLightUp { get; set; }

        /// <summary>
        /// The running hop or obstacle leap, cancelled in OnStop.
        /// </summary>
        private Coroutine jumpCoroutine;
        /// <summary>
        /// Held from the start of a hop until it lands or the component stops.
        /// </summary>
        private InputBlockScope inputBlock;

        private bool isMoving;

        /// <summary>
        /// Looked up on every access rather than cached.
        /// </summary>
        private Level Level
        {
            get { return World.GetGlobalComponent<Level>(); }
        }

        /// <summary>
        /// Follows CurrentStubGameObject, so once Hit reassigns it, every use refers to the new
        /// stump.
        /// </summary>
        private Stub CurrentStub
        {
            get { return CurrentStubGameObject.GetComponent<Stub>(); }
        }

        #region Lifecycle
        public override void OnStart()
        {
            MeshObj = GameObject.GetChildByName("character_beaver", false);
            AnimatorComponent = GetComponent<BeaverAnimator>();
        }

        public override void OnStop()
        {
            // Stopping mid-hop must not leave board input blocked or a move coroutine running.
            jumpCoroutine?.Cancel(false);
            inputBlock?.Dispose();
        }

        public override void OnUpdate()
        {
            // Keeps isMoving set through the whole collecting phase; the first update after it
            // ends accepts hits again.
            if (isMoving)
            {
                isMoving = Level.IsCollecting;
            }
        }
        #endregion Lifecycle

        #region Public

        public void Hit()
        {
            // Lazy query, enumerated again in each use below, so each use sees the board as it is
            // at that moment.
            var allStubs = Level.TilesOnStageInSafeArea
                .Where(t => t.GetComponent<Stub>() != null)
                .Select(t => t.GetComponent<Stub>());

            // Detached before choosing, so the critter belongs to no tile while airborne or dying.
            CurrentStub.Tile.Detach(this);

            if (allStubs.Any(stub => CanBeNextStub(stub)))
            {
                inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput(nameof(Beaver));

                Tile previousStubTile = CurrentStub.Tile;

                var previousStubPosition = GameObject.WorldPosition;
                AnimatorComponent.SetCurrentClipName(BeaverAnimator.BeaverClipName.Jump);

                // Ties keep board order. Example: on stump 3, with other stumps numbered 2, 3 and
                // 5, the other 3 and the 5 qualify, and the other 3 wins.
                CurrentStubGameObject = allStubs
                    .Where(stub => CanBeNextStub(stub))
                    .OrderBy(stub => stub.Number).FirstOrDefault()?.GameObject;

                if (CurrentStubGameObject != null)
                {
                    // Reparented right away with its world position kept, so it does not jump
                    // visually, yet it already goes with the target stump if that stump disappears
                    // during the delay.
                    GameObject.Parent = CurrentStubGameObject;
                    GameObject.WorldPosition = previousStubPosition;
                    StartJumpAnimationCoroutine(previousStubTile);
                }
            }
            else
            {
                // No stump qualifies, so the current stump is handed over to be destroyed after
                // the delay.
                KillBeaver(CurrentStub.Tile);
            }
        }

        private void AttachBeaverToCurrentStub()
        {
            CurrentStub.Tile.Attach(this);
            CurrentStub.Tile.IsSensitive = true;
            CurrentStub.Tile.Explodable = true;
        }

        /// <summary>
        /// The old stump is destroyed only after JumpDelay; if the target vanished meanwhile, the
        /// critter, its child since the hop began, went with it; one still here without a target
        /// falls instead of hopping.
        /// </summary>
        public async void StartJumpAnimationCoroutine(Tile previousStubTile)
        {
            await WaitForDelay(JumpDelay);
            previousStubTile.GetComponent<Stub>().Destroy();

            if (GameObject.IsNullOrDisposed())
            {
                return;
            }
            if (CurrentStubGameObject.IsNullOrDisposed())
            {
                KillBeaver();
            }
            else
            {
                // Moves toward the stump over JumpTime milliseconds; the completion callback
                // attaches first and then releases the input block.
                jumpCoroutine = GameObject.AddComponent<Coroutine>(GameObject.MoveTowardsGameObject(CurrentStubGameObject, Time.FromMilliseconds(JumpTime), default(Time), null,
                    () =>
                    {
                        AttachBeaverToCurrentStub();
                        inputBlock?.Dispose();
                    }));
            }
            
        }

        private void KillBeaver(Tile removableStubTile = null)
        {
            IsExecuting = true;

            var lastPosition = GameObject.WorldPosition;
            CurrentStub.Tile?.Detach(this);
            // Moved to the root with its world position kept, so it no longer follows or
            // disappears with a stump.
            GameObject.Parent = World.Root;
            GameObject.WorldPosition = lastPosition;
            AnimatorComponent.SetCurrentClipName(BeaverAnimator.BeaverClipName.Destroy);

            // Runs on without being awaited while the destroy clip plays.
            TryDestroyObstacle(removableStubTile);
        }

        /// <summary>
        /// The caller's stump, if any, is destroyed here. Only the first active obstacle is
        /// targeted; with none, the critter just plays its destroy clip.
        /// </summary>
        private async void TryDestroyObstacle(Tile removableStubTile)
        {
            await WaitForDelay(JumpDelay);
            // Null when the target stump vanished mid-hop, leaving nothing to destroy here.
            removableStubTile?.GetComponent<Stub>().Destroy();

            var obstacle = World.EnumerateActiveComponents<Obstacle>().FirstOrDefault();

            if (obstacle != null)
            {
                // Stays frozen until the obstacle's destroy clip ends or, if the critter is gone
                // on arrival, is unfrozen then.
                Level.FreezeBoard();

                // Lands ObstacleSittingOffset above the obstacle and keeps the critter's own
                // depth; an obstacle at (4, 2) with offset 0.5 gives (4, 2.5, own Z).
                var target = new Vector3(obstacle.GameObject.WorldPosition.X, obstacle.GameObject.WorldPosition.Y + ObstacleSittingOffset, GameObject.WorldPosition.Z);
                jumpCoroutine = GameObject.AddComponent<Coroutine>(GameObject.MoveTowards(target, Time.FromMilliseconds(JumpTime), default(Time), null,
                    () =>
                    {
                        // Its own destroy clip may already have destroyed the critter; then the
                        // board is unfrozen without an attack.
                        if (!GameObject.IsDisposed())
                        {
                            DestroyObstacle(obstacle);
                        }
                        else
                        {
                            Level.UnfreezeBoard();
                        }
                    }));
            }
        }

        private async void DestroyObstacle(Obstacle obstacle)
        {
            await WaitForDelay(ObstacleDestroyDelay);
            obstacle.Destroy(onComplete: () =>
            {
                Level.UnfreezeBoard();
            });
        }

        public bool CanHit()
        {
            // Test-and-set: the first call claims the hit and later calls fail until OnUpdate
            // clears the flag.
            if (isMoving)
            {
                return false;
            }
            else
            {
                isMoving = true;
                return true;
            }
        }

        private bool CanBeNextStub(Stub stub)
        {
            // Rejects gone stumps and the current one, and never allows a lower number, so hops
            // only go forward or sideways in numbering.
            return !stub.GameObject.IsNullOrDisposed() && stub != CurrentStub && stub.Number >= CurrentStub.Number;
        }

        /// <summary>
        /// Delay in milliseconds, with the default token passed to Task.Delay.
        /// </summary>
        private async Task WaitForDelay(int delay)
        {
            CancellationToken cancellationToken = default;
            await Task.Delay(delay, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion

        #region Darkening
        /// <summary>
        /// The null checks make these calls do nothing while MeshObj is unset.
        /// </summary>
        public void DarkenTile()
        {
            MeshObj?.SetFadeToColorEnabled(true);
        }

        public void ResetDarkening()
        {
            MeshObj?.SetFadeToColorEnabled(false);
        }

        public void SetTileFadeColor(Color fadeTo)
        {
            MeshObj?.SetFadeToColorShaderParam(fadeTo);
        }
    }

    #endregion
}
