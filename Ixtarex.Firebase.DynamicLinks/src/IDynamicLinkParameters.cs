namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// Marks a group of link options that a parameters builder applies to a dynamic link.
    /// </summary>
    public interface IDynamicLinkParameters
    {
    }
}
