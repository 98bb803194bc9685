/*
 * Where data is stored: locally, remotely, or in both places.
 */
namespace Game.Utils
{
    public enum TargetStorageType
    {
        Local,
        Remote,
        Both
    }
}
