/*
 * A row-clearing booster explosive. On activation it moves itself to the center of the cluster's
 * non-hammer tiles, plays a sound and a frisbee VFX, and keeps input blocked while that VFX
 * animates. The delay before each tile is hit grows with the tile's horizontal distance from the
 * minimum X edge of the level's safe area, so hits sweep across the row along X.
 */
using Game.Components;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game.Scripts.Powerups
{
    public class RowClearBlast : Explosive
    {
        private readonly string animationTemplate = "Templates/Frisbee_Booster.tx";

        public override ClusterProviderType ProviderType => ClusterProviderType.ExplosiveBooster;

        private float? minEdgeOfLevel;
        /// <summary>
        /// The edge is read from Level once, on first use, and cached.
        /// </summary>
        private float? MinEdgeOfLevel => minEdgeOfLevel ?? (minEdgeOfLevel = World.GetGlobalComponent<Level>().SafeArea.MinEdge.X);

        public override void OnStart()
        {
            AllowBlocking = false;
        }

        protected override void OnActivatePowerupFx(Cluster cluster)
        {
            // Input stays blocked until the effect's "clipEnd" event fires, or is released at once
            // when no animator comes back. Clearing the field afterwards makes any repeat event do
            // nothing.
            InputBlockScope inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput("RowClearBlast");

            // The same center point places both the VFX and this booster's own object.
            Vector3 vfxPosition = GetCenterCluster(cluster);
            GameObject.WorldPosition = vfxPosition;

            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_bonus_hammer");
            // Set only inside the VFX callback and checked as soon as Invoke returns.
            bool animated = false;
            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(animationTemplate, vfxPosition, impactVfxObj =>
            {
                EmbeddedAnimatorComponent animator = impactVfxObj?.GetComponent<EmbeddedAnimatorComponent>();

                if (animator != null)
                {
                    animated = true;
                    animator.EventHandlers += (sender, e) =>
                    {
                        if (e.Name == "clipEnd")
                        {
                            World.GetGlobalComponent<EventManager>().UI_OnClearingBoosterAnimationFinished?.Invoke();

                            inputBlock?.Dispose();
                            inputBlock = null;
                        }
                    };
                }
            });
            if (!animated)
            {
                inputBlock?.Dispose();
                inputBlock = null;
            }
        }

        private Vector3 GetCenterCluster(Cluster cluster)
        {
            Vector3 center = Vector3.Zero;
            int count = 0;

            foreach (Tile tile in cluster.TilesInCluster)
            {
                // Tiles carrying a HammerBlast are left out of the center.
                if (tile.GetComponent<HammerBlast>() == null)
                {
                    center += tile.GameObject.WorldPosition;
                    count++;
                }
            }

            // An empty or all-hammer cluster returns Vector3.Zero instead of dividing by zero.
            if (count == 0)
            {
                return center;
            }

            return center / count;
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            // For an edge at X -4 and a tile at X 1, the distance is 5, so the delay is
            // InitialDelay + 5 * ClusterDelay.
            float distanceFromOrigin = GameMath.Abs(tile.GameObject.WorldPosition.X - (MinEdgeOfLevel ?? GameObject.WorldPosition.X));

            return InitialDelay + distanceFromOrigin * ClusterDelay * 1f;
        }
    }
}
