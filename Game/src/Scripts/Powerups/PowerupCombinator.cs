/*
 * Merges a combo cluster into the powerup that its combo produces. Merge looks up the combo from
 * the first two tiles, blocks input and requests a merge VFX. Once the VFX exists, its callback
 * turns the VFX toward the pair, hides the tiles' meshes and lets OnPostUpdate pin their
 * rigidbodies every frame. When the VFX animator fires "clipEnd", SpawnCombo creates the result
 * tile, the cluster tiles are removed from the level, input is released and IsMerging is cleared.
 * The tiles array and comboData are fields shared by Merge, its callbacks and SpawnCombo, so a
 * second Merge call before the clip ends replaces them.
 */
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Scripts.Events;
using Game.Scripts.Powerups.VFX;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using System.Linq;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.Powerups
{
    public class PowerupCombinator : Component, IPausable
    {
        [FileName("All", "*.tx")]
        public string MergeVfxTemplateFilename { get; set; }

        public Time MergeDuration { get; set; } = Time.FromSeconds(0.5f);

        /// <summary>
        /// Set by Merge and cleared only in the clipEnd handler.
        /// </summary>
        public bool IsMerging { get; private set; } = false;

        private Level level;
        private StagedLevel stagedLevel;
        private TileConnectionDataTable tileConnectionDataTable;
        private ItemDataTable itemDataTable;
        private PowerupCombo comboData = null;

        public override void OnStart()
        {
            level = World.GetGlobalComponent<Level>();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            tileConnectionDataTable = World.GetGlobalComponent<TileConnectionDataTable>();
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();
        }

        /// <summary>
        /// Set inside the VFX callback and cleared by OnPostUpdate as soon as any tile or its
        /// rigidbody is gone or inactive.
        /// </summary>
        private bool mergeHappening = false;
        private Tile[] tiles = null;
        public override void OnPostUpdate()
        {
            if (mergeHappening)
            {
                // The loop stops at the first missing or inactive body, and that ends the pinning
                // for every tile.
                for (int i = 0; i < tiles.Length; i++)
                {
                    RigidBody2D tileRigidbody = tiles[i]?.RigidBody;

                    if (tileRigidbody != null && tileRigidbody.Active)
                    {
                        tileRigidbody.LinearVelocity = Vector2.Zero;
                        // Velocity is zeroed and the body is moved to its object's current X and
                        // Y, so physics cannot carry the tiles away while the merge plays.
                        tileRigidbody.SetPosition(new Vector2(tileRigidbody.GameObject.WorldPosition.X, tileRigidbody.GameObject.WorldPosition.Y));
                    } 
                    else
                    {
                        mergeHappening = false;
                        break;
                    }
                }
            }
        }

        public bool IsComboCluster(Cluster cluster) => cluster.ProviderType == ClusterProviderType.PowerupCombinator;

        public void Merge(Cluster cluster)
        {
            tiles = cluster.TilesInCluster.ToArray();
            // Only the first two tiles decide the combo, and their order does not matter because
            // FindComboData matches both orders; Item1 drops the index.
            comboData = FindComboData(tiles[0], tiles[1]).Item1;

            IsMerging = true;
            InputBlockScope inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput("PowerupCombinator");

            Vector3 mergePosition = tiles.Average(tile => tile.GameObject.WorldPosition);
            World.GetGlobalComponent<EventManager>().CreateVFX.Invoke(MergeVfxTemplateFilename, tiles[0].GameObject.WorldPosition, vfx =>
            {
                // The angle runs from Left to the direction pointing from tile 1 to tile 0,
                // measured around Front. If tile 0 lies directly left of tile 1, the direction is
                // Left and the angle is 0.
                Angle rotation = Vector3.AngleAroundAxis(Vector3.Left, (tiles[0].GameObject.WorldPosition - tiles[1].GameObject.WorldPosition).GetNormalized(), Vector3.Front);
                vfx.WorldRotation = Quaternion.FromAngleAxis(rotation, Vector3.Front);
                tiles.ForEach(tile => tile.DisableMeshes());
                mergeHappening = true;
                if (!string.IsNullOrEmpty(comboData.ComboSFX))
                {
                    World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(comboData.ComboSFX);
                }

                EmbeddedAnimatorComponent animator = vfx?.GetComponent<EmbeddedAnimatorComponent>();

                if (animator != null)
                {
                    AnimatorEventHandler mergeAnimationFinished = null;
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe.
                    mergeAnimationFinished = (sender, e) =>
                    {
                        if (e.Name == "clipEnd")
                        {
                            ((GameObject)sender).GetComponent<EmbeddedAnimatorComponent>().EventHandlers -= mergeAnimationFinished;
                            SpawnCombo(cluster);
                            // The tiles are removed only after SpawnCombo has read the first
                            // tile's position.
                            foreach (var tile in cluster.TilesInCluster) level.RemoveTile(tile);

                            inputBlock.Dispose();
                            IsMerging = false;
                        }
                    };
                    animator.EventHandlers += mergeAnimationFinished;
                }
            });

            tiles.ForEach(tile => tile.GetComponent<Powerup>().IsMerging = true);
        }

        /// <summary>
        /// Returns the matching combo and its 1-based position in PowerupCombos, or (null, 0) when
        /// nothing matches. A match on the third entry returns index 3.
        /// </summary>
        public (PowerupCombo, int) FindComboData(Tile tile1, Tile tile2)
        {
            var index = 1;

            foreach (PowerupCombo combo in tileConnectionDataTable.PowerupCombos)
            {
                // && binds tighter than ||, so this accepts the two tags in either order.
                var isCombo = tile1.Tag == combo.Ids[0] && tile2.Tag == combo.Ids[1] || tile1.Tag == combo.Ids[1] && tile2.Tag == combo.Ids[0];

                if (isCombo)
                {
                    return (combo, index);
                }

                index++;
            }

            return (null, 0);
        }

        private void SpawnCombo(Cluster baseCluster)
        {
            var comboTile = itemDataTable.GetFileName(comboData.Result);
            Vector3 comboPosition = Vector3.Zero;
            GameObject previousPowerup = baseCluster.FirstTile.GameObject;
            // If the first tile's object is already disposed, the result spawns at the world
            // origin.
            if (!previousPowerup.IsDisposed())
            {
                comboPosition = previousPowerup.WorldPosition;
            }

            var comboGameObject = World.CreateObjectFromFile(comboTile, position: comboPosition);

            Powerup powerup = comboGameObject.GetComponent<Powerup>();
            if (powerup != null)
            {
                powerup.Init(baseCluster);
                // Comboable is set to false so the result cannot join another combo.
                powerup.Comboable = false;
            }

            Tile tile = comboGameObject.GetComponent<Tile>();
            if (tile != null)
            {
                level.AddTile(tile, false);
                // The new tile is added to the level and then tapped at once through
                // FreeBlastTapLogic.
                World.GetGlobalComponent<FreeBlastTapLogic>().DeferredTap(tile, false);
            }

            World.GetGlobalComponent<EventManager>().OnComboSpawned?.Invoke(tile);
            TypedNetworkMessage<string>.Send(ENetworkMessageType.GENERATE_COMBO_TILE, tile.Tag);
        }
    }
}
