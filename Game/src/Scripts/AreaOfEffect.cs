/*
 * Spawns a pool of trigger areas from a template, then, once activated, runs a small state
 * machine. OnUpdate optionally moves the areas onto chosen tiles. OnPostUpdate hands the areas,
 * the tile collector and the scoring function to an AreaEvaluationSelector, stores the chosen
 * areas and their tile clusters, raises OnReady and disables itself. Until SetCollectTilesFunction
 * and SetScoringFunction are called, no tiles are collected and every cluster scores zero. When
 * positions are not randomized, the areas are recentred on the level's safe area after each stage
 * transition.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts
{
	[Component( "Scripts/Area of Effect" )]
	public class AreaOfEffect : Component
	{
		#region Main
		public enum AreaOfEffectState
		{
			Idle,
			Position,
			PickTiles,
			Ready
		}

		private const string kConfigCategory = "Config";

		// Config params
		[Category( kConfigCategory )] public string AreaTemplateName { get; set; }

		[Category( kConfigCategory )] public bool RandomizePosition { get; set; } = true;
		[Category( kConfigCategory )] public bool RandomizePositionX { get; set; } = true;
		[Category( kConfigCategory )] public bool RandomizePositionY { get; set; } = true;
		/// <summary>
		/// Number of areas the selector should pick, as opposed to the number of candidate
		/// positions tried below.
		/// </summary>
		[Category( kConfigCategory ), VisibleIf( "RandomizePosition" )] public int NumberOfAreas { get; set; } = 3;
		[Category( kConfigCategory ), VisibleIf( "RandomizePosition" )] public int NumberOfPositionsToTry { get; set; } = 10;
		[Category( kConfigCategory ), VisibleIf( "RandomizePosition" )] public bool ObjectiveTileApproach { get; set; } = false;

		[Category( kConfigCategory )] public bool DiscardAreasAround { get; set; } = false;
		[Category( kConfigCategory ), VisibleIf( nameof( DiscardAreasAround ) )] public float DiscardAreaDistance { get; set; } = 0f;

		// Return values.
		public AreaOfEffectState State { get; private set; } = AreaOfEffectState.Idle;

		/// <summary>
		/// Holds one cluster per selected area, in the same order as SelectedAreas.
		/// </summary>
		public IReadOnlyList<Cluster> AffectedTilesInClusters { get; private set; } = new List<Cluster>();

		/// <summary>
		/// Builds a new flattened list on every get, so a tile that lies in two clusters appears
		/// twice.
		/// </summary>
		public IReadOnlyList<Tile> AffectedTiles
		{
			get { return AffectedTilesInClusters.SelectMany( cluster => cluster.TilesInCluster ).ToList(); }
		}

		public IReadOnlyList<GameObject> SelectedAreas { get; private set; } = new List<GameObject>();

		// Cached variables
		private Level level = null;

		// Logic variables
		private readonly List<GameObject> areas = new List<GameObject>();

		private Func<Cluster, float> scoringFunction = NoScoring;
		private Func<IEnumerable<Tile>> collectAvailableTilesFunction = NoTiles;
		public AreaEvaluationSelector AreaEvaluationSelector { get; set; }
		// Events
		public event Action OnReady;

		// Component methods
		public override void OnStart()
		{
			level = World.GetGlobalComponent<Level>();
			// The pool holds enough template instances to cover both counts. For example, 10
			// positions to try and 3 areas create 10 instances, while a non-random setup creates
			// only one.
			int areasToCreate = RandomizePosition ? GameMath.Max( NumberOfPositionsToTry, NumberOfAreas ) : 1;
			foreach ( int _ in Enumerable.Range( 0, areasToCreate ) )
			{
				var createdAreaset = GameObject.AddGameObjectFromFile( AreaTemplateName );

				// One template instance may hold several rigid bodies, and each body's game object
				// counts as one area; the Contains check keeps the list free of duplicates.
				var areaList = createdAreaset.AllComponents.OfType<RigidBody2D>()
					.Select( rigidBody => rigidBody.GameObject );
				foreach ( var area in areaList )
				{
					if ( !areas.Contains( area ) )
					{
						areas.Add( area );
					}
				}
			}

			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
			// A selector assigned from outside is kept; one is added only when none is set.
			if( AreaEvaluationSelector == null )
			{
				AreaEvaluationSelector = GameObject.AddComponent<AreaEvaluationSelector>();
			}
		}

		public override void OnStop()
		{
			areas.Clear();
			this.World.GetGlobalComponent<EventManager>().OnStageTransitionFinished -=
				OnStageTransitionFinished;
		}

		public override void OnUpdate()
		{
			// Setup state
			if ( State == AreaOfEffectState.Position )
			{
				if ( RandomizePosition )
				{
					// Areas are moved before the PickTiles state is entered, so tile picking works
					// on the new positions.
					RandomizeAreaPositions();
				}

				State = AreaOfEffectState.PickTiles;
			}
		}

		public override void OnPostUpdate()
		{
			// Setup state
			if ( State == AreaOfEffectState.PickTiles )
			{
				AffectedTilesInClusters = PickTargetTiles();
				State = AreaOfEffectState.Ready;
				OnReady?.Invoke();

				// Disabling stops further update calls once the result is published.
				Enabled = false;
			}
		}

		public override void OnActivate()
		{
			// Without randomization the Position step is skipped and tiles are picked straight
			// away.
			State = RandomizePosition ? AreaOfEffectState.Position : AreaOfEffectState.PickTiles;
		}

		public void SetScoringFunction( Func<Cluster, float> scoringFunction )
		{
			this.scoringFunction = scoringFunction;
		}

		public void SetCollectTilesFunction( Func<IEnumerable<Tile>> collectAvailableTilesFunction )
		{
			this.collectAvailableTilesFunction = collectAvailableTilesFunction;
		}

		public Vector3 GetFirstAreaPosition()
		{
			return SelectedAreas.First().WorldPosition;
		}

		public AxisBox2 GetFirstAreaBounding()
		{
			return GetAreaBounding( SelectedAreas.First() );
		}

		public AxisBox2 GetAreaBounding(GameObject area)
		{
			// Single throws unless the area has exactly one trigger collider.
			var collider = area.GetComponents<Collider2D>().Where( c => c.IsTrigger ).Single();

			IEnumerable<Vector2> EnumerateVertices()
			{
				for ( int shapeIndex = 0, shapeCount = collider.GetShapeCount();
					shapeIndex < shapeCount;
					++shapeIndex )
				{
					for ( int vertexIndex = 0, vertexCount = collider.GetShapeVertexCount( shapeIndex );
						vertexIndex < vertexCount;
						++vertexIndex )
					{
						yield return collider.GetShapeVertex( shapeIndex, vertexIndex );
					}
				}
			}

			// The box is built from the collider's shape vertices and then shifted by the
			// collider's world position.
			var bounds = AxisBox2.FromPoints( EnumerateVertices() )
				.Translate( new Vector2( collider.GameObject.WorldPosition ) );

			return bounds;
		}

		public GameObject GetAreaOfTile( Tile tile )
		{
			// With one area or fewer, the first selected area is returned without a containment
			// test. Otherwise First throws if no selected area contains the tile.
			return NumberOfAreas <= 1
				? SelectedAreas.First()
				: SelectedAreas.First( ( area ) => IsTileInArea( tile, area ) );
		}

		private bool IsTileInArea( Tile tile, GameObject area )
		{
			var containedTiles = PhysicsUtils.CollidedTiles( area.GetComponent<Collider2D>() );
			return containedTiles.Contains( tile );
		}

		private void OnStageTransitionFinished( Stage stage )
		{
			if ( !RandomizePosition )
			{
				foreach ( GameObject area in areas )
				{
					RigidBody2D rigidBody = area.GetComponent<RigidBody2D>();
					// Every pooled area is centred on the safe area, enabled or not.
					rigidBody.SetPosition( new Vector2( level.SafeArea.Center ) );
				}
			}
		}

		private List<Cluster> PickTargetTiles()
		{		
			UpdateAreaEvaluationSelector();
			var selectedEvaluations = AreaEvaluationSelector.SelectAreas();
			// The areas and the clusters come from the same evaluations, so index i in both lists
			// describes the same area.
			SelectedAreas = selectedEvaluations.Select( x => x.Area ).ToList();
			return selectedEvaluations.Select( x => x.AffectedTiles ).ToList();
		}
		
		private void UpdateAreaEvaluationSelector()
		{
			var areaEvaluationData = new AreaEvaluationSelectorData
			{
				Areas = this.areas,
				NumberOfAreas = this.NumberOfAreas,
				DiscardAreasAround = this.DiscardAreasAround,
				DiscardAreaDistance = this.DiscardAreaDistance,
				CollectAvailableTilesFunction = collectAvailableTilesFunction,
				ScoringFunction = scoringFunction,
			};
			AreaEvaluationSelector.Data = areaEvaluationData;
		}

		private void RandomizeAreaPositions()
		{
			IEnumerable<Tile> targetTiles = GetTargetTiles();
			// Only as many areas as target tiles are used. For example, 10 pooled areas and 4
			// tiles enable and place the first 4 areas and disable the other 6.
			IEnumerable<GameObject> usedAreas = areas.Take( targetTiles.Count() );
			IEnumerable<GameObject> unusedAreas = areas.Except(usedAreas);

			usedAreas.ForEach( area => area.Enabled = true );
			unusedAreas.ForEach( area => area.Enabled = false );
			
			foreach( var (area, tile) in usedAreas.Zip(targetTiles) )
			{
				Vector2 tilePosition = new Vector2( tile.GameObject.WorldPosition );
				Vector3 areaPosition = area.WorldPosition;

				// Each axis either snaps to the tile or keeps the area's current coordinate,
				// depending on its flag.
				var position = new Vector2
				{
					X = RandomizePositionX ? tilePosition.X : areaPosition.X, 
					Y = RandomizePositionY ? tilePosition.Y : areaPosition.Y
				};

				RigidBody2D rigidBody2D = area.GetComponent<RigidBody2D>();
				rigidBody2D.SetPosition( position );
			}
		}
		
		private IEnumerable<Tile> GetTargetTiles()
		{
			var availableTiles = collectAvailableTilesFunction.Invoke();
			if( ObjectiveTileApproach )
			{
				// Collects the tile-collection conditions that are still unfulfilled, from both
				// the victory condition and the board conditions currently on stage.
				var conditions = GameObject.World.GetGlobalComponent<GameLogic>().VictoryCondition.Conditions
					.Concat( level.BoardTileConditions.Where( tc => tc.IsOnStage ) )
					.Where( c => !c.Fulfilled )
					.OfType<TileCollectionCondition>()
					.ToList();

				// A tile counts as an objective tile if any open condition still needs tiles of
				// its tag.
				var targetableTiles = availableTiles
					.Where( tile => conditions.Any( 
						condition => condition.RemainingNumberOfTilesNeeded( tile.Tag ) > 0 ) )
					.ToList();

				// At most half the pool goes to objective tiles. With 10 areas, 7 targetable tiles
				// give 5 objective and 5 random tiles; 3 targetable tiles give 3 and 7.
				int numTargetableTiles =
					targetableTiles.Count() > areas.Count / 2 ? areas.Count / 2 : targetableTiles.Count();
				int numRandomTiles = areas.Count - numTargetableTiles;

				var selectableTags = targetableTiles.Select( tile => tile.Tag ).Distinct().ToList();
				var selectedTags = new List<string>();
				var selectedTargetTiles = new List<Tile>();
				for( int i = 0; i < numTargetableTiles; i++ )
				{
					// Each round picks a tag not yet used, which spreads objective tiles across
					// tags. The first round, and every round after all tags are used, takes any
					// targetable tile instead. With tags A and B: round one might take an A tile,
					// round two must take B, and round three takes any tile.
					if( selectedTags.Count == 0 || selectableTags.Except( selectedTags ).Count() == 0 )
					{
						var selectedTile = targetableTiles.RandomElement();
						if( !selectedTags.Contains( selectedTile.Tag ) )
						{
							selectedTags.Add( selectedTile.Tag );
						}

						selectedTargetTiles.Add( selectedTile );
						// Removing the tile keeps it from being picked twice.
						targetableTiles.Remove( selectedTile );
					}
					else
					{
						var selectedTag = selectableTags.Except( selectedTags ).RandomElement();
						selectedTags.Add( selectedTag );

						var selectedTile = targetableTiles.FindAll( tile => tile.Tag == selectedTag ).RandomElement();
						selectedTargetTiles.Add( selectedTile );
						targetableTiles.Remove( selectedTile );
					}
				}

				var availableRandomTiles = availableTiles.Except( selectedTargetTiles );

				var selectedRandomTiles = availableRandomTiles.Shuffle().Take( numRandomTiles );

				// The random tiles already exclude the objective ones, and Union drops any
				// remaining duplicates.
				return selectedTargetTiles.Union( selectedRandomTiles );
			}

			// Without the objective approach, up to one random tile is taken per pooled area.
			return availableTiles.Shuffle().Take( areas.Count );
		}
		
		#endregion

		#region Defaults
		
		private static float NoScoring( Cluster cluster )
		{
			return 0.0f;
		}

		private static IEnumerable<Tile> NoTiles()
		{
			return Enumerable.Empty<Tile>();
		}
		#endregion
	}

}
