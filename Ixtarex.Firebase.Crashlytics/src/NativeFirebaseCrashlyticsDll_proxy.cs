/*
 * OnInitialize reads JNIWrapper.Instance, so its getter runs at that point.
 */
namespace Ixtarex.Firebase.Crashlytics
{
	public partial class NativeFirebaseCrashlyticsDll
    {
        public static void OnInitialize()
        {
            JNIWrapper wrapper = JNIWrapper.Instance;
        }
    }
}
