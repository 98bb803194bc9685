/*
 * Picks the item data a joker tile turns into. Colored jokers ask the global spawning point for a
 * tile name, put the joker's name in place of "Ball", and resolve the result in the global item
 * table. The extra-move joker picks one of five item names at random. The plain joker uses
 * whatever data the spawner generates.
 */
using Game.DataTables;
using Game.Scripts.Spawning;
using Ixtarex.Engine;
using System;

namespace Game.Scripts {

	public static class JokerDataFactory {

		public static SpawningPoint SpawningPoint => SpawningPointHelper.GetGlobalSpawner();
		private static ItemDataTable ItemDataTable => GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>();

		/// <summary>
		/// Maps a template name to its factory method; any name not listed throws
		/// NotImplementedException.
		/// </summary>
		public static ItemData GetJokerData(string templateName) {
			switch (templateName) {
				case "JokerButterfly":
					return GetJokerButterflyData();
				case "JokerPuffyFish":
					return GetJokerPuffyFishData();
				case "JokerExtraMoveTile":
					return GetJokerExtraMoveData();
				case "JokerColorContainer":
					return GetJokerColorContainerData();

				case "JokerTile":
					return GetJokerData();
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns null when there is no global spawning point.
		/// </summary>
		public static ItemData GetJokerData() => SpawningPoint?.GenerateTileData();

		public static ItemData GetJokerExtraMoveData() {

            var jokerColors = new string[] {
                "ExtraMoveTile+1","ExtraMoveTile+2","ExtraMoveTile+3","ExtraMoveTile+4","ExtraMoveTile+5"
            };

            var color = jokerColors.RandomElement();

            // If the chosen name is not in the table, item stays null and null is returned.
            ItemDataTable.Items.TryGetValue(color, out var item);

            return item;
		}

		public static ItemData GetJokerButterflyData() => GetColoredJokerData("Butterfly");

		public static ItemData GetJokerPuffyFishData() => GetColoredJokerData("PuffyFish");

		public static ItemData GetJokerDiscoBallData() => GetColoredJokerData("PowerupDiscoBall");

		public static ItemData GetJokerColorContainerData() => GetColoredJokerData("ColorContainer");

		private static ItemData GetColoredJokerData(string jokerName) {

			var spawningPoint = SpawningPoint;

			var name = spawningPoint.GenerateTileName();
			// Every "Ball" in the name is replaced, so "RedBall" becomes "RedButterfly"; a name
			// without "Ball" passes through unchanged.
			var newName = name.Replace("Ball", jokerName);

			var result = ItemDataTable.ResolveToItemData(newName);

			return result;

		}
	}
}
