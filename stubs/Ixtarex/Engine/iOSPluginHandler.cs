// Stand-in for the Ixtarex engine's iOS app-delegate bridge (no iOS host: the callbacks are kept but never raised).
using System;

namespace Ixtarex.Engine
{
	public delegate void OnDidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions);
	public delegate void OnContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler);
	public delegate void OnDidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken);
	public delegate void OnDidReceiveRemoteNotification(IntPtr application, IntPtr userInfo, IntPtr completionHandler);
	public delegate void OnApplicationDidBecomeActive(IntPtr application);
	public delegate void OnOpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation);
	public delegate void OnLog(string format, IntPtr valist);

	public class iOSPluginHandler
	{
		Delegate[] callbacks;

		protected void ConstructNative(OnDidFinishLaunchingWithOptions didFinishLaunching, OnContinueUserActivity continueUserActivity,
			OnDidRegisterForRemoteNotificationsWithDeviceToken didRegister, OnDidReceiveRemoteNotification didReceive,
			OnApplicationDidBecomeActive didBecomeActive, OnOpenURL openUrl, OnLog log)
		{
			callbacks = new Delegate[] { didFinishLaunching, continueUserActivity, didRegister, didReceive, didBecomeActive, openUrl, log };
		}

		public IntPtr GetAppDelegate() => IntPtr.Zero;
	}
}
