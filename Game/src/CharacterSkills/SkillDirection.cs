/*
 * Directions or orderings a character skill can use: linear, concentric, spiral, rotational,
 * instant, or by group or cluster index.
 */
namespace Game.CharacterSkills
{
    public enum SkillDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        ConcentricOut,
        ConcentricIn,
        SpiralOut,
        SpiralIn,
        Instant,
        GroupIndex,
        ClusterIndex,
        Clockwise,
        Counterclockwise,
    }
}
