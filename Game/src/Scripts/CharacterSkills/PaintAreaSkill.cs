/*
 * Paints a cluster chosen by an AreaOfEffect component with the tag that PaintSkill picks.
 * OnSkillStart gives the area its tile source and scoring function, and keeps it disabled until
 * PreparePaintSkill enables it. That happens after TargetTag is set, so scoring sees the current
 * tag. The area's OnReady event then calls Prepared, and its AffectedTiles become the skill's
 * tiles.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Paint Area")]
    public class PaintAreaSkill : PaintSkill, IAreaSkill
    {
        const string kPaintAreaCategory = "PaintArea";

        [ComponentData, Category(kPaintAreaCategory)]
        public AreaOfEffect AreaOfEffect { get; set; }

        protected override void OnSkillStart()
        {
            AreaOfEffect.SetCollectTilesFunction(CollectAvailableTiles);
            AreaOfEffect.SetScoringFunction(CalculatePlacementScore);
            AreaOfEffect.Enabled = false;
            AreaOfEffect.OnReady += Prepared;
        }

        protected override void OnSkillStop()
        {
            // Undoes the OnSkillStart subscription, so a stopped skill no longer gets Prepared
            // calls from the area.
            AreaOfEffect.OnReady -= Prepared;
        }

        protected override void PreparePaintSkill()
        {
            AreaOfEffect.Enabled = true;
        }

        public override IEnumerable<Tile> GetAffectedTiles()
        {
            return AreaOfEffect.AffectedTiles;
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            return ActionDelayCalculator.CreateFromSkill(this)
                .CalculateActionDelay(tile);
        }

        protected override IEnumerable<Tile> CollectAvailableTiles()
        {
            return Level.AvailableBallsForSkill.Where(t => !t.IsScarce);
        }

        private float CalculatePlacementScore(Cluster tiles)
        {
            var count = tiles.Count();
            var diversity = Diversity(tiles.TilesInCluster);

            var score = PlacementScore(diversity, count);
            return score;
        }

        private int Diversity(IEnumerable<Tile> tiles)
        {
            // Only tiles whose tag differs from TargetTag are counted, so tiles that already have
            // the target tag add nothing.
            var count = tiles.Where(t => t.Tag != TargetTag).Distinct().Count();
            return count;
        }

        private int PlacementScore(int diversity, int tileCount)
        {
            // For example, a cluster of 8 tiles with 5 not of the target tag scores 5 × 8 = 40.
            return diversity * tileCount;
        }
    }
}
