namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// Path length of a short link; passed to native code as a 32-bit int.
    /// </summary>
    public enum DynamicLinkPathLength
    {
        Undefined = 0,
        Short,
        Unguessable,
    }
}
