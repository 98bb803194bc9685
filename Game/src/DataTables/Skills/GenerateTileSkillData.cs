/*
 * Skill settings reporting PowerupGenerate as UI type, listing the tile ids to place and how many
 * to spawn, one by default.
 */
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class GenerateTileSkillData : SkillData
    {
        public override string UI_SkillType { get { return "PowerupGenerate"; } }

        public List<string> TilesToPlace { get; set; } = new List<string>();
        public int      SpawnCount      { get; set;} = 1;
    }
}
