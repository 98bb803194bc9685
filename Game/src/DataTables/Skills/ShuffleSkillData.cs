/*
 * Skill settings reporting Rearrange as UI type, with the goal-area objective multiplier flag on
 * by default.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class ShuffleSkillData : SkillData
    {
        public override string UI_SkillType { get { return "Rearrange"; } }

        public bool GoalAreaObjectiveMultiplier     { get; set; } = true;
    }
}
