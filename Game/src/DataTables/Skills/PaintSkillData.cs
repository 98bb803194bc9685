/*
 * Skill settings reporting Paint as UI type, with three weights, each defaulting to 1, for the
 * skill-charge color, the objective color and other colors.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class PaintSkillData : SkillData
    {
        public override string UI_SkillType { get { return "Paint"; } }

        public int WeightOfSkillChargeColor     { get; set; } = 1;
        public int WeightOfObjectiveColor       { get; set; } = 1;
        public int WeightOfOtherColor           { get; set; } = 1;
    }
}
