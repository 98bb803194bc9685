/*
 * Replaces a chosen set of replaceable tiles with templates listed in the skill data. OnSkillStart
 * caches the box colliders of the level's skill blocker areas. PrepareSkill then picks up to
 * SpawnCount candidates, preferring those outside those areas, and keeps them in affectedTiles. A
 * tile's position in that list picks its replacement template, and every affected tile ends by
 * being replaced. SetData must supply the data before PrepareSkill runs, since picking reads
 * SpawnCount from it, and OnSkillStop empties both lists.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.DataTables.Skills;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Scripts.TapLogic;
using Game.Utils;
using Game.Utils.Collider;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Generate Tile")]
    public class GenerateTileSkill : CharacterSkill
    {
        const string kGenerateTileSkillCategory = "GenerateTile";
        
        private GenerateTileSkillData skillData = null;
        private readonly List<BoxCollider2D> skillBlockerAreas = new List<BoxCollider2D>();
        private readonly List<Tile> affectedTiles = new List<Tile>();

        [ComponentData, Category(kGenerateTileSkillCategory)]
        public Time TimeOffset { get; set; } = Time.Zero;

        protected override bool FreezeBoard => true;

        public override void SetData(SkillData data)
        {
            skillData = (GenerateTileSkillData)data;
        }

        protected override void OnSkillStart()
        {
            var blockerAreas = Level.SkillBlockerAreas.GetComponents<BoxCollider2D>();
            skillBlockerAreas.AddRange(blockerAreas);
        }
        
        protected override void OnSkillStop()
        {
            skillBlockerAreas.Clear();
            affectedTiles.Clear();
        }

        protected override void PrepareSkill()
        {
            base.PrepareSkill();
            affectedTiles.Clear();
            CollectAffectedTiles();
        }

        public override IEnumerable<Tile> GetAffectedTiles()
        {
            return affectedTiles;
        }

        public string GetTemplateName(int index)
        {
            // The modulo makes the template list repeat when there are more tiles than templates:
            // with three templates, index 4 takes template 1.
            var tileIdx = index % skillData.TilesToPlace.Count;
            return skillData.TilesToPlace[tileIdx];
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            return ActionDelayCalculator.CreateFromSkill(this)
                .CalculateActionDelay(tile);
        }

        public override string GetReplaceTilesTo(Tile tile)
        {
            // The tile's index in affectedTiles chooses its template, so the order built in
            // CollectAffectedTiles decides which tile gets which template.
            var index = affectedTiles.FindIndex(x => x == tile);
            return GetTemplateName(index);
        }

        public override EndingAction GetActionOnEnd(Tile tile)
        {
            return EndingAction.Replace;
        }

        protected override IEnumerable<Tile> CollectAvailableTiles()
        {
            return Level.ReplaceableBalls;
        }

        private void CollectAffectedTiles()
        {
            var candidateTiles = CollectAvailableTiles();
            if (candidateTiles.Count() == 0)
                return; //we don't have enough tiles to place (?!)

            // A tile counts as blocked if any blocker area contains its world position. The hash
            // set merges tiles found in several overlapping areas.
            var blockedTiles = skillBlockerAreas.SelectMany(area => candidateTiles.Where(
                    candidateTile => area.Contains(candidateTile.GameObject.WorldPosition.ToVector2()))).ToHashSet();

            // OrderBy on a bool puts false before true, so unblocked tiles come first. Because
            // OrderBy is stable, each group keeps its shuffled order, and blocked tiles are only
            // taken once the unblocked ones run out.
            var sortedLess = candidateTiles.Shuffle().OrderBy(t => blockedTiles.Contains(t));
            affectedTiles.AddRange(sortedLess.Take(skillData.SpawnCount));
        }
    }
}
