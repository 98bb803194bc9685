/*
 * Enumeration with a single movie clip kind, IconPhoto, valued zero.
 */
namespace Game.Labels
{
    public enum MovieClipType
    {
        IconPhoto
    }
}
