/*
 * Rearranges tiles instead of removing them. Starting the skill binds the configured shuffle
 * method and animator, and wires the optional area to this class's tile collection and scoring.
 * Preparing either enables that area, whose readiness event calls Prepared, or calls Prepared at
 * once when there is no area. PerformSkill asks the method for changes over the chosen cluster and
 * hands them to the animator. There is no delay, and nothing is collected at the end.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.DataTables.Skills;
using Game.Scripts.Conditions;
using Game.Scripts.Shuffling;
using Game.Scripts.Shuffling.ShuffleMethods;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.CharacterSkills
{
	public class ShuffleSkill
		: CharacterSkill
		, IAreaSkill
	{
		private ShuffleSkillData skillData = null;
		private IShuffleMethod shuffleMethod;
		private IShuffleAnimator shuffleAnimator;


		private const string kShuffleCategory = "Shuffle";
		[Category(kShuffleCategory)]
		public AreaOfEffect AreaOfEffect { get; set; }

		[Category(kShuffleCategory)]
		public Ixtarex.Engine.Component ShuffleMethod { get; set; }

		[Category(kShuffleCategory)]
		public Ixtarex.Engine.Component ShuffleAnimator { get; set; }

		protected override bool FreezeBoard => false;

		public override void SetData(SkillData data) => skillData = (ShuffleSkillData) data;

		protected override void OnSkillStart()
		{
			// These casts throw if the assigned components do not implement the shuffle
			// interfaces.
			shuffleMethod = (IShuffleMethod) ShuffleMethod;
			shuffleAnimator = (IShuffleAnimator) ShuffleAnimator;

			if (AreaOfEffect != null)
			{
				AreaOfEffect.SetCollectTilesFunction(CollectAvailableTiles);
				AreaOfEffect.SetScoringFunction(CalculatePlacementScore);
				// The area stays disabled until PrepareSkill turns it on, so scoring does not run
				// before the skill is prepared.
				AreaOfEffect.Enabled = false;
				AreaOfEffect.OnReady += Prepared;
			}
		}

		protected override void OnSkillStop()
		{
			if (AreaOfEffect != null)
			{
				// Unsubscribing on stop keeps repeated starts from adding Prepared to OnReady more
				// than once.
				AreaOfEffect.OnReady -= Prepared;
			}
		}

		protected override void PrepareSkill()
		{
			if (AreaOfEffect != null)
			{
				AreaOfEffect.Enabled = true;
			}
			else
			{
				// Without an area nothing would raise OnReady, so preparation is finished here
				// directly.
				Prepared();
			}
		}

		public override Time CalcDelay(Tile tile, int affectedTilesCount) => Time.Zero;

		public override EndingAction GetActionOnEnd(Tile tile) => EndingAction.None;

		public override IEnumerable<Tile> GetAffectedTiles()
		{
			// With no area, or an area that has no affected tiles yet, every shuffleable available
			// tile is reported instead.
			var targetTiles = AreaOfEffect?.AffectedTiles;
			return targetTiles ?? Level.AvailableTiles.Where(tile => tile.Shuffleable);
		}

		protected override void PerformSkill(Cluster cluster)
		{
			// The cluster's first tile is passed as the reference point for the shuffle.
			var changes = shuffleMethod.CollectChanges(cluster.TilesInCluster, cluster.FirstTile);
			shuffleAnimator.Shuffle(changes, null);
		}

		/// <summary>
		/// Candidates come from the level's balls available for skills, not from all available
		/// tiles.
		/// </summary>
		protected override IEnumerable<Tile> CollectAvailableTiles() =>
			Level.AvailableBallsForSkill.Where(tile => tile.Shuffleable);

		private float CalculatePlacementScore(Cluster tiles)
		{
			int differentElementsCount = tiles.TilesInCluster.Select(t => t.Tag).Distinct().Count();
			int totalItemCount = tiles.Count();
			int objectiveItemCount =
				tiles.TilesInCluster.Select(t => t.Tag).Count(IsObjectiveRequiredTile);
			// The score favours clusters that mix more tags. For example, four tiles with three
			// distinct tags, one of them an objective tile, give (4 + 1) * 3 = 15. This becomes 30
			// when the first tile lies between a goal area and a needed objective tile.
			float placementScore = (totalItemCount + objectiveItemCount) * differentElementsCount;
			if (skillData.GoalAreaObjectiveMultiplier)
			{
				float goalAreaMultiplier = IsBetweenGoalAndObjective(tiles.FirstTile)
					? 2f
					: 1f;
				placementScore *= goalAreaMultiplier;
			}

			return placementScore;
		}

		private bool IsBetweenGoalAndObjective(Tile tile)
		{
			var conditions = ActiveConditions.OfType<TileCollectionCondition>().ToList();
			var goalAreaComponents = World.EnumerateActiveComponents<GoalArea>().ToList();
			foreach (var goalArea in goalAreaComponents)
			{
				var availableGoalAreaObjectiveTiles = Level.AvailableTiles
					.Where(t => goalArea.TargetTag == t.Tag)
					.Where(t => conditions.Any(c => c.RemainingNumberOfTilesNeeded(t.Tag, false) > 0))
					.ToList();

				foreach (var goalAreaObjectiveTile in availableGoalAreaObjectiveTiles)
				{
					bool isBetweenGoalAndObjective =
						TargetSeeker.IsBetweenGoalAndObjective(goalArea, goalAreaObjectiveTile, tile);
					if (isBetweenGoalAndObjective) return true;
				}
			}

			return false;
		}

		private bool IsObjectiveRequiredTile(string tag) =>
			ActiveConditions
				.OfType<TileCollectionCondition>().Any(tc => tc.TileTypeToCollect == tag);
	}
}
