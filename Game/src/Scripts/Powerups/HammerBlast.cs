/*
 * Times a hammer strike on a cluster. At start it loads the hammer effect template once, reads
 * when its "impact" animation event happens, stores that as InitialDelay, and destroys the
 * temporary object. On activation it moves itself to the average position of the cluster's
 * non-hammer tiles, plays the hammer sound and spawns the same effect there. Each tile's delay is
 * then the impact time plus a part that grows with the tile's distance from that center, so tiles
 * react outward from the strike point.
 */
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using Game.Components;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Scripts.Events;

namespace Game.Scripts.Powerups
{
    [Component("Scripts/Powerups/HammerBlast", true)]
    public class HammerBlast : Explosive
    {
        public override ClusterProviderType ProviderType => ClusterProviderType.ExplosiveBooster;
        private readonly string hammerAnimationTemplate = "Templates/Tiles/FX/fx_hammer.tx";

        public override void OnStart()
        {
            AllowBlocking = false;
            // The template is created here only to read its animation timing and is destroyed
            // below, so no copy stays in the world.
            GameObject gameObj = World.CreateObjectFromFile(hammerAnimationTemplate);
            EmbeddedAnimatorComponent animator = gameObj.AllComponents.OfType<EmbeddedAnimatorComponent>().First();
            
            if (animator != null)
            {
                // The event time is read as milliseconds, so an "impact" event at 400 gives an
                // InitialDelay of 400 ms. Tile reactions then line up with the moment the hammer
                // lands.
                InitialDelay =  Time.FromMilliseconds(EmbeddedAnimatorComponent.GetEventTimeByName(animator.GameObject.GetColladaRoot(), "impact"));
            }

            gameObj.Destroy();
        }

        protected override void OnActivatePowerupFx(Cluster cluster)
        {
            Vector3 pos = GetCenterCluster(cluster);
            // Moving this object to the strike point makes CalcDelay measure distances from where
            // the hammer lands.
            GameObject.WorldPosition = pos;
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_bonus_hammer");
            // It uses the same template as OnStart, so the measured impact time matches the
            // animation that plays.
            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(hammerAnimationTemplate, pos, null);
        }

        private Vector3 GetCenterCluster(Cluster cluster)
        {
            Vector3 res = Vector3.Zero;
            int nrOfTilesInCluster = 0;

            foreach(var tile in cluster.TilesInCluster)
            {
                // Hammer tiles are left out so they don't pull the center. Tiles at x=0 and x=4
                // plus a hammer at x=10 give a center of x=2.
                if(tile.GetComponent<HammerBlast>() == null)
                {
                    res += tile.GameObject.WorldPosition;
                    nrOfTilesInCluster++;
                }
                
            }

            // If the cluster holds only hammer tiles or nothing at all, the result is
            // Vector3.Zero.
            if (nrOfTilesInCluster == 0)
                return res;

            return res / nrOfTilesInCluster;
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            float dist = Vector3.Distance(GameObject.WorldPosition, tile.GameObject.WorldPosition);
            // A tile 3 units away gets InitialDelay plus 3 × ClusterDelay. FxActivationDelay is
            // not added here.
            return InitialDelay + dist * ClusterDelay * 1f;
        }
    }
}
