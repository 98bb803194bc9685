/*
 * Keeps one highlight object on each tile that belongs to a powerup combo cluster, matching
 * whatever clusters the Clusterizer reports at that moment. Each Help call compares the tiles in
 * all combo clusters with the tiles already in the map. It starts an async load for each new tile
 * and destroys the highlight of each tile that is no longer clustered. A tile's map entry is
 * created before its load begins, so a tile is not loaded twice while its load is in flight.
 */
using Game.DataTables;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Scripts.Powerups
{
    public class PowerupCombinationHighlight : ActionHelperBase, IPausable
    {
        [FileName("All", "*.tx")]
        public string PowerupComboHighlightTemplateName { get; set; } 

        private Clusterizer clusterizer;
        /// <summary>
        /// Keys are tiles whose highlight is shown or still loading; a null value means the load
        /// has not finished yet.
        /// </summary>
        private Dictionary<Tile, GameObject> comboTiles = new Dictionary<Tile, GameObject>();

        protected override void OnStartActionHelper()
        {
            clusterizer = World.GetGlobalComponent<Clusterizer>();
        }

        protected override bool CheckActionHelperConditions() => true;

        protected override void Help()
        {
            HashSet<Tile> allClusteredCombTiles = clusterizer.PowerupComboClusters.SelectMany(cluster => cluster.TilesInCluster).Distinct().ToHashSet();
            List<Tile> shownHighlights = comboTiles.Keys.ToList();
            List<Tile> tilesToAdd = allClusteredCombTiles.Except(shownHighlights).ToList();
            List<Tile> tilesToRemove = shownHighlights.Except(allClusteredCombTiles).ToList();

            foreach (Tile parent in tilesToAdd)
            {
                AddPowerupComboHighlight(parent).FireAndForget();
            }

            foreach (Tile parent in tilesToRemove)
            {
                RemovePowerupComboHighlight(parent);
            }
        }

        private async Task AddPowerupComboHighlight(Tile parent)
        {
            // The null placeholder marks the tile as pending. If RemovePowerupComboHighlight
            // deletes this key before the await returns, the ContainsKey check below fails and the
            // loaded object is destroyed instead of being kept.
            comboTiles[parent] = null;
            GameObject highlightObject = await World.Root.AddGameObjectFromFileAsync(PowerupComboHighlightTemplateName, cancellationToken: CancellationToken);
            highlightObject.Parent = parent.MeshObj;
            // Only the local Z changes, to 2 under the tile's mesh; X and Y stay as the template
            // set them.
            highlightObject.LocalPosition = highlightObject.LocalPosition.WithZ(2f);
            // The highlight is kept only if the tile survived the load, is still attached to a
            // parent and was not removed from the map meanwhile.
            if (!parent.Destroyed && parent.GameObject.Parent != null && comboTiles.ContainsKey(parent))
            {
                comboTiles[parent] = highlightObject;
            }
            else
            {
                highlightObject.Destroy();
            }
        }

        private void RemovePowerupComboHighlight(Tile parent)
        {
            if (comboTiles.TryGetValue(parent, out GameObject value))
            {
                // The value is null while a load is pending; then only the key is removed, and the
                // finished load destroys its own object.
                value?.Destroy();
                comboTiles.Remove(parent);
            }
        }
    }
}
