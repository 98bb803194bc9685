/*
 * Collects a tile by swooping its mesh onto a follow target instead of ending the action at once.
 * On the tile action it freezes the body, may disable the collider after a delay, starts the pop
 * VFX and audio, lights the tile up, and runs position and scale transitions on the mesh. The end
 * of the action waits for the position transition to complete. Then the mesh is reparented under
 * FollowTarget, an objective flyer may be created, and the inherited OnActEnd runs. Settings are
 * read in OnStart, so OnTileAction relies on OnStart having run.
 */
using System;
using System.Linq;
using Game.BoardEffects;
using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Scripts.TileActions.TileSwoop.Settings;
using Game.Scripts.TileActions.TileSwoop.Vfx;
using Game.Transitions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game.Scripts.TileActions.TileSwoop
{
    public class TileSwoopCollecting : TileCollecting
    {
        /// <summary>
        /// A tile whose follow target is its own object counts as the reward tile and keeps its
        /// collider.
        /// </summary>
        private bool IsRewardTile => FollowTarget == GameObject;

        public GameObject FollowTarget;

        private MainSettings mainSettings;

        private Transitioning positionTransitioning;
        private Transitioning scaleTransitioning;

        private bool isTileActioned;

        #region Component Life Cycle Methods

        public override void OnStart()
        {
            base.OnStart();
            this.mainSettings = this.World.GetGlobalComponent<GameSettings>().TileSwoopCollectingSettings;
        }

        public override void OnUpdate()
        {
            // Once the action has started, the inherited update is skipped.
            if (!this.isTileActioned)
            {
                base.OnUpdate();
            }
        }

        public override void OnStop()
        {
            // Only the position transition has a handler to detach, because the scale transition
            // has none.
            if (this.positionTransitioning != null)
            {
                this.positionTransitioning.OnCompleted -= this.Transitioning_OnCompleted;
            }
        }

        #endregion

        protected override void OnTileAction()
        {
            this.isTileActioned = true;
            if (!IsRewardTile)
            {
                DisableCollider();
            }
            StabilizeRigidbody();
            TriggerTileAction();
            StartEffects();
            LightUpTile();
            StartTransitionings(Tile.MeshObj);
            PlayTileAnimationOnTileAction();
        }

        protected override void StartEffects()
        {
            StartCollectingVfx();
            
            if (!string.IsNullOrEmpty(this.Tile.CollectAudioAction))
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(this.Tile.CollectAudioAction);
            }
        }

        protected override void StartCollectingVfx()
        {
            if (!mainSettings.IsTilePopVfxEnabled)
                return;

            Time delay = this.mainSettings.TilePopVfxDelay;
            // The inherited VFX call is wrapped in a DelayedAction on this object, so it fires
            // after TilePopVfxDelay.
            DelayedAction.AddComponent(this.GameObject, delay, () => base.StartCollectingVfx());
        }

        /// <summary>
        /// Left empty so that the inherited end step runs only from the position transition's
        /// completion callback.
        /// </summary>
        protected override void OnActEnd()
        {
        }

        private void LightUpTile()
        {
            TileLightUpSettings tileLightUpSettings = this.mainSettings.TileLightUpSettings;
            this.Tile.TileLightUp.LightUp(
                tileLightUpSettings.TransitionTime,
                tileLightUpSettings.TargetFade
            );
        }

        /// <summary>
        /// A kinematic body is not moved by physics forces while the transitions drive the mesh.
        /// </summary>
        private void StabilizeRigidbody() => this.Tile.RigidBody.BodyType = RigidBodyType2D.Kinematic;

        private void DisableCollider()
        {
            if (mainSettings.IsTileColliderEnabled)
                return;

            Time delay = this.mainSettings.TileColliderDisableDelay;
            DelayedAction.AddComponent(this.GameObject, delay, () => this.Tile.Collider.Enabled = false, false);
        }

        private void StartTransitionings(GameObject target)
        {
            StartPositionTransitioning(target);
            StartScaleTransitioning(target);
        }

        private void StartPositionTransitioning(GameObject target)
        {
            RelativePositionSettings positionSettings = this.mainSettings.TransitioningSettings.PositionSettings;

            float worldPositionZ = this.mainSettings.TileWorldPositionZ;

            // Both start and end use TileWorldPositionZ, so the swoop moves only in X and Y.
            Vector3 from = target.WorldPosition.WithZ(worldPositionZ);
            // The end point is a delegate rather than a fixed vector, so FollowTarget's position
            // is read when the transition calls it, not once here.
            this.positionTransitioning = Transitioning.Builder
                .Position(target, ReferenceMode.World)
                .From(from)
                .To(() => this.FollowTarget.WorldPosition.WithZ(worldPositionZ))
                .Duration(positionSettings.Duration)
                .Ease(positionSettings.EaseBaseFunction, positionSettings.EaseDirection)
                .Build();
            // This handler is what finishes the action, and OnStop removes it again.
            this.positionTransitioning.OnCompleted += this.Transitioning_OnCompleted;
        }

        private void StartScaleTransitioning(GameObject target)
        {
            ScaleSettings scaleSettings = this.mainSettings.TransitioningSettings.ScaleSettings;
            Game.Transitions.Builder.IScaleTransitioningBuilder builder = Transitioning.Builder.Scale(target);
            this.scaleTransitioning = builder.Build(scaleSettings);
        }

        private void Transitioning_OnCompleted(object sender, EventArgs e)
        {
            ParentToFollowTarget(this.Tile?.MeshObj);
            GetTransitionOnCompleteAction()?.Invoke();
        }

        private void ParentToFollowTarget(GameObject parantable)
        {
            if (parantable != null && this.FollowTarget != null)
            {
                // The mesh keeps its own local Z but is centred on the target in X and Y.
                float zPos = parantable.LocalPosition.Z;
                parantable.Parent = this.FollowTarget;
                parantable.LocalPosition = Vector3.Zero.WithZ(zPos);
            }
        }

        private Action GetTransitionOnCompleteAction()
        {
            // The delegates are combined so that the flyer, when wanted, is created before
            // base.OnActEnd. Without a flyer only OnActEnd runs, since adding to a null delegate
            // yields just the added one.
            Action onComplete = null;
            if (CreateObjectiveFlyer)
            {
                onComplete = () => CreateTileObjectiveFlyer(GetFlyerTemplateName(), this.FollowTarget.WorldPosition);
            }

            onComplete += base.OnActEnd;
            return onComplete;
        }
    }
}
