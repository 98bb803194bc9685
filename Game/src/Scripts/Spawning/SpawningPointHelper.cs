/*
 * Static helpers that pick a random tile item from an active global SpawningPoint and instantiate
 * its template. GetSpawnableItemData picks a random qualifying spawner, then a random tile type
 * from it, and resolves that type through ItemDataTable. CreateSpawnableGameObject builds an
 * object from that item. The overload taking a transform also parents the object under the Level
 * and copies position and scale.
 */
using System.Linq;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;

namespace Game.Scripts.Spawning
{
	public static class SpawningPointHelper
	{
		/// <summary>
		/// Both properties look up GameApplication.Instance on every access, so they always reflect
		/// the current world.
		/// </summary>
		private static World World => GameApplication.Instance.World;
		private static ItemDataTable ItemDataTable => GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>();

		public static SpawningPoint GetGlobalSpawner()
		{
			// Returns the first active global spawner, or null if there is none.
			return World.EnumerateActiveComponents<SpawningPoint>().Where(sp => sp.IsGlobalSpawner).FirstOrDefault();
		}

		/// <summary>
		/// Copy GameObject from SpawningPoint transform
		/// </summary>
		public static GameObject CreateSpawnableGameObject(GameObject transform)
		{
			GameObject gameObject = CreateSpawnableGameObject();
			if (gameObject == null) return null;
			gameObject.Parent = World.GetGlobalComponent<Level>().GameObject;
			// WorldPosition is assigned after the new parent is set, so the object ends up at the
			// spawner's world position. LocalScale is copied as a local value.
			gameObject.WorldPosition = transform.WorldPosition;
			gameObject.LocalScale = transform.LocalScale;

			return gameObject;
		}

		public static GameObject CreateSpawnableGameObject()
		{
			ItemData itemData = GetSpawnableItemData();
			if (itemData == null) return null;
			string templateFilename = itemData.TemplateFilename;

			GameObject gameObject = World.CreateObjectFromFile(templateFilename);
			// Gives each spawned copy a distinct name.
			gameObject.MakeNameUnique();

			return gameObject;
		}

		/// <summary>
		/// return null if there's the scene doesn't have any active <see cref="SpawningPoint"/>.
		/// </summary>
		public static ItemData GetSpawnableItemData()
		{
			var spawningPoints = World.EnumerateActiveComponents<SpawningPoint>();
			var spawningPoint = spawningPoints.Where(spawningPoint => spawningPoint.IsGlobalSpawner &&
															 spawningPoint.TileTypesToSpawn.Any())
				.RandomElement();
			// Null when no active global spawner lists a tile type; CreateSpawnableGameObject then
			// returns null.
			if (spawningPoint == null) return null;

			// The filter above guarantees that TileTypesToSpawn is non-empty here.
			string tileItemID = Random.Pick(spawningPoint.TileTypesToSpawn).TileType;
			ItemData itemData = ItemDataTable.ResolveToItemData(tileItemID);
			return itemData;
		}
	}
}
