/*
 * Chooses tiles for critters to spawn on or move to, with helpers for distance filtering and tile
 * eligibility. Footprint tiles are recognised by a fixed tag. The instance methods rank free balls
 * or footprint tiles by their neighbours on the level and by distance. TryGetFarFootPrintedTiles
 * uses GetTilesFarFromCritters to keep footprints away from other critters on the current stage,
 * and ProperCritterTile is the eligibility test the spawner shares.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Destructible;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.Critter
{
    public class CritterUtil: Component
    {
        /// <summary>
        /// Exclusion radius used by TryGetFarFootPrintedTiles; in squared form, 18.75 becomes
        /// 351.5625.
        /// </summary>
        public static float closeRadius = 18.75f;

        private const string footPrintTag = "Jelly";

        private Level level;
        private StagedLevel stagedLevel;

        public override void OnStart()
        {
            level = World.GetGlobalComponent<Level>();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
        }

        public static List<Tile> GetTilesFarFromCritters(IEnumerable<Tile> availableTiles,
            IEnumerable<Vector3> positions, float distance)
        {
            // Works on a copy, so the caller's sequence is left untouched. A tile closer than
            // distance to any position is dropped, one exactly at distance is kept, and an empty
            // positions sequence returns every tile.
            List<Tile> theList = availableTiles.ToList();

            var distanceSq = distance * distance;

            foreach (Vector3 position in positions)
            {
                // Walking the list backwards lets RemoveAt run without skipping the element that
                // shifts into the freed slot.
                for (int i = theList.Count - 1; i >= 0; i--)
                {
                    var critterPosition = position.ToVector2();
                    var tilePosition = theList[i].GameObject.WorldPosition.ToVector2();
                    var distanceSqCrit = (critterPosition - tilePosition).LengthSq;

                    if (distanceSqCrit < distanceSq)
                    {
                        theList.RemoveAt(i);
                    }
                }
            }

            return theList;
        }


        public Tile TryGetReplacementTile(IEnumerable<Tile> footprintedTiles, IEnumerable<Critter> critters)
        {
            var currentPosition = GameObject.WorldPosition;

            // Except drops tiles under critters as well as duplicates. The remaining balls are
            // ranked by how many footprinted tiles neighbour them, most first, with ties going to
            // the ball nearest this object. Returns null if nothing qualifies.
            var freeBalls = level.AvailableBalls
                .Except(critters.Select(critter => critter.CurrentTile))
                .Where(x => ProperCritterTile(x) && !x.IsTiedUp)
                .OrderByDescending(x => footprintedTiles.Count(y => level.AreNeighbours(x, y)))
                .ThenBy(x => Vector3.Distance(x.GameObject.WorldPosition, currentPosition));

            return freeBalls.FirstOrDefault();
        }

        public Tile TryGetFallBackTile(IEnumerable<Tile> footprintedTiles)
        {
            // Prefers the footprint with the fewest non-footprint neighbours among undisposed
            // available tiles, then the one with the most footprint neighbours. Returns null for
            // an empty input.
            var fallBackTilesToReplace = footprintedTiles
                .OrderBy(x =>
                    level.AvailableTiles.Where(t => !t.GameObject.IsDisposed())
                        .Count(y => x != y && y.Tag != footPrintTag && level.AreNeighbours(x, y)))
                .ThenByDescending(x => level.AvailableTiles.Count(y => x != y && y.Tag == footPrintTag && level.AreNeighbours(x, y)));

            return fallBackTilesToReplace.FirstOrDefault();
        }

        public IEnumerable<Tile> TryGetFarFootPrintedTiles(Critter self, IEnumerable<Critter> critters, IEnumerable<Tile> clusterTiles)
        {
            var selectedCritters = critters.Select(critter => critter.CurrentTile);
            // Candidates are tagged footprint tiles with at least 1 HP that are not protected and
            // not under any critter.
            var notOccupiedFootPrintedTiles = level
                .DestructibleWithMoreOrEqualsHP(1)
                .Where(tile => tile.Tag == footPrintTag && !tile.IsProtected)
                .Except(selectedCritters)
                .ToList();

            // Prefer to spawn on footprints without following conditions. //Case for cluster footprints when critter is close to the cluster and spawners spawn critters on cluster footprints first
            var footPrintInfo = notOccupiedFootPrintedTiles
                .Except(clusterTiles);

            // Fallback to get cluster tiles if there are no other tiles
            if (footPrintInfo.None())
            {
                // When every free footprint belongs to the cluster, cluster footprints are allowed
                // again, but only those with more than 1 health.
                footPrintInfo = notOccupiedFootPrintedTiles
                    .Where(t => t.GetComponent<DestructibleItem>().CurrentHealth > 1);
            }
            
            List<Critter> crittersToConsider = critters
                .Where(c => stagedLevel.CurrentStage.IsPointOnStage(c.GameObject.WorldPosition.ToVector2()))
                .ToList();
            
            // The calling critter is excluded so its own position does not rule out the tiles
            // around it.
            crittersToConsider.Remove(self);

            List<Tile> farEnoughFootPrintInfo = GetTilesFarFromCritters(footPrintInfo, 
                crittersToConsider.Select(c => c.GameObject.WorldPosition),
                closeRadius);
            
            // If the distance filter leaves nothing, the unfiltered candidates are returned
            // instead of an empty set.
            return farEnoughFootPrintInfo.Any() ? farEnoughFootPrintInfo : footPrintInfo;
        }
        
        public static bool ProperCritterTile(Tile tile)
        {
            return !tile.GameObject.IsDisposed()
                   && tile.IsReplaceable
                   && tile.RigidBody.BodyType == RigidBodyType2D.Static
                   && tile.GetComponent<Container>() == null;
        }
    }
}
