/*
 * At initialization, reads two singleton Instance properties and discards the values, so their
 * getters run at this point.
 */
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class NativeFirebaseDynamicLinksDll
    {
        #region ON_INITIALIZE
        public static void OnInitialize()
        {
            {
                var value = Ixtarex.Firebase.App.JNIWrapper.Instance;
            }

            {
                var value = DynamicLinksiOSPlugin.Instance;
            }
        }
        #endregion
    }
}
