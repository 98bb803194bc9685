/*
 * Builds a random shuffle that first pairs two tiles of the same tag with two neighbouring tiles.
 * It then pairs the remaining tiles of two randomly ordered sets index by index. Both sets start
 * as separate random orders of the same tiles, and each forced pair's tiles are removed from their
 * own set. If no tag has two tiles or no two tiles are neighbours, the result is an empty
 * dictionary.
 */
using Game.CharacterSkills;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.Shuffling.ShuffleMethods
{
	[Component("Scripts/Shuffling/Shuffle methods/Random valid shuffle")]
	public class RandomValidShuffle : Component, IShuffleMethod
	{
		[Aspects.FastAccessAccessor] private Level level;
		public override void OnStart()
		{
			level = World.GetGlobalComponent<Level>();
		}

		public Dictionary<Tile, ShuffleChange> CollectChanges(IEnumerable<Tile> fromTiles, Tile firstTile = null)
		{
			bool canCreateChangesForNeighbours = false;
			var tiles = fromTiles.ToList();
			// These are two independent random orders of the same tiles: the first supplies the
			// keys and the second supplies the partners.
			var indexByleastCollectorBySimilarTags = tiles.Shuffle().ToHashSet();
			var leastCollectorByNeighbours = tiles.Shuffle().ToHashSet();
			var changes = new Dictionary<Tile, ShuffleChange>();

			// With maxCreateTries 1, the loop body runs once.
			const int maxCreateTries = 1;
			for (int i = 0; i < maxCreateTries; i++)
			{
				var tilesThatCanCreateChangesForNeighbours = CollectNeighbours(leastCollectorByNeighbours, 2);
				var tilesThatCanCreateChangesForSimilarTags = CollectSimilars(indexByleastCollectorBySimilarTags, 2);
				if (tilesThatCanCreateChangesForSimilarTags != null && tilesThatCanCreateChangesForNeighbours != null)
				{
					// Each set loses two of its own tiles, so both still hold the same count; the
					// forced keys leave the key set, so the later pairing never overwrites them.
					indexByleastCollectorBySimilarTags.ExceptWith(tilesThatCanCreateChangesForSimilarTags);
					leastCollectorByNeighbours.ExceptWith(tilesThatCanCreateChangesForNeighbours);
                    var zippedList = tilesThatCanCreateChangesForSimilarTags.Zip(tilesThatCanCreateChangesForNeighbours, (s, d) => new { Source = s, Destination = d });
                    foreach (var pair in zippedList)
					{
						changes[pair.Source] = new ShuffleChange(pair.Source, pair.Destination);
					}
					canCreateChangesForNeighbours = true;
				}
			}

			if (canCreateChangesForNeighbours)
			{
				var zippedList = indexByleastCollectorBySimilarTags.Zip(leastCollectorByNeighbours, (s, d) => new { Source = s, Destination = d });
				foreach (var pair in zippedList)
				{
					changes[pair.Source] = new ShuffleChange(pair.Source, pair.Destination);
				}
			}

			return changes;
		}


		/// <summary>
		/// Tries each tile in turn as a seed and grows a connected group through
		/// level.AreNeighbours. The first group to reach requiredSize is returned, and null is
		/// returned if none does.
		/// </summary>
		private List<Tile> CollectNeighbours(IEnumerable<Tile> possibleTiles, int requiredSize)
		{
			foreach (var possibleTile in possibleTiles)
			{
				var collectedTiles = new HashSet<Tile>();
				var remainingTiles = new HashSet<Tile>(possibleTiles);
				collectedTiles.Add(possibleTile);
				remainingTiles.Remove(possibleTile);

				bool canCollectMore = true;
				while (canCollectMore && collectedTiles.Count < requiredSize)
				{
					List<Tile> newTiles = new List<Tile>();
					foreach (var remainingTile in remainingTiles)
					{
						if (collectedTiles.Any(t => level.AreNeighbours(t, remainingTile)))
						{
							newTiles.Add(remainingTile);

							// The inner break stops the group at exactly requiredSize; with size
							// 2, the seed plus its first neighbour found is enough.
							if (collectedTiles.Count + newTiles.Count >= requiredSize)
							{
								break;
							}
						}
					}
					newTiles.ForEach(t => collectedTiles.Add(t));
					remainingTiles.ExceptWith(newTiles);
					// A round that adds no tiles ends the growth for this seed, and the next seed
					// is tried.
					canCollectMore = newTiles.Count > 0;
				}

				if (collectedTiles.Count >= requiredSize)
				{
					return collectedTiles.ToList();
				}
			}

			return null;
		}

		/// <summary>
		/// Returns requiredSize tiles from the tag group chosen by Pick among the tags that have at
		/// least that many tiles, or null when no tag qualifies.
		/// </summary>
		private List<Tile> CollectSimilars(IEnumerable<Tile> possibleTiles, int requiredSize)
		{
			var tileGroups = possibleTiles.GroupBy(t => t.Tag)
				.Where(g => g.Count() >= requiredSize);
			if (tileGroups.None())
			{
				return null;
			}

			var usedTileGroup = tileGroups.Pick();
			return usedTileGroup.Take(requiredSize).ToList();
		}
	}
}
