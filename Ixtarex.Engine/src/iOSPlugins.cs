/*
 * Routes native application-delegate callbacks to managed plugin objects. Constructing an
 * iOSPlugin registers it with the iOSPluginManager singleton, and Dispose unregisters it.
 * Subclasses override only the callbacks they need. On first access to Instance, the manager hands
 * its static delegates to native code through ConstructNative. Each static callback then forwards
 * its arguments to every registered plugin.
 */
using System;
using System.Collections.Generic;
using MonoTouch;

namespace Ixtarex.Engine
{
    public class iOSPlugin : IDisposable
    {
        public iOSPlugin()
        {
            // Registering from the base constructor means building the first plugin also creates
            // the manager and installs its native hooks.
            iOSPluginManager.Instance.AddPlugin(this);
        }

        public void Dispose()
        {
            iOSPluginManager.Instance.RemovePlugin(this);
        }

        public virtual void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions)
        {
        }

        public virtual void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler)
        {
        }

        public virtual void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken)
        {
        }

        public virtual void DidReceiveRemoteNotification(IntPtr application, IntPtr userInfo, IntPtr completionHandler)
        {
        }

        public virtual void ApplicationDidBecomeActive(IntPtr application)
        {
        }

        public virtual void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation)
        {
        }

        public virtual void Log(string format, IntPtr valist)
        {
        }

        /// <summary>
        /// Read through the manager, so reading it also creates the manager if needed.
        /// </summary>
        public IntPtr AppDelegate { get { return iOSPluginManager.Instance.GetAppDelegate(); } }
    }

    public class iOSPluginManager : iOSPluginHandler
    {
        static readonly Lazy<iOSPluginManager> instance = new Lazy<iOSPluginManager>(() => new iOSPluginManager());

        /// <summary>
        /// The delegates are held in static fields so they stay reachable for as long as native
        /// code may call them; a collected delegate would leave native code with a dangling
        /// function pointer.
        /// </summary>
        static OnDidFinishLaunchingWithOptions OnDidFinishLaunchingWithOptionsDelegate = new OnDidFinishLaunchingWithOptions(DidFinishLaunchingWithOptions);
        static OnContinueUserActivity OnContinueUserActivityDelegate = new OnContinueUserActivity(ContinueUserActivity);
        static OnDidRegisterForRemoteNotificationsWithDeviceToken OnDidRegisterForRemoteNotificationsWithDeviceTokenDelegate = new OnDidRegisterForRemoteNotificationsWithDeviceToken(DidRegisterForRemoteNotificationsWithDeviceToken);
        static OnDidReceiveRemoteNotification OnDidReceiveRemoteNotificationDelegate = new OnDidReceiveRemoteNotification(DidReceiveRemoteNotification);
        static OnApplicationDidBecomeActive OnApplicationDidBecomeActiveDelegate = new OnApplicationDidBecomeActive(ApplicationDidBecomeActive);
        static OnOpenURL OnOpenURLDelegate = new OnOpenURL(OpenURL);
        static OnLog OnLogDelegate = new OnLog(Log);

        /// <summary>
        /// A plugin added twice is stored once, and one Remove drops it; HashSet iteration does not
        /// follow registration order.
        /// </summary>
        static HashSet<iOSPlugin> plugins = new HashSet<iOSPlugin>();

        public static iOSPluginManager Instance { get { return instance.Value; } }

        private iOSPluginManager()
        {
            // Runs only once, because the constructor is private and only the Lazy factory calls
            // it.
            ConstructNative(OnDidFinishLaunchingWithOptionsDelegate, OnContinueUserActivityDelegate, OnDidRegisterForRemoteNotificationsWithDeviceTokenDelegate, OnDidReceiveRemoteNotificationDelegate, OnApplicationDidBecomeActiveDelegate, OnOpenURLDelegate, OnLogDelegate);
        }

        public void AddPlugin(iOSPlugin plugin)
        {
            plugins.Add(plugin);
        }

        public void RemovePlugin(iOSPlugin plugin)
        {
            plugins.Remove(plugin);
        }

        /// <summary>
        /// MonoPInvokeCallback marks a static method that native code may call under ahead-of-time
        /// compilation, which is why these methods are static and the plugins are held in a static
        /// set.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnDidFinishLaunchingWithOptions))]
        private static void DidFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions)
        {
            // Adding or removing a plugin from inside a callback changes the set during this
            // foreach, and the enumerator then throws InvalidOperationException.
            foreach (var plugin in plugins)
                plugin.DidFinishLaunchingWithOptions(application, launchOptions);
        }

        [MonoPInvokeCallback(typeof(OnContinueUserActivity))]
        private static void ContinueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler)
        {
            foreach (var plugin in plugins)
                plugin.ContinueUserActivity(application, userActivity, restorationHandler);
        }

        [MonoPInvokeCallback(typeof(OnDidRegisterForRemoteNotificationsWithDeviceToken))]
        private static void DidRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken)
        {
            foreach (var plugin in plugins)
                plugin.DidRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken);
        }

        [MonoPInvokeCallback(typeof(OnDidReceiveRemoteNotification))]
        private static void DidReceiveRemoteNotification(IntPtr application, IntPtr userInfo, IntPtr completionHandler)
        {
            foreach (var plugin in plugins)
                plugin.DidReceiveRemoteNotification(application, userInfo, completionHandler);
        }

        [MonoPInvokeCallback(typeof(OnApplicationDidBecomeActive))]
        private static void ApplicationDidBecomeActive(IntPtr application)
        {
            foreach (var plugin in plugins)
                plugin.ApplicationDidBecomeActive(application);
        }

        /// <summary>
        /// Unlike the other callbacks, url and sourceApplication arrive already marshalled as
        /// managed strings.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnOpenURL))]
        private static void OpenURL(IntPtr application, string url, string sourceApplication, IntPtr annotation)
        {
            foreach (var plugin in plugins)
                plugin.OpenURL(application, url, sourceApplication, annotation);
        }

        [MonoPInvokeCallback(typeof(OnLog))]
        private static void Log(string format, IntPtr valist)
        {
            foreach (var plugin in plugins)
                plugin.Log(format, valist);
        }
    }
}
