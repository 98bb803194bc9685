/*
 * Adds tile-hit flyers to a skill animation: when a skill cluster activates, each of its tiles is
 * hooked so that its pop VFX also sends a flyer toward TargetNode. The tiles are remembered in
 * currentTargetTiles, and the handlers stay attached until EventManager raises OnSkillOverTotally,
 * which unhooks them, unsubscribes itself and clears the list.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/JackSkellington")]
    public class JackSkellingtonAnimationController : DecorableCharacterAnimationController
    {
        private readonly List<Tile> currentTargetTiles = new List<Tile>();

        public Vector3 MagicOffsetTop { get; set; } = new Vector3(0, 0, 0);
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3(0, 0, 0);
        public GameObject TargetNode { get; set; }
        public Time FlyDuration { get; set; } = Time.Zero;
        public string FlyerTemplate { get; set; }

        protected override void OnSkillClusterActivated_Base(Cluster cluster)
        {
            // Kept so OnSkillOverTotally can later detach CreateTileHitVfx from exactly these
            // tiles.
            currentTargetTiles.AddRange(cluster.TilesInCluster);

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnSkillOverTotally += OnSkillOverTotally;

            HighlightTiles(cluster);

            AxisBox3 areaBox = World.GetGlobalComponent<Level>().SafeArea;
            // The level's safe area is moved at each edge by the configured offsets; both default
            // to zero, which leaves it unchanged.
            SafeAreaMax = areaBox.MaxEdge + MagicOffsetTop;
            SafeAreaMin = areaBox.MinEdge + MagicOffsetBottom;
            // The cluster's first tile gives the target position.
            TargetDestinationAbsolute = cluster.FirstTile.GameObject.WorldPosition;
            cluster.TilesInCluster.ForEach(tile => tile.PopVfxModifier += CreateTileHitVfx);
        }

        private void CreateTileHitVfx(GameObject vfxGameObject)
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            Vector3 startPosition = vfxGameObject.WorldPosition + Vector3.Back;

            // Each flyer starts at the pop VFX's position and flies to TargetNode, with
            // FlyDuration overriding its default duration.
            EventManager.FlyerParameters parameters = new EventManager.FlyerParameters
            {
                TemplateFilename = FlyerTemplate,
                StartPosition = new Flyer.FlyerPosition(vfxGameObject.WorldPosition),
                TargetPosition = new Flyer.FlyerPosition(TargetNode),
                FlyDurationOverride = FlyDuration,
            };

            eventManager.CreateFlyer?.Invoke(parameters, null);
        }

        private void OnSkillOverTotally()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnSkillOverTotally -= OnSkillOverTotally;

            // Null entries are skipped; the list is then cleared so a later activation starts
            // empty.
            currentTargetTiles.ForEach(tile =>
            {
                if (tile != null)
                {
                    tile.PopVfxModifier -= CreateTileHitVfx;
                }
            });
            currentTargetTiles.Clear();
        }
    }
}
