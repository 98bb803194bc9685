using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
namespace Ixtarex.Firebase.App {
	/// <summary>
	/// Owns an optional native handle plus static forwarders for iOS app delegate events; the
	/// forwarders never touch the handle.
	/// </summary>
	public class AppiOSPluginNative : IDisposable, INativeReference {
		[Ixtarex.Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_Destruct(IntPtr self);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_didFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_continueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_applicationDidBecomeActive(IntPtr application);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_openURL(IntPtr application, IntPtr url, IntPtr sourceApplication, IntPtr annotation);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_log(IntPtr format, IntPtr valist);
		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self {
			get {
				// A zero handle means never initialised or already destroyed, so callers get an
				// exception instead of passing a null pointer to native code.
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		protected event Action Disposing;
		/// <summary>
		/// With autoDestroy false the handle is borrowed: CloseHandle leaves it alone and the
		/// finalizer is suppressed since there is nothing to warn about.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) {
				GC.SuppressFinalize(this);
			}
		}
		private void CloseHandle() {
			// Clearing self after Destruct makes a second close a no-op and turns later Self reads
			// into ObjectDisposedException.
			if (self != IntPtr.Zero && autoDestroy) {
				AppiOSPluginNative_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		void IDisposable.Dispose() {
			Dispose2(true);
			// Suppressing finalization here keeps the finalizer's "not disposed" warning only for
			// objects that were never disposed.
			GC.SuppressFinalize(this);
		}
		public void Dispose() {
			((IDisposable)this).Dispose();
		}
		protected virtual void Dispose2(bool disposing) {
			// Runs once; repeated Dispose calls do nothing, and Disposing handlers fire only on
			// explicit disposal, never from the finalizer.
			if (!disposed) {
				if (disposing) {
					// free other managed objects that implement
					// IDisposable only
					Action handler = Disposing;
					if (handler != null) {
						handler();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}
		~AppiOSPluginNative() {
			// The finalizer only warns and never calls CloseHandle, so an undisposed object leaks
			// its native handle.
			Console.WriteLine("WARNING: Object of type AppiOSPluginNative was not disposed");
		}
		/// <summary>
		/// Inform the application delegate that launch is complete and it can perform any final
		/// initialization.
		/// - (void)didFinishLaunchingWithOptions:(NSDictionary *)launchOptions;
		/// </summary>
		public static void didFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions) {
			AppiOSPluginNative_didFinishLaunchingWithOptions(application, launchOptions);
			}
		/// <summary>
		/// Handle an app launch request.
		/// - (void)continueUserActivity: (NSUserActivity *)userActivity;
		/// </summary>
		public static void continueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler) {
			AppiOSPluginNative_continueUserActivity(application, userActivity, restorationHandler);
			}
		/// <summary>
		/// Informs the delegate that the system has registered the app successfully with Apple Push Notification service (APNs).
		/// Save the device token. To send remote notifications, your server must supply the token to APNs when it sends notifications 
		/// to your app.
		///
		/// - (void)didRegisterForRemoteNotificationsWithDeviceToken:(NSData *)deviceToken;
		/// </summary>
		public static void didRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken) {
			AppiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
			}
		/// <summary>
		/// Restart any tasks that were paused (or not yet started) while the application was inactive. If the application was previously
		/// in the background, optionally refresh the user interface.
		///
		/// - (void)applicationDidBecomeActive;
		/// </summary>
		public static void applicationDidBecomeActive(IntPtr application) {
			AppiOSPluginNative_applicationDidBecomeActive(application);
			}
		/// <summary>
		/// Asks the delegate to open a resource specified by a URL.
		///
		/// - (BOOL)application:(UIApplication *)application openURL:(NSURL *)url sourceApplication:(NSString *)sourceApplication annotation:(id)annotation;
		/// </summary>
		public static void openURL(IntPtr application, string url, string sourceApplication, IntPtr annotation) {
			// Each string is copied into unmanaged UTF-8 memory that must outlive the native call
			// and is freed right after it; if the native call throws, both buffers leak.
			IntPtr _urlNative = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(url);
			IntPtr _sourceApplicationNative = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(sourceApplication);
			AppiOSPluginNative_openURL(application, _urlNative, _sourceApplicationNative, annotation);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_urlNative);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_sourceApplicationNative);
			}
		/// <summary>
		/// Logs a message that can be viewed in the Console application.
		///
		/// - (void)NSLog:(NSString *)format, ...;
		/// </summary>
		public static void log(string format, IntPtr valist) {
			// The format buffer is freed after the call, so native code must not keep the pointer.
			IntPtr _formatNative = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(format);
			AppiOSPluginNative_log(_formatNative, valist);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_formatNative);
			}
		private bool autoDestroy = true;
		public AppiOSPluginNative() {
		}
	}
}
