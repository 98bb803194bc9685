/*
 * Collects tiles whose tag matches TargetTag as they enter this object's trigger box, and hands
 * each one to the level as its own zero-delay Area cluster. When a matching tile enters, its body
 * becomes kinematic and it joins tilesInArea. Each update removes tiles that are inactive or
 * already being collected, then either finishes the rest at once or first smooth-damps them toward
 * the area's vertical center when MoveToVerticalCenter is set. OnCreate subscribes to the trigger
 * event and caches the Level, and OnDestroy unsubscribes, so OnCreate must run before any tile can
 * be finished.
 */
using Ixtarex.Engine;
using Game.DataTables;
using Game.Scripts.TapLogic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Util;

namespace Game.Scripts
{
	public abstract class AreaBase : ClusterProviderBase
	{
		private List<Tile> tilesInArea = new List<Tile>();

		public bool MoveToVerticalCenter { get; set; } = false;

		[VisibleIf(nameof(MoveToVerticalCenter))]
		public float SmoothTimeInSeconds { get; set; } = 2.5f;
		
		[VisibleIf(nameof(MoveToVerticalCenter))]
		public float MaxSpeed { get; set; } = 25;
		
		[VisibleIf(nameof(MoveToVerticalCenter))]
		public float TriggerDistance { get; set; } = 0.8f;
		
		public override ClusterProviderType ProviderType => ClusterProviderType.Area;
		
		[Category("Config")]
		[Choice(nameof(Tags))]
		public string TargetTag { get; set; }
		private Dictionary<string, string> Tags => World.GetGlobalComponent<ItemDataTable>().TagsDict;

		/// <summary>
		/// Stores, for each tile being centered, the sign of its first vertical offset from the
		/// area; the entry is added on the first centering step and removed when the tile is
		/// finished.
		/// </summary>
		private Dictionary<Tile, int> tilesToCenter = new Dictionary<Tile, int>();

		private Level level;

		public Action<Tile> OnFinishCollection { get; set; }

		protected override void OnCreate()
		{
			var boxCollider = GetComponent<BoxCollider2D>();
			if (boxCollider != null)
			{
				boxCollider.OnTriggerEnter2D += OnTriggerEnter2D;
			}

			level = World.GetGlobalComponent<Level>();
		}

		protected override void OnDestroy()
		{
			var boxCollider = GetComponent<BoxCollider2D>();
			if (boxCollider != null)
			{
				boxCollider.OnTriggerEnter2D -= OnTriggerEnter2D;
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			var tile = collider.GameObject.GetComponent<Tile>();
			if (tile != null && !tile.IsBeingCollected && IsInterestedIn(tile))
			{
				var light2D = tile.GetComponent<RigidBody2D>();
				light2D.BodyType = RigidBodyType2D.Kinematic;
				tilesInArea.Add(tile);
			}
		}

		public bool IsInterestedIn(Tile tile)
		{
			return tile.Tag == TargetTag;
		}

		public override IEnumerable<Tile> GetAffectedTiles()
		{
			// The same list instance is returned after pruning, so callers see later additions and
			// removals.
			tilesInArea.RemoveAll(tile => tile.IsBeingCollected || !tile.Active);
			return tilesInArea;
		}

		/// <summary>
		/// Area clusters carry no per-tile delay.
		/// </summary>
		public override Time CalcDelay(Tile tile, int affectedTilesCount) => Time.Zero;

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (tilesInArea.Count > 0)
			{
				BoxCollider2D collider = GetComponent<BoxCollider2D>();
				// Pruning before the loop keeps tiles that were deactivated or are already being
				// collected from being moved or finished again.
				tilesInArea.RemoveAll(tile => tile.IsBeingCollected || !tile.Active);
				tilesInArea.ForEach(tile =>
				{
					if (MoveToVerticalCenter)
						HandleMoveVerticalCenter(tile, collider);
					else
						FinishCollection(tile);
				});
			}
		}

		/// <summary>
		/// Centering ends once the tile is within TriggerDistance of the center or has crossed it.
		/// For example, a tile that starts 2.0 above the center is stored with sign +1 and keeps
		/// moving while its offset is above 0.8. At 0.7 it is finished, and a step that overshoots
		/// to -1.0 also finishes it because the sign no longer matches.
		/// </summary>
		private void HandleMoveVerticalCenter(Tile tile, BoxCollider2D collider)
		{
			var distance = tile.GameObject.WorldPosition.Y - collider.GameObject.WorldPosition.Y;
			int sign,tileSign;
			if (!tilesToCenter.TryGetValue(tile, out sign))
			{
				// The tile's RigidBody is disabled only once, on the first step, which is also
				// when its starting sign is recorded.
				tile.RigidBody.Enabled = false;
				tileSign = tilesToCenter[tile] = Math.Sign(distance);
			}
			else
			{
				tileSign = tilesToCenter[tile];
			}
			
			if (GameMath.Abs(distance) > TriggerDistance &&
			    Math.Sign(distance) == tileSign)
				MoveTileToVerticalCenter(tile, collider, distance);
			else
			{
				tilesToCenter.Remove(tile);
				FinishCollection(tile);
			}
		}
		
		/// <summary>
		/// The callback fires before the tile is wrapped in an Area cluster, whose end action comes
		/// from GetActionOnEnd, and passed to the cached level.
		/// </summary>
		private void FinishCollection(Tile tile)
		{
			OnFinishCollection?.Invoke(tile);

			var cluster = new Cluster(Time.Zero, ClusterProviderType.Area);
			cluster.AddElement(new ClusterElement {Tile = tile, ActionOnEnd = GetActionOnEnd(tile)});
			level.CollectCluster(cluster, false);
		}
		
		private void MoveTileToVerticalCenter(Tile tile, BoxCollider2D collider, float distance)
		{
			var rigidBody = tile.GetComponent<RigidBody2D>();
			// SmoothDamp updates currentVelocity by ref, and writing it back to the body's Y
			// velocity carries it into the next frame's call.
			var currentVelocity = rigidBody.LinearVelocity.Y;
			var newYPosition = GameMath.SmoothDamp(
				tile.GameObject.WorldPosition.Y,
				collider.GameObject.WorldPosition.Y,
				ref currentVelocity,
				Time.FromSeconds(SmoothTimeInSeconds),
				World.DeltaTime,maxSpeed: MaxSpeed);
			
			rigidBody.SetPosition(new Vector2(tile.GameObject.WorldPosition.X, newYPosition));
			rigidBody.LinearVelocity = new Vector2(rigidBody.LinearVelocity.X, currentVelocity);
		}
		
	}
}
