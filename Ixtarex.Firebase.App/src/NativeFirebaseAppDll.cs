/*
 * OnInitialize reads JNIWrapper.Instance and AppiOSPlugin.Instance, so the iOS plugin singleton
 * exists from initialization on.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.App
{
	public class NativeFirebaseAppDll
	{
		public static void OnInitialize()
		{
			_ = JNIWrapper.Instance;
			_ = AppiOSPlugin.Instance;
		}
	}
}
