/*
 * Clears tiles as a booster: when activated it moves to the mean position of the cluster's tiles,
 * skipping any tile that carries a HammerBlast. It then plays a sound, spawns an animation and
 * blocks input until that animation reports its end. CalcDelay staggers each tile by its vertical
 * distance from the level safe area's MaxEdge.Y, so tiles nearer that edge clear first.
 */
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.VSS;
using Ixtarex.Logs;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Components;
using InputHandler = Game.Components.InputHandler;

namespace Game.Scripts.Powerups
{
    [Component("Scripts/Powerups/ColumnClearBlast")]
    public class ColumnClearBlast : Explosive
    {
        private readonly string animationTemplate = "Templates/Anchor_Booster.tx";

        public override ClusterProviderType ProviderType => ClusterProviderType.ExplosiveBooster;

        /// <summary>
        /// Reads the safe area's MaxEdge.Y on first use and caches it, so later changes to the safe
        /// area are not seen.
        /// </summary>
        private float? MaxEdgeOfLevel => maxEdgeOfLevel ?? (maxEdgeOfLevel = World.GetGlobalComponent<Level>().SafeArea.MaxEdge.Y);
        private float? maxEdgeOfLevel;

        public ColumnClearBlast()
        {
        }

        public override void OnStart()
        {
            AllowBlocking = false;
        }

        protected override void OnActivatePowerupFx(Cluster cluster)
        {
            // Input stays blocked until the animation raises "clipEnd"; if no animator comes back,
            // it is released at once.
            InputBlockScope inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput(nameof(ColumnClearBlast));
            Vector3 gameObjectPos = GetCenterCluster(cluster);
            GameObject.WorldPosition = gameObjectPos;

            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_bonus_hammer");

            // Set inside the callback, so the check below sees true only if CreateVFX runs the
            // callback before returning; otherwise the input block is released straight away.
            bool animated = false;
            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(animationTemplate, gameObjectPos, impactVfxObj =>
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
                            // Cleared after disposing so a second clipEnd does not dispose the
                            // same scope again.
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
            Vector3 centerPos = Vector3.Zero;
            int count = 0;
            foreach (Tile t in cluster.TilesInCluster)
            {
                if (t.GetComponent<HammerBlast>() != null)
                    continue;

                centerPos += t.GameObject.WorldPosition;
                count++;
            }

            // An empty cluster, or one made only of HammerBlast tiles, yields Vector3.Zero instead
            // of dividing by zero.
            if(count == 0)
            {
                return centerPos;
            }
            return centerPos / count;
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            float tilePosY = tile.GameObject.WorldPosition.Y;
            // Example: with the cached edge at 10 and a tile at Y 4, the distance is 6 and the
            // delay is InitialDelay plus 6 times ClusterDelay; Abs also gives tiles beyond the
            // edge a positive distance.
            float distance = GameMath.Abs(tilePosY - (MaxEdgeOfLevel ?? GameObject.WorldPosition.X));
            return InitialDelay + distance * ClusterDelay * 1f;
        }
    }
}
