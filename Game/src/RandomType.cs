/*
 * Random kinds passed to picks, such as RandomAgent's Pick(RandomType.Default).
 */
namespace Game
{
    public enum RandomType
    {
        Default,
        TileGenerator,
        Weighted,
        AI,
    }
}
