/*
 * Follows chains of nested doll items, where an item's template may hold a /RussianDoll node
 * naming the tag it spawns and how many of it.
 */
using System;
using Game.DataTables;
using Game.Scripts.Powerups;
using Ixtarex.Templates;

namespace Game.Scripts
{
	public static class RussianDollUtils
	{
		public static string FindLastRussianDollTagName(ItemDataTable table, string tagName)
		{
			table.Items.TryGetValue(tagName, out ItemData data);

			// Recurses while the looked-up item is itself a doll and returns the first tag that is
			// not one, including a tag that is missing from the table.
			var isRussianDoll = TryLoadRussianDollData(data, out string newTagName, out int _);
			if (isRussianDoll)
			{
				return FindLastRussianDollTagName(table, newTagName);
			}

			return tagName;
		}

		public static int CalculateRussianDollTotal(ItemDataTable table, string tagName)
		{
			table.Items.TryGetValue(tagName, out ItemData data);

			var isRussianDoll = TryLoadRussianDollData(data, out string newTagName, out int numOfSpawn);
			if (isRussianDoll)
			{
				var recursiveValue = CalculateRussianDollTotal(table, newTagName);
				return numOfSpawn * recursiveValue;
			}

			// A non-doll always arrives here with numOfSpawn 0, so it counts as 1. For example,
			// doll A spawning 2 of doll B, which spawns 3 plain items, gives 2 × 3 × 1 = 6.
			return Math.Max(numOfSpawn, 1);
		}

		private static bool TryLoadRussianDollData(ItemData itemData,
			out string tileTagToSpawn,
			out int numOfSpawn)
		{
			tileTagToSpawn = string.Empty;
			numOfSpawn = 0;

			if (itemData == null)
				return false;

			var tTemplate = TObject.FromFile(itemData.TemplateFilename, null);

			if (tTemplate == null)
				return false;

			var russianDollTemplateName = "/RussianDoll";
			var russianDollNode = tTemplate.Node(russianDollTemplateName);

			if (russianDollNode == null)
				return false;

			var tileTagToSpawnName = "TileTagToSpawn";
			tileTagToSpawn = russianDollNode.Node(tileTagToSpawnName).GetValue(tileTagToSpawn);

			var numOfSpawnName = "NumOfSpawn";
			numOfSpawn = russianDollNode.Node(numOfSpawnName).GetValue(numOfSpawn);
			return true;
		}
	}
}
