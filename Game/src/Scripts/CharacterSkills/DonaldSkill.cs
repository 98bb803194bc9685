/*
 * Spreads the affected tiles' start times over GroupCount time slots. CalcDelay takes slot indices
 * one at a time from a pool that is refilled with 0 to GroupCount-1, reordered by Shuffle,
 * whenever it runs empty.
 */
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Donald")]
    public class DonaldSkill : ColorClearSkill
    {
        private List<int> groupIndices = new List<int>();

        [ComponentData]
        public int GroupCount { get; set; } = 3;

        protected override void PrepareSkill()
        {
            // Clearing before each use means a new activation never inherits slots left over from
            // the last one.
            groupIndices.Clear();
            base.PrepareSkill();
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            if (groupIndices.Count <= 0)
                groupIndices.AddRange(Enumerable.Range(0, GroupCount).Shuffle());

            float groupIndex = groupIndices[0];
            groupIndices.RemoveAt(0);
            // With GroupCount 3, a tile drawing slot 2 starts at TileActionOffset plus twice
            // TileActionDuration.
            return TileActionOffset + TileActionDuration * groupIndex;
        }
    }
}
