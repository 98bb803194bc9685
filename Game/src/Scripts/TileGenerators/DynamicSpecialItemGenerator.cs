/*
 * Turns a spawning point's special-item settings into a GameObject. Settings with a contained item
 * go to the rope or container path, type strings beginning with "RopeItem" or containing "Mark"
 * are rebuilt from their parts, and any other type is created straight from its string. Every path
 * ends in GenerateItem, which resolves a type string to ItemData and instantiates its template
 * with a unique name. The item table is fetched in OnStart, so generation has to come after it.
 */
using Game.DataTables;
using Game.Scripts.BoardElements;
using Game.Scripts.Spawning;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.TileGenerators
{
	public class DynamicSpecialItemGenerator : Component
	{
		ItemDataTable itemDataTable;

		public override void OnStart()
		{
			itemDataTable = World.GetGlobalComponent<ItemDataTable>();
		}

		/// <summary>
		/// The checks run in this order, so a non-empty ContainedSpecialItem takes precedence over
		/// the type-string checks, and "RopeItem" is tested before "Mark".
		/// </summary>
		public GameObject GenerateSpecialItem(SpawningPoint.SpecialItemSettings specialItemSettings, ItemData coloredItemData)
		{
			GameObject result = null;

			string specialItemType = specialItemSettings.SpecialItemType;

			if (!string.IsNullOrEmpty(specialItemSettings.ContainedSpecialItem))
			{
				result = GenerateDynamicItem(specialItemSettings);
			}
			// Handling of old content.
			else if (specialItemType.StartsWith("RopeItem"))
			{
				result = GenerateOldRopeItem(specialItemType);
			}
			else if (specialItemType.Contains("Mark"))
			{
				result = GenerateOldMarkedItem(specialItemType, coloredItemData);
			}
			else
			{
				result = GenerateItem(specialItemType);
			}

			return result;
		}

		/// <summary>
		/// The tile is built from the colored item's template, not from itemType, and a fresh Mark
		/// template tile is attached to it.
		/// </summary>
		GameObject GenerateOldMarkedItem(string itemType, ItemData coloredItemData)
		{
			GameObject result = null;
			result = World.CreateObjectFromFile(coloredItemData.TemplateFilename);

			GameObject markTile = World.CreateObjectFromFile("Templates/Tiles/" + "Mark/" + "Mark.tx");
			result.GetComponent<Tile>().Attach(markTile.GetComponent<Attachment>(), false);
			return result;
		}

		/// <summary>
		/// A combined type string is split at "Joker": the text before it becomes the rope
		/// attachment and the text from "Joker" on becomes the main tile. Any other string gets a
		/// plain "RopeItem" attachment around a tile of that type.
		/// </summary>
		GameObject GenerateOldRopeItem(string itemType, SpawningPoint.SpecialItemSettings specialItemSettings = null)
		{
			GameObject result = null;
			GameObject attachmentTile = null;
			if (itemType.StartsWith("RopeItem"))
			{
				int jokerIndex = itemType.IndexOf("Joker");
				string jokerType = itemType.Substring(jokerIndex);

				attachmentTile = GenerateItem(itemType.Remove(jokerIndex));
				result = GenerateItem(jokerType);
			}
			else
			{
				attachmentTile = GenerateItem("RopeItem");
				result = GenerateItem(itemType);
			}

			RopeItem ropeItem;

			// The rope only attaches if the attachment tile really carries a RopeItem, and it is
			// given its parent tile before being attached.
			if ((ropeItem = attachmentTile.GetComponent<Attachment>() as RopeItem) != null)
			{
				ropeItem.ParentTileGameObject = result;
				result.GetComponent<Tile>().Attach(ropeItem, false);
			}

			// Only the dynamic path passes settings, so only it randomizes the rope tile's health
			// and adds an optional extra attachment to the main tile.
			if (specialItemSettings != null)
			{
				// Setting CurrentHealth of the underlying tile.
				Game.Scripts.Destructible.DestructibleItem damageSettings;
				if((damageSettings = attachmentTile.GetComponent<Game.Scripts.Destructible.DestructibleItem>()) != null)
				{
					damageSettings.CurrentHealth = specialItemSettings.GetRandomHP();
				}

				if (!string.IsNullOrEmpty(specialItemSettings.AttachmentItem))
				{
					GameObject attachedItem = GenerateItem(specialItemSettings.AttachmentItem);
					result.GetComponent<Tile>().Attach(attachedItem.GetComponent<Attachment>(), false);
				}
			}

			return result;
		}

		GameObject GenerateDynamicItem(SpawningPoint.SpecialItemSettings specialItem)
		{
			GameObject result = null;

			if (specialItem.SpecialItemType.StartsWith("RopeItem"))
			{
				result = GenerateOldRopeItem(specialItem.ContainedSpecialItem, specialItem);
			}
			else
			{
				result = GenerateContainerItem(specialItem);
			}

			return result;
		}

		/// <summary>
		/// The container tile comes from SpecialItemType and gets randomized health. Its attachment
		/// and contained items are then looked up by id in the item table.
		/// </summary>
		GameObject GenerateContainerItem(SpawningPoint.SpecialItemSettings specialItem)
		{
			GameObject internalContainerTile = GenerateItem(specialItem.SpecialItemType);

			Game.Scripts.Destructible.DestructibleItem damageSettings;
			if ((damageSettings = internalContainerTile.GetComponent<Game.Scripts.Destructible.DestructibleItem>()) != null)
			{
				damageSettings.CurrentHealth = specialItem.GetRandomHP();
			}

			// A null AttachmentItem is looked up as an empty string, and an id that is not found
			// leaves attachmentItem null, so no attachment is added.
			itemDataTable.Items.TryGetValue(specialItem.AttachmentItem ?? string.Empty, out var attachmentItem);

			var containerSettings = internalContainerTile.GetComponent<Container>();

			if (attachmentItem != null)
			{
				containerSettings.AddAttachmentItem(attachmentItem);
			}

			itemDataTable.Items.TryGetValue(specialItem.ContainedSpecialItem, out var containedItem);
			containerSettings.AddContainedItem(containedItem);

			return internalContainerTile;
		}

		/// <summary>
		/// Joker types get their data from JokerDataFactory and all others from the item table;
		/// when no ItemData is found, null is returned and nothing is created.
		/// </summary>
		GameObject GenerateItem(string itemType)
		{
			ItemData itemData = null;

			if (itemType.StartsWith("Joker"))
			{
				itemData = JokerDataFactory.GetJokerData(itemType);
			}
			else
			{
				itemData = itemDataTable.ResolveToItemData(itemType);
			}

			GameObject result = null;

			if (itemData != null)
			{
				result = World.CreateObjectFromFile(itemData.TemplateFilename);
				result.MakeNameUnique();
			}

			return result;
		}
	}
}
