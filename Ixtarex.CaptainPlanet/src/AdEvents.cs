/*
 * Wraps a native ad-events object created through NativeCaptainPlanet and exposes its callback
 * slots as properties. The constructor calls ConstructNative, which stores the native pointer in
 * self through InitSelf. Every property getter and setter then reads that pointer through
 * INativeReference.Self and forwards to a matching Get/Set export. Dispose raises Disposing,
 * destroys the native object once and zeroes self, after which any property access throws
 * ObjectDisposedException. Delegates cross the boundary as unmanaged function pointers in both
 * directions.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
    public class AdEvents : IDisposable, INativeReference
    {
        /// <summary>
        /// Handle to the native object. Zero means it was never constructed or has been destroyed,
        /// and the Self getter checks only this value.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// The string this callback returns is marshaled back to native code.
        /// </summary>
        public delegate string GetAppIdFunc(string name);

        /// <summary>
        /// When false, this class never destroys the native object and finalization is suppressed,
        /// so the object's lifetime belongs elsewhere.
        /// </summary>
        private bool autoDestroy = true;
        /// <summary>
        /// Guards Dispose2 so that Disposing fires and the native destructor runs at most once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The bool is marshaled as a single byte instead of the four-byte default.
        /// </summary>
        public delegate void AdAvailableChangedCallback(
            string location,
            [MarshalAs(UnmanagedType.U1)] bool isAvailable);

        public delegate void AdViewCallback(
            AdType adType,
            AdProvider adProvider,
            string location,
            string uuid,
            int campaignID,
            int creativeID);

        public delegate void AdFinishedCallback(
            AdType adType,
            AdProvider adProvider,
            string location,
            string uuid,
            int campaignID,
            int creativeID);

        public delegate void AdRewardCallback(
            AdType adType,
            AdProvider adProvider,
            [MarshalAs(UnmanagedType.U1)] bool rewardDelivered,
            string rewardName,
            string locationName,
            string uuid,
            int campaignID,
            int creativeID);

        public delegate void AdErrorCallback(
            AdType adType,
            string location);

        public delegate void PauseMusicCallback();

        public delegate void ResumeMusicCallback();

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_Destruct(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AdEvents_Construct();

        /// <summary>
        /// Construction goes straight to the native constructor, so creating an instance needs the
        /// NativeCaptainPlanet library to be loadable.
        /// </summary>
        [PreserveAttribute]
        public AdEvents()
        {
            // ConstructNative is virtual, so a subclass override runs here, before the subclass's
            // own constructor body.
            ConstructNative();
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Every wrapper call goes through this check. Use after Dispose therefore fails
                // with a managed exception instead of passing a zero pointer to native code.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(("Object " + GetType().Name) + " is disposed.");
                }

                return self;
            }
        }

        protected event Action Disposing;
        /// <summary>
        /// A second call overwrites the stored pointer without destroying the previous native
        /// object.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            // With autoDestroy false the pointer is kept and never destroyed, so Self still
            // returns it after Dispose.
            if (self != IntPtr.Zero && this.autoDestroy)
            {
                AdEvents_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppressing finalization here keeps the finalizer's warning from printing for
            // objects that were disposed.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// disposing is true only on the Dispose path. Disposing is raised only there, and before
        /// CloseHandle, so handlers can still use Self.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }

                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only prints a warning and does not call Dispose2. A native object that was
        /// never disposed is therefore not destroyed by this class.
        /// </summary>
        ~AdEvents()
        {
            Console.WriteLine("WARNING: Object of type AdEvents was not disposed");
        }

        protected virtual void ConstructNative()
        {
            InitSelf(AdEvents_Construct());
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern GetAppIdFunc AdEvents_GetGetAppId(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetGetAppId(IntPtr self, GetAppIdFunc value);

        /// <summary>
        /// Getting builds a delegate from the function pointer the native side holds. Setting
        /// passes a function pointer for value, so the caller must keep value referenced while
        /// native code may call it.
        /// </summary>
        public GetAppIdFunc GetAppId
        {
            get => AdEvents_GetGetAppId(((INativeReference)this).Self);
            set => AdEvents_SetGetAppId(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern AdAvailableChangedCallback AdEvents_GetOnAdAvailableChanged(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnAdAvailableChanged(IntPtr self, AdAvailableChangedCallback value);

        /// <summary>
        /// Uses the same get/set forwarding and delegate-lifetime rule as GetAppId. The other
        /// callback properties below follow this pattern too.
        /// </summary>
        public AdAvailableChangedCallback OnAdAvailableChanged
        {
            get => AdEvents_GetOnAdAvailableChanged(((INativeReference)this).Self);
            set => AdEvents_SetOnAdAvailableChanged(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern AdViewCallback AdEvents_GetOnAdView(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnAdView(IntPtr self, AdViewCallback value);

        public AdViewCallback OnAdView
        {
            get => AdEvents_GetOnAdView(((INativeReference)this).Self);
            set => AdEvents_SetOnAdView(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern AdFinishedCallback AdEvents_GetOnAdFinished(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnAdFinished(IntPtr self, AdFinishedCallback value);

        public AdFinishedCallback OnAdFinished
        {
            get => AdEvents_GetOnAdFinished(((INativeReference)this).Self);
            set => AdEvents_SetOnAdFinished(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern AdRewardCallback AdEvents_GetOnAdReward(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnAdReward(IntPtr self, AdRewardCallback value);

        public AdRewardCallback OnAdReward
        {
            get => AdEvents_GetOnAdReward(((INativeReference)this).Self);
            set => AdEvents_SetOnAdReward(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern AdErrorCallback AdEvents_GetOnAdError(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnAdError(IntPtr self, AdErrorCallback value);

        public AdErrorCallback OnAdError
        {
            get => AdEvents_GetOnAdError(((INativeReference)this).Self);
            set => AdEvents_SetOnAdError(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern PauseMusicCallback AdEvents_GetOnPauseMusic(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnPauseMusic(IntPtr self, PauseMusicCallback value);

        public PauseMusicCallback OnPauseMusic
        {
            get => AdEvents_GetOnPauseMusic(((INativeReference)this).Self);
            set => AdEvents_SetOnPauseMusic(((INativeReference)this).Self, value);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResumeMusicCallback AdEvents_GetOnResumeMusic(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AdEvents_SetOnResumeMusic(IntPtr self, ResumeMusicCallback value);

        public ResumeMusicCallback OnResumeMusic
        {
            get => AdEvents_GetOnResumeMusic(((INativeReference)this).Self);
            set => AdEvents_SetOnResumeMusic(((INativeReference)this).Self, value);
        }
    }
}
