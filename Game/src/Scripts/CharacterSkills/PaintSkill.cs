/*
 * Base for skills that turn tiles into one target tag. PrepareSkill first picks TargetTag by a
 * weighted draw over the level's global spawner tags, then calls PreparePaintSkill, so subclasses
 * can already use the tag. Every affected tile ends by being replaced with the item file for that
 * tag.
 */
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Characters;
using Game.DataTables;
using Game.DataTables.Skills;
using Game.Scripts.Conditions;
using Game.Scripts.TapLogic;

namespace Game.Scripts.CharacterSkills
{
    public abstract class PaintSkill : CharacterSkill
    {
        private PaintSkillData skillData = null;

        public string TargetTag { get; private set; }
        protected override bool FreezeBoard => true;

        public override void SetData(SkillData data)
        {
            skillData = (PaintSkillData)data;
        }

        protected override void PrepareSkill()
        {
            TargetTag = PickTargetTag();
            PreparePaintSkill();
        }

        protected virtual void PreparePaintSkill() { }

        private string PickTargetTag()
        {
            var level = World.GetGlobalComponent<Level>();
            var tileTypeToSpawn = level.GetGlobalSpawnerTags().WeightedPick(WeightOfTag);
            return tileTypeToSpawn;
        }

        private int WeightOfTag(string tag)
        {
            // The checks run in order, so a tag needed both by an active objective and by the
            // character's skill charge gets the objective weight.
            if(IsObjectiveRequiredTile(tag))
            {
                return skillData.WeightOfObjectiveColor;
            }
            else if(IsSkillRequiredTile(tag))
            {
                return skillData.WeightOfSkillChargeColor;
            }
            else
            {
                return skillData.WeightOfOtherColor;
            }
        }

        private bool IsObjectiveRequiredTile(string tag)
        {
            // Only active TileCollectionCondition objectives make a tag count as
            // objective-required.
            return ActiveConditions.OfType<TileCollectionCondition>().Any(tc => tc.TileTypeToCollect == tag);
        }

        private bool IsSkillRequiredTile(string tag)
        {
            var characterManager = World.GetGlobalComponent<CharacterManager>();
            return characterManager.Character.RequiredTag == tag;
        }

        public override EndingAction GetActionOnEnd(Tile tile)
        {
            return EndingAction.Replace;
        }

        public override string GetReplaceTilesTo(Tile tile)
        {
            // The replacement file is looked up by TargetTag, so PrepareSkill must have set it
            // before tiles are replaced.
            var dataTable = World.GetGlobalComponent<ItemDataTable>();
            return dataTable.GetFileName(TargetTag);
        }
    }
}
