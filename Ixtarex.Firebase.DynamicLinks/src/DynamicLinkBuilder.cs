/*
 * Wraps a native dynamic-link builder, created against the shared dynamic-links instance, as a
 * managed object with a Link, a Domain and seven lazily created parameter sections. Callers set
 * values, then call BuildLink to get a long link string at once, or BuildShortLink to get a task
 * that completes when native code calls back. Both paths first push Link, Domain and each section
 * that has been read into native state through applyParameters. Short-link requests from all
 * builders share one static dictionary that maps a GUID string to its pending task. The native
 * handle is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// Every native wrapper method reads its handle through INativeReference.Self, so after Dispose
    /// has zeroed that handle any further call throws instead of passing a null pointer to native
    /// code.
    /// </summary>
    public class DynamicLinkBuilder : IDisposable, INativeReference
    {
        //Associate guid with call promise
        public delegate void OnBuildNativeShortLinkCompleted(string taskGuidString, IntPtr nativeShortLink);

        /// <summary>
        /// Stored at construction, but the lazy Android and iOS factories below use the constructor
        /// arguments captured by their lambdas.
        /// </summary>
        private string androidPackageName;
        private string iOSBundleId;
        /// <summary>
        /// Each section is created on the first read of its Parameters property, which asks native
        /// code for the matching sub-builder; applyParameters skips sections that were never read,
        /// so their native defaults stand.
        /// </summary>
        private Lazy<DynamicLinkAndroidParametersBuilder> androidParametersBuilder;
        private Lazy<DynamicLinkiOSParametersBuilder> iOSParametersBuilder;
        private Lazy<DynamicLinkGoogleAnalyticsParametersBuilder> googleAnalyticsParametersBuilder;
        private Lazy<DynamicLinkiTunesConnectAnalyticsParametersBuilder> iTunesConnectAnalyticsParametersBuilder;
        private Lazy<DynamicLinkNavigationInfoParametersBuilder> navigationInfoParametersBuilder;
        private Lazy<DynamicLinkSocialMetaTagParametersBuilder> socialMetaTagParametersBuilder;
        private Lazy<DynamicLinkOtherPlatformParametersBuilder> otherPlatformParametersBuilder;

        /// <summary>
        /// Native handle returned by DynamicLinkBuilder_Construct; it becomes IntPtr.Zero once
        /// CloseHandle has destructed it.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Guards Dispose so a second call neither raises Disposing again nor destructs twice.
        /// </summary>
        bool disposed;

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void DynamicLinkBuilder_Destruct(IntPtr self);

        /// <summary>
        /// Receives the static completion delegate, which native code later calls with the GUID
        /// string passed to DynamicLinkBuilder_BuildNativeShortLink.
        /// </summary>
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_Construct(IntPtr firebaseDynamicLinks, OnBuildNativeShortLinkCompleted onBuildNativeShortLinkCompletedCallback);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeInstance(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_BuildNative(IntPtr self);

        /// <summary>
        /// Returns nothing; the result arrives later through the callback registered at
        /// construction, tagged with the GUID string.
        /// </summary>
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void DynamicLinkBuilder_BuildNativeShortLink(IntPtr self, IntPtr taskGuidString,
                                                                    DynamicLinkPathLength pathLength);
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void DynamicLinkBuilder_SetLink(IntPtr self, IntPtr link);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void DynamicLinkBuilder_SetDomain(IntPtr self, IntPtr domain);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeAndroidBuilder(IntPtr self, IntPtr packageName);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeiOSBuilder(IntPtr self, IntPtr bundleID);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeNavigationInfoBuilder(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DynamicLinkBuilder_GetNativeOtherPlatformBuilder(IntPtr self);


        /// <summary>
        /// Sent to native code as its AbsoluteUri; null leaves the native link unset.
        /// </summary>
        public Uri Link { get; set; }
        /// <summary>
        /// Null leaves the native domain unset.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Reading any of these properties creates its section and native sub-builder if needed,
        /// and that is what makes applyParameters send the section.
        /// </summary>
        public DynamicLinkAndroidParameters AndroidParameters { get { return androidParametersBuilder.Value.Parameters; } }
        public DynamicLinkiOSParameters iOSParameters { get { return iOSParametersBuilder.Value.Parameters; } }
        public DynamicLinkGoogleAnalyticsParameters GoogleAnalyticsParameters
        { get { return googleAnalyticsParametersBuilder.Value.Parameters; } }
        public DynamicLinkiTunesConnectAnalyticsParameters iTunesConnectAnalyticsParameters
        { get { return iTunesConnectAnalyticsParametersBuilder.Value.Parameters; } }
        public DynamicLinkNavigationInfoParameters NavigationInfoParameters
        { get { return navigationInfoParametersBuilder.Value.Parameters; } }
        public DynamicLinkSocialMetaTagParameters SocialMetaTagParameters
        { get { return socialMetaTagParametersBuilder.Value.Parameters; } }
        public DynamicLinkOtherPlatformParameters OtherPlatformParameters
        { get { return otherPlatformParametersBuilder.Value.Parameters; } }

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable while
        /// native code may still call it; one instance serves every builder.
        /// </summary>
        private static OnBuildNativeShortLinkCompleted OnBuildShortLinkCompletedDelegate = new OnBuildNativeShortLinkCompleted(OnBuildShortLinkCompleted);
        /// <summary>
        /// When false, CloseHandle never destructs the native object and the finalizer is
        /// suppressed.
        /// </summary>
        bool autoDestroy = true;

        /// <summary>
        /// Pending short-link tasks for all builders, keyed by a fresh GUID string; each access
        /// locks the dictionary because it is shared across builders and touched from the calling
        /// thread, the thread-pool task and the native callback.
        /// </summary>
        private static Dictionary<string, TaskCompletionSource<ShortDynamicLink>> taskGuidDict = new Dictionary<string, TaskCompletionSource<ShortDynamicLink>>();

        public delegate void OnNewDynamicLinkDelegate(PendingDynamicLinkData pendingDynamicLinkData);

        public DynamicLinkBuilder(string androidPackageName, string iOSBundleId)
        {
            this.androidPackageName = androidPackageName;
            this.iOSBundleId = iOSBundleId;
            // Creates the native builder before any section can exist; the lazy factories below
            // call native getters through Self, which would throw without this handle.
            ConstructNative(FirebaseDynamicLinksManager.Instance.DynamicLinksInstance.NativeInstance, OnBuildShortLinkCompletedDelegate);

            // Uses the package name passed to this constructor; the native Android sub-builder is
            // requested only when AndroidParameters is first read.
            androidParametersBuilder = new Lazy<DynamicLinkAndroidParametersBuilder>(() =>
            {
                return new DynamicLinkAndroidParametersBuilder(GetNativeAndroidBuilder(androidPackageName));
            });

            iOSParametersBuilder = new Lazy<DynamicLinkiOSParametersBuilder>(() =>
            {
                return new DynamicLinkiOSParametersBuilder(GetNativeiOSBuilder(iOSBundleId));
            });

            googleAnalyticsParametersBuilder = new Lazy<DynamicLinkGoogleAnalyticsParametersBuilder>(() =>
            {
                return new DynamicLinkGoogleAnalyticsParametersBuilder(GetNativeGoogleAnalyticsBuilder());
            });

            iTunesConnectAnalyticsParametersBuilder = new Lazy<DynamicLinkiTunesConnectAnalyticsParametersBuilder>(() =>
            {
                return new DynamicLinkiTunesConnectAnalyticsParametersBuilder(GetNativeiTunesConnectAnalyticsBuilder());
            });

            navigationInfoParametersBuilder = new Lazy<DynamicLinkNavigationInfoParametersBuilder>(() =>
            {
                return new DynamicLinkNavigationInfoParametersBuilder(GetNativeNavigationInfoBuilder());
            });

            socialMetaTagParametersBuilder = new Lazy<DynamicLinkSocialMetaTagParametersBuilder>(() =>
            {
                return new DynamicLinkSocialMetaTagParametersBuilder(GetNativeSocialMetaTagBuilder());
            });

            otherPlatformParametersBuilder = new Lazy<DynamicLinkOtherPlatformParametersBuilder>(() =>
            {
                return new DynamicLinkOtherPlatformParametersBuilder(GetNativeOtherPlatformBuilder());
            });

        }

        /// <summary>
        /// Pushes managed state into the native builder in a fixed order: link, domain, then each
        /// created section. Each section's own applyParameters runs before its BuildNative receives
        /// NativeInstance, so its values are in place by then.
        /// </summary>
        private void applyParameters()
        {
            if (Link != null)
            {
                // AbsoluteUri gives the escaped absolute form; a relative Uri throws
                // InvalidOperationException here.
                SetLink(Link.AbsoluteUri);
            }

            if (Domain != null)
            {
                SetDomain(Domain);
            }

            if (androidParametersBuilder.IsValueCreated)
            {
                androidParametersBuilder.Value.applyParameters();
                androidParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (iOSParametersBuilder.IsValueCreated)
            {
                iOSParametersBuilder.Value.applyParameters();
                iOSParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (googleAnalyticsParametersBuilder.IsValueCreated)
            {
                googleAnalyticsParametersBuilder.Value.applyParameters();
                googleAnalyticsParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (iTunesConnectAnalyticsParametersBuilder.IsValueCreated)
            {
                iTunesConnectAnalyticsParametersBuilder.Value.applyParameters();
                iTunesConnectAnalyticsParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (navigationInfoParametersBuilder.IsValueCreated)
            {
                navigationInfoParametersBuilder.Value.applyParameters();
                navigationInfoParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (socialMetaTagParametersBuilder.IsValueCreated)
            {
                socialMetaTagParametersBuilder.Value.applyParameters();
                socialMetaTagParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (otherPlatformParametersBuilder.IsValueCreated)
            {
                otherPlatformParametersBuilder.Value.applyParameters();
                otherPlatformParametersBuilder.Value.BuildNative(NativeInstance);
            }
        }

        /// <summary>
        /// Synchronous path: applies every value, then returns the native string read back as
        /// UTF-8.
        /// </summary>
        public string BuildLink()
        {
            applyParameters();
            return BuildNative();
        }

        /// <summary>
        /// Parameters are applied on the calling thread. The GUID entry is stored before the native
        /// request starts, so a callback that arrives at once still finds its task; with two
        /// overlapping calls, each gets its own GUID and completes on its own.
        /// </summary>
        public Task<ShortDynamicLink> BuildShortLink(DynamicLinkPathLength pathLength = DynamicLinkPathLength.Undefined)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline on the thread
            // that calls SetResult, which here is the native callback.
            TaskCompletionSource<ShortDynamicLink> promise = new TaskCompletionSource<ShortDynamicLink>(TaskCreationOptions.RunContinuationsAsynchronously);

            applyParameters();

            string taskGuidString = Guid.NewGuid().ToString();
            lock (taskGuidDict) taskGuidDict[taskGuidString] = promise;

            // The native request runs on a thread-pool task; the returned task completes through
            // OnBuildShortLinkCompleted, or faults if the native call throws.
            new Task(() =>
            {
                try { BuildNativeShortLink(taskGuidString, pathLength); }
                catch (Exception e)
                {
                    // Removing the entry first means a later callback for this GUID finds nothing
                    // and does nothing; TrySetException accepts a task that has already completed.
                    lock (taskGuidDict) taskGuidDict.Remove(taskGuidString);
                    promise.TrySetException(e);
                }
            }).Start();
            return promise.Task;
        }

        /// <summary>
        /// Native entry point for every builder's short-link results; because it is static, it
        /// finds its task only through the GUID string, and an unknown or already-removed GUID is
        /// ignored.
        /// </summary>
        [MonoTouch.MonoPInvokeCallbackAttribute(typeof(OnBuildNativeShortLinkCompleted))]
        private static void OnBuildShortLinkCompleted(string GuidString, IntPtr nativeShortDynamicLink)
        {
            TaskCompletionSource<ShortDynamicLink> promise;
            lock (taskGuidDict)
            {
                // Lookup and removal happen under one lock, so each GUID completes its task at
                // most once from here.
                promise = taskGuidDict.ContainsKey(GuidString) ? taskGuidDict[GuidString] : null;
                taskGuidDict.Remove(GuidString);
            }

            if (promise != null)
            {
                // A zero native pointer completes the task with null rather than faulting it, so
                // awaiting code has to check for null.
                promise.SetResult(nativeShortDynamicLink != IntPtr.Zero ? new ShortDynamicLink(nativeShortDynamicLink) : null);
            }

        }

        #region INativeReference

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            // Every native call reads the handle here, so any use after CloseHandle has zeroed it
            // throws ObjectDisposedException.
            get { if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; }
        }

        /// <summary>
        /// Raised only from an explicit Dispose, before the native handle is destroyed, so handlers
        /// can still use it.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false the handle is never destructed by this wrapper, and the finalizer
        /// warning is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroing self after destruct makes a repeat call a no-op; with autoDestroy false, self
        /// stays set and Self keeps returning it after Dispose.
        /// </summary>
        void CloseHandle()
        {
			if (self != IntPtr.Zero && autoDestroy)
            {
                DynamicLinkBuilder_Destruct(self);
                self = IntPtr.Zero;
            }
		}

        /// <summary>
        /// Both public Dispose entry points end here; SuppressFinalize stops the finalizer warning
        /// for a disposed object.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Order: Disposing handlers, then native destruct, then the flag; the flag makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    var disposing2 = Disposing; if (disposing2 != null) disposing2();
                }

                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning; it neither calls Dispose(false) nor releases the native object.
        /// </summary>
        ~DynamicLinkBuilder()
        {
            Console.WriteLine("WARNING: Object of type DynamicLinkBuilder was not disposed");
        }
        #endregion


        /// <summary>
        /// Called from the constructor before the lazy sections are assigned; a subclass override
        /// must still set the handle through InitSelf.
        /// </summary>
        protected virtual void ConstructNative(IntPtr firebaseDynamicLinks, OnBuildNativeShortLinkCompleted onBuildNativeShortLinkCompletedCallback)
        {
            InitSelf(DynamicLinkBuilder_Construct(firebaseDynamicLinks, onBuildNativeShortLinkCompletedCallback));
        }

        /// <summary>
        /// Skips applyParameters, so it returns whatever the native builder already holds.
        /// </summary>
        public string BuildNative()
        {
            var returnedValue = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(DynamicLinkBuilder_BuildNative(((INativeReference)this).Self));
            return returnedValue;
        }

        /// <summary>
        /// The UTF-8 buffer is freed as soon as the native call returns, so native code has to copy
        /// the GUID if it echoes it back later through the callback.
        /// </summary>
        public void BuildNativeShortLink(string taskGuidString, DynamicLinkPathLength pathLength)
        {
            var taskGuidString2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(taskGuidString);
            DynamicLinkBuilder_BuildNativeShortLink(((INativeReference)this).Self, taskGuidString2, pathLength);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(taskGuidString2);
        }

        /// <summary>
        /// Same marshal, call and free sequence as the other string setters.
        /// </summary>
        public void SetLink(string link)
        {
            var link2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(link);
            DynamicLinkBuilder_SetLink(((INativeReference)this).Self, link2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(link2);
        }

        public void SetDomain(string domain)
        {
            var domain2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(domain);
            DynamicLinkBuilder_SetDomain(((INativeReference)this).Self, domain2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(domain2);
        }

        /// <summary>
        /// Called by the Android section's lazy factory; the returned pointer goes to that
        /// section's constructor.
        /// </summary>
        public IntPtr GetNativeAndroidBuilder(string packageName)
        {
            var packageName2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(packageName);
            var returnedValue = DynamicLinkBuilder_GetNativeAndroidBuilder(((INativeReference)this).Self, packageName2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(packageName2);
            return returnedValue;
        }

        public IntPtr GetNativeiOSBuilder(string bundleID)
        {
            var bundleID2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(bundleID);
            var returnedValue = DynamicLinkBuilder_GetNativeiOSBuilder(((INativeReference)this).Self, bundleID2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(bundleID2);
            return returnedValue;
        }

        /// <summary>
        /// Each of these getters is called by its section's lazy factory, once per builder.
        /// </summary>
        public IntPtr GetNativeGoogleAnalyticsBuilder()
        {
            var returnedValue = DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(((INativeReference)this).Self);
            return returnedValue;
        }

        public IntPtr GetNativeiTunesConnectAnalyticsBuilder()
        {
            var returnedValue = DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(((INativeReference)this).Self);
            return returnedValue;
        }

        public IntPtr GetNativeNavigationInfoBuilder()
        {
            var returnedValue = DynamicLinkBuilder_GetNativeNavigationInfoBuilder(((INativeReference)this).Self);
            return returnedValue;
        }

        public IntPtr GetNativeSocialMetaTagBuilder()
        {
            var returnedValue = DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(((INativeReference)this).Self);
            return returnedValue;
        }

        public IntPtr GetNativeOtherPlatformBuilder()
        {
            var returnedValue = DynamicLinkBuilder_GetNativeOtherPlatformBuilder(((INativeReference)this).Self);
            return returnedValue;
        }


        /// <summary>
        /// Queried from native code on every read rather than cached; applyParameters passes it to
        /// each section's BuildNative.
        /// </summary>
        public IntPtr NativeInstance { get { return DynamicLinkBuilder_GetNativeInstance(((INativeReference)this).Self); } }
    }
}
