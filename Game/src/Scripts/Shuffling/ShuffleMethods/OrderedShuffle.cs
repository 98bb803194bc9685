/*
 * Builds a shuffle that pairs the tiles of the rarest tags with the tiles that come earliest in
 * the chosen Direction. CollectChanges sorts the same tiles twice, once by tag frequency and once
 * by Direction. It then pairs the two orders index by index into one ShuffleChange per tile. The
 * concentric and spiral directions measure from firstTile, so they need it to be non-null; the
 * linear ones ignore it. The Level reference is taken in OnStart and is used only for the
 * neighbour checks of the spiral orders.
 */
using Game.CharacterSkills;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Scripts.Shuffling.ShuffleMethods
{
	[Component("Scripts/Shuffling/Shuffle methods/Ordered shuffle")]
	public class OrderedShuffle : Component, IShuffleMethod
	{
		/// <summary>
		/// Set in OnStart, so the spiral directions only work after the component has started.
		/// </summary>
		[Aspects.FastAccessAccessor] private Level level;

		public override void OnStart()
		{
			level = World.GetGlobalComponent<Level>();
		}

		public Dictionary<Tile, ShuffleChange> CollectChanges(IEnumerable<Tile> fromTiles, Tile firstTile = null)
		{
			var list = fromTiles.ToList();
			// Both arrays hold the same tiles in different orders, so Zip pairs every tile exactly
			// once.
			Tile[] listDest = ScarceToAbundant(list).ToArray(),
				   listSource = TileOrder(list, firstTile).ToArray();
			var changes = new Dictionary<Tile, ShuffleChange>();
			// The first list feeds s, so each key comes from the tag-frequency order and its
			// partner sits at the same index of the direction order; for tags A, A, B, tile B is
			// first and is paired with the earliest tile in the direction order.
			var zippedList = listDest.Zip(listSource, (s, d) => new { Source = s, Destination = d });
			foreach (var tiles in zippedList)
			{
				changes[tiles.Source] = new ShuffleChange(tiles.Source, tiles.Destination);
			}
			return changes;
		}

		/// <summary>
		/// GroupBy keeps the order in which each tag first appears and OrderBy is stable, so groups
		/// of equal size keep that order and tiles inside a group keep their input order.
		/// </summary>
		private IEnumerable<Tile> ScarceToAbundant(IEnumerable<Tile> tiles)
		{
			return tiles.GroupBy(tile => tile.Tag)
				.OrderBy(@group => @group.Count())
				.SelectMany(group => group);
		}

		/// <summary>
		/// Picks a sort key per tile for the current Direction and sorts ascending; negated keys
		/// reverse the order.
		/// </summary>
		private IEnumerable<Tile> TileOrder(IEnumerable<Tile> tiles, Tile firstTile)
		{
			System.Func<Tile, float> distanceFromFirstTile;

			switch (Direction)
			{
				case SkillDirection.ConcentricOut:
					var centerOut = firstTile.GameObject.WorldPosition.ToVector2();
					distanceFromFirstTile = tile =>
					{
						var position = tile.GameObject.WorldPosition.ToVector2();
						return Vector2.Distance(position, centerOut);
					};
					break;
				// Negating the distance puts the farthest tiles first, ending at firstTile.
				case SkillDirection.ConcentricIn:
					var centerIn = firstTile.GameObject.WorldPosition.ToVector2();
					distanceFromFirstTile = tile =>
					{
						var position = tile.GameObject.WorldPosition.ToVector2();
						return -Vector2.Distance(position, centerIn);
					};
					break;
				// Builds a walk from firstTile that places every other tile exactly once, since
				// the fallback always finds a remaining tile; the sort key is then the tile's
				// position in the walk.
				case SkillDirection.SpiralOut:
					var remainingTiles = tiles.Where(tile => tile != firstTile).ToList();
					var center = firstTile.GameObject.WorldPosition.ToVector2();
					var orderedTiles = new List<Tile> { firstTile };

					while (remainingTiles.Any())
					{
						var lastTile = orderedTiles.Last();
						// Among the neighbours of the last tile take the one closest to the center; if there is none, take the remaining tile closest to the center.
						var nextTile = remainingTiles.Where(tile => level.AreNeighbours(tile, lastTile))
													 .MinByOrDefault(tile => Vector2.Distance(tile.GameObject.WorldPosition.ToVector2(), center))
													 ?? GetTileClosestToCenter();
						remainingTiles.Remove(nextTile);
						orderedTiles.Add(nextTile);

						// The local function reads remainingTiles when it is called, so it only
						// sees tiles not yet placed.
						Tile GetTileClosestToCenter() =>
							remainingTiles.MinByOrDefault(tile =>
								Vector2.Distance(tile.GameObject.WorldPosition.ToVector2(), center));
					}

					// firstTile has index 0 and sorts first; IndexOf scans the list, so each key
					// costs a linear search.
					distanceFromFirstTile = tile => orderedTiles.IndexOf(tile);
					break;
				// Same walk as SpiralOut; the index is negated afterwards, so the walk runs in
				// reverse and firstTile comes last.
				case SkillDirection.SpiralIn:
					var centerRemainingTiles = tiles.Where(tile => tile != firstTile).ToList();
					var centerCenter = firstTile.GameObject.WorldPosition.ToVector2();
					var centerOrderedTiles = new List<Tile>() { firstTile };

					while (centerRemainingTiles.Any())
					{
						var centerLastTile = centerOrderedTiles.Last();
						// Among the neighbours of the last tile take the one closest to the center; if there is none, take the remaining tile closest to the center.
						var centerNextTile = centerRemainingTiles.Where(tile => level.AreNeighbours(tile, centerLastTile))
													 .MinByOrDefault(tile => Vector2.Distance(tile.GameObject.WorldPosition.ToVector2(), centerCenter))
													 ?? GetTileClosestToCenter();
						centerRemainingTiles.Remove(centerNextTile);
						centerOrderedTiles.Add(centerNextTile);

						Tile GetTileClosestToCenter() =>
							centerRemainingTiles.MinByOrDefault(tile =>
								Vector2.Distance(tile.GameObject.WorldPosition.ToVector2(), centerCenter));
					}

					distanceFromFirstTile = tile => -centerOrderedTiles.IndexOf(tile);

					break;
				default:
					// Linear directions never touch firstTile, so it may be null for them.
					distanceFromFirstTile = ContextInsensitiveTileOrder;
					break;
			}

			return tiles.OrderBy(distanceFromFirstTile);
		}

		private float ContextInsensitiveTileOrder(Tile tile)
		{
			switch (Direction)
			{
				case SkillDirection.LeftToRight:
					return tile.GameObject.WorldPosition.X;
				case SkillDirection.RightToLeft:
					return -tile.GameObject.WorldPosition.X;
				case SkillDirection.TopToBottom:
					return -tile.GameObject.WorldPosition.Y;
				case SkillDirection.BottomToTop:
					return tile.GameObject.WorldPosition.Y;
				// Both directions give every tile the key 0, and the stable OrderBy then keeps the
				// input order.
				case SkillDirection.Instant:
				case SkillDirection.GroupIndex:
					return 0;
				default:
					throw new System.NotSupportedException($"Unknown {nameof(SkillDirection)}: {Direction}");
			}
		}

		/// <summary>
		/// Read by both TileOrder and ContextInsensitiveTileOrder to choose the key.
		/// </summary>
		public Game.CharacterSkills.SkillDirection Direction { get; set; }
	}
}
