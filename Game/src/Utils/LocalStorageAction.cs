/*
 * Storage operations: set or remove, each optionally followed by saving, or ignore.
 */
namespace Game.Utils
{
    public enum LocalStorageAction
    {
        Set,
        SetAndSave,
        Remove,
        RemoveAndSave,
        Ignore
    }
}
