/*
 * Turns a tile into a nested container that, when collected, releases a set number of another
 * item. RussianDoll works out its item data and collect value in OnStart, reports that value
 * through the EventManager, and withdraws it again in OnStopPowerup. When its tile is collected,
 * it passes the work to a RussianDollSpawner. The spawner flies new items onto random replaceable
 * tiles as one powerup cluster and queues any it could not place with the CollectibleSpawnHandler.
 */
using Game.DataTables;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts
{
	public class RussianDoll : Powerup, ICollectable, IReleaseable, IFastAccess
	{
		#region Fields
		private Level level;
		private Tile tile;
		private ItemData itemToSpawnData;
		private int numOfSpawn = 2;
		private RussianDollSpawner spawner;
		#endregion

		#region Public fields
		public bool ForceReleaseContentEnabled { get; set; } = false;
		public string TileTagToSpawn { get; set; }
		public float FlyerSpeed { get; set; } = 500.0f;
		public Ixtarex.Engine.Time WaitBeforeFly { get; set; } = Ixtarex.Engine.Time.FromSeconds(0.15f);
		/// <summary>
		/// Setting this recalculates CollectValue, but the spawner keeps the count it was given in
		/// OnStart.
		/// </summary>
		public int NumOfSpawn
		{
			get => numOfSpawn;
			set
			{
				numOfSpawn = value;
				CalculateCollectValue();
			}
		}
		public int CollectValue { get; private set; }
		public string Tag { get; private set; } = "";
		#endregion

		private ItemDataTable ItemDataTable => World.GetGlobalComponent<ItemDataTable>();

		/// <summary>
		/// Falls back to fetching the Tile component when no tile is cached, which is the case
		/// during OnCreate because the field is first assigned in OnStart.
		/// </summary>
		private string TileTagName
		{
			get
			{
				var tag = tile?.Tag;
				if (tag == null)
				{
					tile = GetComponent<Tile>();
					tag = tile.Tag;
				}

				return tag;
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Names the innermost item of the doll chain that starts at this tile's own tag, so
			// nested dolls report under the tag of what finally comes out.
			Tag = RussianDollUtils.FindLastRussianDollTagName(ItemDataTable, TileTagName);
		}
		public override void OnStart()
		{
			base.OnStart();
			level = World.GetGlobalComponent<Level>();
			tile = GetComponent<Tile>();
			tile.OnBeingCollected += TileBeingCollected;

			InitializeItemToSpawnData();
			CalculateCollectValue();
			// The same amount is subtracted in OnStopPowerup, so if CollectValue changes in
			// between, the two updates for Tag no longer cancel.
			World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(Tag, CollectValue);
	
			spawner = new RussianDollSpawner
			{
				FlyerStartPoints = new[] { GameObject },
				NumOfSpawn = NumOfSpawn,
				ItemToSpawnData = itemToSpawnData,
				WaitBeforeFly = WaitBeforeFly,
				FlyerSpeed = FlyerSpeed
			};
		}
		protected override void OnStopPowerup()
		{
			tile.OnBeingCollected -= TileBeingCollected;
			tile = null;
			World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(Tag, -CollectValue);
		}

		private void InitializeItemToSpawnData()
		{
			var dataTable = World.GetGlobalComponent<ItemDataTable>();
			dataTable.Items.TryGetValue(TileTagToSpawn, out itemToSpawnData);
		}
		private void CalculateCollectValue()
		{
			// If ItemDataTable is null here, the value is being changed before Start
			if (ItemDataTable == null) return;

			var recursiveValue = RussianDollUtils.CalculateRussianDollTotal(ItemDataTable, TileTagToSpawn);

			// Example: NumOfSpawn 2 and a TileTagToSpawn whose template is a doll spawning 3 plain
			// items gives a recursive value of 3 and a CollectValue of 6, while a plain item gives
			// 1 and so 2. The zero branch is reached only when some doll in the chain has
			// NumOfSpawn 0.
			CollectValue = (recursiveValue == 0) ? NumOfSpawn : NumOfSpawn * recursiveValue;
		}
		private void TileBeingCollected(Tile tile)
		{
			spawner.SpawnContent();
		}
		public Tile ReleaseContent()
		{
			// Queues all NumOfSpawn items with the spawn handler instead of flying them onto board
			// tiles, and returns no tile.
			spawner.AddToSpawnQueue(NumOfSpawn);
			return null;
		}
		public override IEnumerable<Tile> GetAffectedTiles() => Enumerable.Empty<Tile>();
	}

	/// <summary>
	/// Reads Level, StagedLevel and CollectibleSpawnHandler from the world on every access, and
	/// only uses the settings the caller copied into it.
	/// </summary>
	public class RussianDollSpawner
	{
		#region Public fields
		public int NumOfSpawn { get; set; }
		public ItemData ItemToSpawnData { get; set; }
		public GameObject[] FlyerStartPoints { get; set; }
		public Ixtarex.Engine.Time WaitBeforeFly { get; set; }
		public float FlyerSpeed { get; set; }
		#endregion

		private Level Level => World.GetGlobalComponent<Level>();
		private StagedLevel StagedLevel => World.GetGlobalComponent<StagedLevel>();
		private CollectibleSpawnHandler CollectibleSpawnHandler => World.GetGlobalComponent<CollectibleSpawnHandler>();
		private World World => GameApplication.Instance.World;

		public void SpawnContent()
		{
			// While the staged level is in transition no tiles are replaced, so every item goes to
			// the spawn queue instead.
			var tilesToReplace = StagedLevel.IsInTransition
				? new List<Tile>()
				: Level.GetRandomReplaceableTiles(NumOfSpawn);

			var cluster = CreateReplaceCluster(tilesToReplace);

			// Example: NumOfSpawn 3 with 1 tile returned gives 1 flyer and 2 queued items, and a
			// count of zero or less queues nothing.
			var missingCount = NumOfSpawn - tilesToReplace.Count;
			AddToSpawnQueue(missingCount);
			Level.CollectCluster(cluster);
		}
		public void AddToSpawnQueue(int count)
		{
			for (int i = 0; i < count; i++)
			{
				CollectibleSpawnHandler.AddToSpawnQueue(ItemToSpawnData);
			}
		}
		private Cluster CreateReplaceCluster(List<Tile> tilesToReplace)
		{
			var cluster = new Cluster(Ixtarex.Engine.Time.Zero, ClusterProviderType.Powerup, null);

			for (int i = 0; i < tilesToReplace.Count; i++)
			{
				var tileToSpawn = tilesToReplace[i];
				// Start points are reused round-robin, so with the single point RussianDoll
				// supplies, every flyer starts from the doll. The array must not be empty when any
				// tile is to be replaced.
				var flyerStartPoint = FlyerStartPoints[i % FlyerStartPoints.Length];
				var flyer = Level.CreateFlyerTo(
					flyerStartPoint,
					tileToSpawn,
					ItemToSpawnData,
					WaitBeforeFly,
					FlyerSpeed
				);
				cluster.AddElement(flyer);
			}
			return cluster;
		}
	}
}
