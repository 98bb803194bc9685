/*
 * Which side a character occupies, or None.
 */
namespace Game.DataTables
{
    public enum CharacterSlot
    {
        None,
        Left,
        Right,
    }
}
