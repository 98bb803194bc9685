/*
 * Skill settings reporting RemoveColor as UI type, with a remove rank defaulting to 1.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class ColorClearSkillData : SkillData
    {
        public override string UI_SkillType { get { return "RemoveColor"; } }

        public int RemoveRank { get; set; } = 1;
    }
}
