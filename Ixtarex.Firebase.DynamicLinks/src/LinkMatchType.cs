namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// How surely a received link matches this install; read from native code as a 32-bit int.
    /// </summary>
    public enum LinkMatchType
    {
        NoMatch = 0,
        WeakMatch,
        StrongMatch,
        PerfectMatch,
    }
}
