/*
 * Passes iOS application lifecycle callbacks on to native entry points, as a lazily created
 * singleton subclass of iOSPlugin with a private constructor. On launch it first makes sure a
 * default Firebase app exists, creating one through FirebaseAppManager when neither the manager's
 * map nor the native side knows of it. Only then does it forward the launch call. The other
 * callbacks are forwarded unchanged.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
	public class AppiOSPlugin : iOSPlugin
	{
	  private static readonly Lazy<AppiOSPlugin> instance =new Lazy<AppiOSPlugin>(() => new AppiOSPlugin());
		public static AppiOSPlugin Instance { get { return instance.Value; } }
		private AppiOSPlugin()
		{
		}

		public override void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions)
		{
			// A null name selects the default app. Init throws when that name is already
			// registered, so the check is needed to keep a second launch call from failing.
			if(!FirebaseAppManager.Instance.IsInitialized(null))
			{
				FirebaseAppManager.Instance.Init();
			}
			
			AppiOSPluginNative.didFinishLaunchingWithOptions(application, launchOptions);
		}

		public override void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler)
		{
			AppiOSPluginNative.continueUserActivity(application, userActivity, restorationHandler);
		}

		public override void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken)
		{
			AppiOSPluginNative.didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
		}

		public override void ApplicationDidBecomeActive(IntPtr application)
		{
			AppiOSPluginNative.applicationDidBecomeActive(application);
		}

		public override void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation)
		{
			AppiOSPluginNative.openURL(application, url, sourceApplication, annotation);
		}

		public override void Log(string format, IntPtr valist)
		{
			AppiOSPluginNative.log(format, valist);
		}

	}
}
