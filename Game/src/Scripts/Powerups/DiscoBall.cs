/*
 * Implements a disco-ball powerup that clears every tile on the level matching a set of target
 * tags, or every tile when no real target is set. Init derives the target tags from the activating
 * cluster. Assigning them refreshes which tagged child mesh is shown, once the component is
 * created. GetAffectedTiles filters the level by those tags. OnActivatePowerupFx then spawns
 * staggered lightning effects and sets each cluster element's collection delay so removal follows
 * the visuals. A tile tagged "PowerupBoardClear" switches to a double-ball mode with a fixed
 * delay, distance-based collection timing, and tied-up tiles included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.DataTables;
using Game.Scripts.Powerups.VFX;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Random = Game.Random;
using Ixtarex.VSS;

namespace Game.Scripts.Powerups
{
    [Component("Scripts/Powerups/DiscoBall", false)]
    public class DiscoBall : Powerup
    {
        /// <summary>
        /// Pairs a tile tag with the child mesh shown when the current targets can connect to that
        /// tag.
        /// </summary>
        public class Variant
        {
            [Choice(nameof(Tags))]
            public string Tag { get; set; }

            [FileName("All", "*.*")]
            [AllowNull(false)]
            public GameObject ChildNode { get; set; }
            private Dictionary<string, string> Tags
            {
                get
                {
                    return GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>().TagsDict;
                }
            }
        }

        /// <summary>
        /// When the owning tile carries this tag, the ball acts as a board clear instead of a
        /// colour-targeted ball.
        /// </summary>
        private string powerupBoardClear = "PowerupBoardClear";

        private Level level;
        private Clusterizer clusterizer;

        [AllowNull(false)]
        public List<Variant> Variants { get; set; } = new List<Variant>();

        [Category("Config")]
        [Description("The delay between the activation of the powerup, and the start of the projectiles.")]
        public Time ProjectileDelay { get; set; } = Time.FromSeconds(1);
        [Category("Config")]
        public string VfxTemplate { get; set; } = "Templates/Tiles/FX/fx_discoBallProjectile.tx";
        [Category("Config")]
        public string VfxDoubleDiscoBallTemplate { get; set; } = "Templates/Tiles/FX/fx_doubleDiscoBall.tx";
        [Category("Config")]
        public string MainGlowVfxTemplate { get; set; } = "Templates/Tiles/FX/fx_colorBomb_mainGlow.tx";
        /// <summary>
        /// Backing list; the setter replaces the reference rather than copying, so a list taken
        /// from another ball stays shared with it.
        /// </summary>
        private List<string> targetTileTypes = new List<string>();
        [Category("Config")]
        [Choice(nameof(Tags))]
        public List<string> TargetTileTypes
        {
            get => targetTileTypes;
            set
            {
                targetTileTypes = value;
                RefreshItem();
            }
        }

        /// <summary>
        /// Fixed duration of the board-clear effect, used both as its VFX init time and as its
        /// CalcDelay result.
        /// </summary>
        private Time doubleDiscoBallInitTime = Time.FromMilliseconds(1700);
        private Dictionary<string, string> Tags => World.GetGlobalComponent<ItemDataTable>().TagsDict;

        private bool HasReplaceTile => !string.IsNullOrEmpty(ReplaceTilesTo);
        /// <summary>
        /// Null, empty, or only "Untagged" entries all count as having no target, which makes
        /// GetAffectedTiles include every eligible tile.
        /// </summary>
        private bool HasTargetTileType => TargetTileTypes?.Any(target => target != "Untagged") == true;

        /// <summary>
        /// Chooses targets by cluster: no cluster gives one weighted random tag from the global
        /// spawners. A pair containing one ball copies that ball's targets, a pair of two balls
        /// clears the list so everything is hit, and a pair with no ball leaves the targets
        /// unchanged. Any other size takes the distinct tags of its ball tiles.
        /// </summary>
        public override void Init(Cluster baseCluster)
        {
            if (baseCluster == null)
            {
                var level = World.GetGlobalComponent<Level>();
                TargetTileTypes = new List<string> { level.GetWeightedTileTagFromGlobalSpawners() };
            }
            else if (baseCluster.Count == 2)
            {
                var discosInCluster = baseCluster.TilesInCluster.Select(tile => tile.GetComponent<DiscoBall>()).Where(disco => disco != null).ToArray();

                if (discosInCluster.Length == 1)
                {
                    TargetTileTypes = discosInCluster[0].TargetTileTypes;
                }
                else if (discosInCluster.Length == 2)
                {
                    TargetTileTypes = new List<string>();
                }
            }
            else
            {
                TargetTileTypes = baseCluster.TilesInCluster.Where(tile => tile.IsBall).Select(tile => tile.Tag).Distinct().ToList();
            }
        }
        /// <summary>
        /// Enables every variant whose tag connects to any target and disables the rest. When
        /// several are enabled, the last one in Variants ends up as the tile mesh and base scale.
        /// Before creation the call does nothing, so OnActivate calls it again.
        /// </summary>
        private void RefreshItem()
        {
            if (Created)
            {
                foreach (var variant in Variants)
                {
                    bool enabled = TargetTileTypes.Any(t => clusterizer.CanConnect(t, variant.Tag));
                    var node = variant.ChildNode;
                    node.Enabled = enabled;
                    
                    if (enabled)
                    {
                        Tile.MeshObj = node;
                        PowerupBaseScale = node.LocalScale;
                    }
                }
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            level = World.GetGlobalComponent<Level>();
            clusterizer = World.GetGlobalComponent<Clusterizer>();
        }

        public override void OnActivate() => this.RefreshItem();

        /// <summary>
        /// The query is lazy, so it reads TargetTileTypes when enumerated, not when this method
        /// returns. The ball's own object is always excluded, and tied-up tiles are skipped unless
        /// in board-clear mode.
        /// </summary>
        public override IEnumerable<Tile> GetAffectedTiles()
        {
            var query = level.AvailableTiles.Where(tile => tile.GameObject != GameObject
                                                   && tile.Explodable
                                                   && (GetComponent<Tile>().Tag == powerupBoardClear || !tile.IsTiedUp));

            if (HasTargetTileType)
            {
                // A tile matches either by exact tag or by being connectable to any target, so
                // connectable neighbours of a colour are cleared too.
                query = query.Where(tile => TargetTileTypes.Contains(tile.Tag) || TargetTileTypes.Any(target => clusterizer.CanConnect(tile.Tag, target)));
            }

            return query;
        }

        protected override void OnActivatePowerupFx(Cluster cluster)
        {
            // Computed for the whole cluster size, so the glow lasts until the last staggered
            // projectile would have started.
            Time delayUntilStartVFX = CalcDelay(null, cluster.Count);
            GameObject mainGlow = World.Root.AddGameObjectFromFile(MainGlowVfxTemplate, position: GameObject.WorldPosition);
            if (GetComponent<Tile>().Tag == powerupBoardClear)
            {
                mainGlow.GetComponent<DiscoBallMainGlowVFX>().Init(Time.FromMilliseconds(500));
                GameObject vfxObj = World.Root.AddGameObjectFromFile(VfxDoubleDiscoBallTemplate, position: GameObject.WorldPosition);
                DoubleDiscoBallVFX vfx = vfxObj.GetComponent<DoubleDiscoBallVFX>();
                vfx.Init(vfxObj.WorldPosition, doubleDiscoBallInitTime);
                foreach (ClusterElement element in cluster)
                {
                    float distance = Vector3.Distance(mainGlow.WorldPosition, element.Tile.GameObject.WorldPosition);
                    // Collection ripples outward from the glow: a tile 4 units away is collected
                    // after 200 + 100 = 300 ms.
                    element.CollectionDelay = Time.FromMilliseconds(200) + Time.FromMilliseconds(25 * distance);
                }
            }
            else
            {
                mainGlow.GetComponent<DiscoBallMainGlowVFX>().Init(delayUntilStartVFX);
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_power_up_discoball");
                int count = 0;

                // Making the body static keeps the ball from moving while projectiles are drawn
                // from its position.
                if (this.GameObject?.GetComponent<RigidBody2D>() != null)
                {
                    this.GameObject.GetComponent<RigidBody2D>().BodyType = RigidBodyType2D.Static;
                }

                foreach (ClusterElement element in cluster)
                {
                    var tile = element.Tile;

                    // The ball itself gets no projectile and does not advance count, so the
                    // stagger covers only the other tiles.
                    if (GameObject == tile.GameObject)
                    {
                        continue;
                    }

                    GameObject vfxObj = World.Root.AddGameObjectFromFile(VfxTemplate, position: GameObject.WorldPosition);
                    LightningVFX vfx = vfxObj.GetComponent<LightningVFX>();
                    vfx.Init(tile.GameObject.WorldPosition, ProjectileDelay + count * ClusterDelay);
                    var collectionDelay = Time.FromMilliseconds(200);

                    tile.GeneratedByDiscoBall = true;

                    // Each tile is collected 200 ms after its projectile starts. With
                    // ProjectileDelay 1 s and ClusterDelay 50 ms, the third tile (count 2) gets
                    // lightning at 1.1 s and is collected at 1.3 s.
                    element.CollectionDelay = ProjectileDelay + count * ClusterDelay + collectionDelay;

                    ++count;
                }
            }
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            if (GetComponent<Tile>().Tag == powerupBoardClear)
            {
                return doubleDiscoBallInitTime;
            }
            else
            {
                // Grows linearly with the number of affected tiles, matching the per-tile stagger
                // used in the non-board-clear effect.
                return InitialDelay + affectedTilesCount * ClusterDelay;
            }
        }

        public override EndingAction GetActionOnEnd(Tile tile)
        {
            // Tiles end as a replacement only when ReplaceTilesTo is non-empty; otherwise they are
            // removed.
            return HasReplaceTile ? EndingAction.Replace: EndingAction.Remove;
        }
        public override void OnTileReplaced(Tile replacedTo)
        {
            // A powerup produced by this replacement is barred from charging the skill.
            if (replacedTo.IsPowerup)
            {
                replacedTo.GetComponent<Powerup>().CanChargeSkill = false;
            }
        }       
    }
}
