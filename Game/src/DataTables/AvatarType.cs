/*
 * Avatar tiers: Free or Premium.
 */
namespace Game.DataTables
{
    public enum AvatarType
    {
        Free,
        Premium,
    }
}
