/*
 * Picks single target tiles with a priority seeker instead of an area. On each preparation the
 * affected list is rebuilt: seeking starts from the skill's game object, explodable and
 * unprotected tiles are kept, and up to TargetCount highest-priority picks are added. The affected
 * tiles are collected at the end, each with its own delay, and the board is not frozen.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables.Skills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Logs;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Seeker")]
    public class SeekerSkill : CharacterSkill
    {
        /// <summary>
        /// The seeker is created once and reused for every preparation.
        /// </summary>
        private TargetSeeker targetSeeker = new TargetSeeker(true);

        protected SeekerSkillData skillData = null;
        protected readonly List<Tile> affectedTiles = new List<Tile>();

        protected override bool FreezeBoard => false;

        public override void SetData(SkillData data) => skillData = (SeekerSkillData) data;

        protected override void OnSkillStop()
        {
            // Clearing on stop keeps the previous run's targets from being reported as affected.
            affectedTiles.Clear();
        }

        protected override void PrepareSkill()
        {
            base.PrepareSkill();

            // Cleared before seeking so targets never carry over between preparations. With a zero
            // or negative TargetCount the list stays empty.
            affectedTiles.Clear();

            if (skillData.TargetCount > 0)
            {
                StartSeek();

                CollectAffectedTiles();
            }
        }

        public override IEnumerable<Tile> GetAffectedTiles() => affectedTiles;

        /// <summary>
        /// The delay for each tile comes from a calculator built from this skill, so the affected
        /// count is not used.
        /// </summary>
        public override Time CalcDelay(Tile tile, int affectedTilesCount) =>
            ActionDelayCalculator.CreateFromSkill(this).CalculateActionDelay(tile);

        public override EndingAction GetActionOnEnd(Tile tile) => EndingAction.Collect;

        protected override IEnumerable<Tile> CollectAvailableTiles() =>
            Level.AvailableTiles.Where(tile => !tile.ExcludedInCharacterSkill);

        private void StartSeek()
        {
            targetSeeker.StartSeek(GameObject);
            // The filter is applied after the seek has started on the game object.
            targetSeeker.FilterFunc(tile => tile.Explodable && !tile.IsProtected);
        }

        private void CollectAffectedTiles()
        {
            for (int i = 0; i < skillData.TargetCount; i++)
            {
                var seeker = targetSeeker.PickHighestPriorityItem(skillData.SeekerPriorityValues);
                // A pick that returns null is skipped, so the list can end up shorter than
                // TargetCount.
                if (seeker != null)
                {
                    affectedTiles.Add(seeker);
                }
            }
        }
    }
}
