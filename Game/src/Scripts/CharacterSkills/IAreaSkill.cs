/*
 * Area skill contract: its area plus a per-tile delay from affected count.
 */
using Ixtarex.Engine;

namespace Game.Scripts.CharacterSkills
{
    public interface IAreaSkill
    {
        AreaOfEffect AreaOfEffect { get; }
        Time CalcDelay(Tile tile, int affectedTilesCount);
    }
}
