/*
 * Base for pop skills: it freezes the board while running, takes pop skill data, and collects each
 * affected tile when the action ends.
 */
using Game.DataTables.Skills;
using Game.Scripts.TapLogic;
using Ixtarex.Logs;

namespace Game.Scripts.CharacterSkills
{
    public abstract class PopSkill : AreaSkill
    {
        protected PopSkillData skillData = null;
        protected override bool FreezeBoard => true;

        /// <summary>
        /// Throws an invalid cast if the data passed in is not pop skill data.
        /// </summary>
        public override void SetData(SkillData data) => skillData = (PopSkillData) data;

        public override EndingAction GetActionOnEnd(Tile tile) => EndingAction.Collect;
    }
}
