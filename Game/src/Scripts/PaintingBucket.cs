/*
 * A powerup tile that, when hit, repaints other replaceable balls on the board into the item named
 * by TagToPaint. The hit first reaches OnBeforeHit, which delays tap execution, marks the activity
 * as executing, blocks input and starts a random "destroy" clip. That clip's "start_vfx" event
 * picks the target tiles and sends a trail flyer to each one. When a flyer lands, its target is
 * replaced with a newly generated tile of the painted item. Once the last flyer lands, or at once
 * if there are no targets, OnPaintingEnded spawns the unused paint as new balls around the bucket,
 * removes the bucket tile and releases input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Game.BoardElements;
using Game.Scripts.Destructible;
using Game.Components;
using Game.Scripts.Events;
using Game.Animation.FlyerAnimator;
using Game.DataTables;

namespace Game.Scripts
{
	public class PaintingBucket : Scripts.Powerups.Powerup, IBoardActivity
	{
		/// <summary>
		/// Public so that FindTilesToPaint in other buckets can skip the tiles this bucket has
		/// already claimed.
		/// </summary>
		public List<Tile> PaintableTiles;
		protected EventHandler onExecutingChanged;
		private InputBlockScope inputBlock;
		private ItemData itemToPaint;
		private Level level;
		private Tile tile;
		private DestructibleItem destructible;
		private TapExecutionDelay tapExecutionDelay;

		/// <summary>
		/// Paint not spent on board targets. It starts at NumOfPaint and is reduced by the number
		/// of targets chosen. With 5 paint and 3 targets, 2 new balls are spawned at the end.
		/// </summary>
		private int remainingNumOfPaint;
		/// <summary>
		/// Reset on each hit and raised once per landed flyer; painting ends when it equals
		/// PaintableTiles.Count.
		/// </summary>
		private int replacedBalls;

        /// <summary>
        /// Radius of the ring on which leftover balls are spawned around the bucket.
        /// </summary>
        private const float spawnOffset = 0.01f;

        public EmbeddedAnimatorComponent Animator { get; set; }
		public int NumOfPaint
		{
			get
			{
				// Once OnStopPowerup has cleared tile, the paint count reads as 0.
				if (tile != null)
				{
					return World.GetGlobalComponent<BucketPainter>().GetNumOfPaint(tile.Tag);
				}
				else
				{
					return 0;
				}
			}
		}

		public string TagToPaint { get; set; }
		public string TrailTemplateName { get; set; }
		public string SplashTemplateName { get; set; }

		private InputHandler inputHandler => World.GetGlobalComponent<InputHandler>();

		private bool isExecuting = false;
		public bool IsExecuting
		{
			get => isExecuting;
			set
			{
				// Notifies only on a real change, so OnDestroy setting false after OnPaintingEnded
				// raises no second event.
				if (isExecuting == value)
				{
					return;
				}
				isExecuting = value;
				onExecutingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override void OnStart()
		{
			level = World.GetGlobalComponent<Level>();
			tile = GetComponent<Tile>();
			destructible = tile.GetComponent<DestructibleItem>();
			destructible.OnBeforeHit += OnBeforeHit;
			tapExecutionDelay = tile.GetComponent<TapExecutionDelay>();
			// Must run after tile is set, since it reads NumOfPaint, which needs the tile's tag.
			InitItemToPaint();
			InitAnimator();
		}

		protected override void OnStopPowerup()
		{
			tile = null;
			destructible.OnBeforeHit -= OnBeforeHit;
			Animator.EventHandlers -= Animator_EventHandlers;
		}

		protected override void OnDestroy()
		{
			if (tapExecutionDelay != null)
			{
				tapExecutionDelay.IsDelaying = false;
			}
			IsExecuting = false;
			inputBlock?.Dispose();
		}

		private void OnBeforeHit(DestructibleItem di)
		{
			replacedBalls = 0;
			tapExecutionDelay.IsDelaying = true;
			IsExecuting = true;
			inputBlock = inputHandler.BlockInput("PaintingBucket");
			// Unsubscribes so that a second hit cannot restart the sequence; the destroy clip is
			// set to play once.
			destructible.OnBeforeHit -= OnBeforeHit;
			Animator.Loop = false;
			Animator.CurrentClipName = Animator.ClipNames.Where(cn => cn.StartsWith("destroy")).RandomElement();
		}

		private void Animator_EventHandlers(object sender, AnimatorEventArgs e)
		{
			// Events from the idle clip are ignored; only the destroy clip starts the painting.
			if (e.Name == "start_vfx" && Animator.CurrentClipName.Contains("destroy"))
			{
				var tilePosition = this.tile.GameObject.WorldPosition;
				PaintableTiles = FindTilesToPaint();
				// Targets are flagged as not explodable and not replaceable while their trails are
				// in flight.
				PaintableTiles.ForEach(tile => {
					tile.Explodable = false;
					tile.IsReplaceable = false;
				});
				remainingNumOfPaint -= PaintableTiles.Count;
				if (PaintableTiles.Count == 0)
                {
					OnPaintingEnded();
                }
				foreach (var targetTile in PaintableTiles)
				{
					new FlyerAnimationController() {
						Parameters = new FlyerParameters() {
							FlyerTemplateName = TrailTemplateName,
							StartWorldPosition = tilePosition,
							EndWorldPosition = new Flyer.FlyerPosition(targetTile.GameObject.WorldPosition),
							ApexPositionOffset = Vector3.Zero.WithY(42f),
							OnClipEnd = () => {
								World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(SplashTemplateName, targetTile.GameObject.WorldPosition, null);
								var tempTile = level.TileSpawner.GenerateTileByTemplateOrTableName(itemToPaint.TemplateFilename, false).GetComponent<Tile>();
								level.ReplaceTile(tempTile, targetTile, true, true);
								// The pre-increment lets the last flyer to land, whatever its
								// order, finish the painting.
								if (++replacedBalls == PaintableTiles.Count)
								{
									OnPaintingEnded();
								}
							},
							UseCurve = true
						}
					}.StartFlyerFX();
				}
			}
		}

		private void InitItemToPaint()
		{
			remainingNumOfPaint = NumOfPaint;
			var itemDataTable = World.GetGlobalComponent<Game.DataTables.ItemDataTable>();
			// A matching entry fills itemToPaint, the template used when each flyer lands.
			if (!itemDataTable.Items.TryGetValue(TagToPaint, out itemToPaint))
			{
			}
		}

		private void InitAnimator()
		{
			Animator.CurrentClipName = Animator.ClipNames.Where(cn => cn.StartsWith("idle")).RandomElement();
			Animator.EventHandlers += Animator_EventHandlers;
		}

		private List<Tile> FindTilesToPaint()
		{
			var otherBuckets = level.AllTiles.Where(tile => tile.GetComponent<PaintingBucket>() != null && tile != this.tile);
			// Candidates are replaceable balls that do not already carry the painted tag and are
			// not claimed in another bucket's PaintableTiles.
			var tilesToPaint = level.ReplaceableBalls.Where(pickTile => pickTile.Tag != TagToPaint && !otherBuckets.Any(bucket => bucket.GetComponent<PaintingBucket>()?.PaintableTiles?.Contains(pickTile) == true)).ToList();
			var tilesToPaintFinal = new List<Tile>();
			// Picks min(NumOfPaint, candidates) tiles at random, and Except prevents duplicates.
			// With 4 paint and 2 candidates, both candidates are picked.
			for (int i = 0; i < GameMath.Min(NumOfPaint, tilesToPaint.Count); i++)
            {
				tilesToPaintFinal.Add(Random.Pick(tilesToPaint.Except(tilesToPaintFinal), RandomType.Default));
            }
			return tilesToPaintFinal;
		}

		private List<Tile> SpawnNewBalls(int remainingNumOfPaint)
		{
			var spawnedNewBalls = new List<Tile>();
			// Indices run from 1 to count, so no ball is spawned when count is 0.
			for (var i = 1; i < remainingNumOfPaint + 1; i++)
			{
				spawnedNewBalls.Add(CreateTempTile(i, remainingNumOfPaint));
			}
			return spawnedNewBalls;
		}

		private Tile CreateTempTile(int index, int count)
		{
			// Spaces the balls evenly around the bucket. With a count of 4, index 1 is at a
			// quarter turn and index 4 at a full turn.
			var angle = (index * Angle.Tau / count);
			var offset = spawnOffset * new Vector3(GameMath.Cos(angle), GameMath.Sin(angle), 0);
			var worldPosition = GameObject.WorldPosition + offset;

			var itemDataTable = World.GetGlobalComponent<ItemDataTable>();
			var filename = itemDataTable.GetFileName(TagToPaint);
			var tileObject = World.CreateObjectFromFile(filename, name: null, worldPosition);
			var tile = tileObject.GetComponent<Tile>();
			level.AddTile(tile);

			return tile;
		}

		private void OnPaintingEnded()
		{
			SpawnNewBalls(remainingNumOfPaint);
			tapExecutionDelay.IsDelaying = false;
			// tile is null if OnStopPowerup has already run.
			if (tile != null)
			{
				level.RemoveTile(tile);
			}
			IsExecuting = false;
			inputBlock?.Dispose();
		}

		public override IEnumerable<Tile> GetAffectedTiles() => Enumerable.Empty<Tile>();

        /// <summary>
        /// Routes subscriptions to the protected field that IsExecuting raises.
        /// </summary>
        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add
            {
				onExecutingChanged += value;
			}

            remove
            {
				onExecutingChanged -= value;
			}
        }
    }
}
