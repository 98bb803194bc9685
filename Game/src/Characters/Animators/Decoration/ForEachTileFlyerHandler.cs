/*
 * On a skill cluster activation, waits a set delay, then records how many tiles the cluster had
 * and launches one flyer per tile. Each flyer chains into an impact effect on its tile, and that
 * effect ends by telling the animation controller the flyer is done.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.TapLogic;
using Game.Scripts;
using Ixtarex.Engine;
using Ixtarex.Util;
namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/ForEachTileFlyerHandler", false)]
    public class ForEachTileFlyerHandler : Decorator
    {
        public Time StartFlyersDelay { get; set; }
        public override void OnSkillClusterActivated(Cluster cluster)
        {
            // The tiles are copied into a list now, so the delayed callback works on the tiles
            // enumerated at activation time.
            var tiles = cluster.TilesInCluster.ToList();
            DelayedAction.AddComponent(GameObject, StartFlyersDelay, () =>
            {
                UpdateFlyersCount(tiles.Count);
                StartFlyers(tiles);
            });
        }
        void UpdateFlyersCount(int count) => CharacterAnimationController.FlyerCount = count;
        protected virtual void StartFlyers(IEnumerable<Tile> tiles) => tiles.ForEach(StartFlyer);
        protected virtual void StartFlyer(Tile tile)
        {
            this.CharacterAnimationController.StartFlyerFX(tile, () => this.CharacterAnimationController.StartImpactFX(tile, () => this.CharacterAnimationController.OnFlyerEnd()));
        }
    }
}
