/*
 * Empty engine component registered under the Online/Firebase/Firebase DynamicLinks path.
 */
using Ixtarex.Engine;


namespace Ixtarex.Firebase.DynamicLinks
{
    [ComponentAttribute("Online/Firebase/Firebase DynamicLinks", true)]
    public class FirebaseDynamicLinksComponent : Component
    {
    }
}
