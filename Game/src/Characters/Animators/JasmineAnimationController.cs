/*
 * Runs a skill on a cluster by highlighting its tiles and sending one flyer per tile; each flyer's
 * callback starts an impact effect on its own tile.
 */
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Linq;
using Time = Ixtarex.Engine.Time;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Jasmine")]
    internal class JasmineAnimationController : CharacterAnimationController
    {
        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            HighlightTiles(cluster);
            // One flyer is started below for each tile counted here.
            FlyerCount = cluster.Count();

            foreach (var tile in cluster.TilesInCluster)
            {
                StartFlyerFX(tile, () => StartImpactFX(tile, OnFlyerEnd), null);
            }
        }
    }
}
