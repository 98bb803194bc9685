/*
 * Holds one nullable flag, so null can mean the flag is not set.
 */
namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkNavigationInfoParameters : IDynamicLinkParameters
    {
        public bool? ForcedRedirectEnabled { get; set; }
    }
}
