/*
 * Plays impact effects on the cluster's tiles one by one, timed against the skill's tile actions.
 * After highlighting, a fire-and-forget async loop waits once, then fires one impact per tile,
 * spaced by the tile action duration.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Barbossa")]
    class BarbossaAnimationController : CharacterAnimationController
    {
        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            HighlightTiles(cluster);
            ThrowBombsAsync(cluster.TilesInCluster);
        }

        private async void ThrowBombsAsync(IEnumerable<Tile> tiles)
        {
            int landingTime = 500;
            // Starts effects 500 ms ahead of the tile action offset. For example, an 800 ms offset
            // gives a 300 ms initial wait.
            int impactFXDelay = (int)CharacterSkill.TileActionOffset.Milliseconds - landingTime;
            int impactFXInterval = (int)CharacterSkill.TileActionDuration.Milliseconds;

            await Task.Delay(impactFXDelay);
            foreach (Tile tile in tiles)
            {
                StartImpactFX(tile);
                await Task.Delay(impactFXInterval);
            }
        }
    }
}
