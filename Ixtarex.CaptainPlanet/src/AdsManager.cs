using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.CaptainPlanet
{
#if __DEBUG__
    [TemplateDebugInfo("GLLTrackingManager")]
#endif
    [TemplateDefineWithTypename("GLAdsManager.getInstance()", Condition = "__IS_ANDROID__")]
    [TemplateDefineWithTypename("adsManager", Condition = "import com.ixtarex.android.ANMP.TordenixBFHM.*;")]
    [TemplateDefineWithTypename("iAdsManager:object", Condition = "@import CaptainPlanetNative;")]
    [TemplateDefine("false", Condition = "__IS_IOS__")]
    public class AdsManager : IDisposable, Engine.INativeReference, Engine.ISystem
    {
        [TemplateIgnore(true)] IntPtr self = IntPtr.Zero;
        bool disposed;
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_Destruct(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static IntPtr AdsManager_Construct(IntPtr adEvents);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_ShowBanner(IntPtr self, IntPtr location);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_ShowInterstitial(IntPtr self, IntPtr location);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.U1)] extern private static bool AdsManager_ShowIncentivized(IntPtr self, IntPtr location);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_ShowOfferwall(IntPtr self, IntPtr location);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_HideAds(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_HideBanners(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_HideInterstitials(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_HideIncentivizeds(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_HideOfferwalls(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static IntPtr AdsManager_GetGLAdsCachedAssetPath(IntPtr self, int adType);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_EnableTracking(IntPtr self);
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)] extern private static void AdsManager_DisableTracking(IntPtr self);

        [TemplateIgnore(true)]
        IntPtr Engine.INativeReference.Self
        {
            get { if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; }
        }

        protected event Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                AdsManager_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// release all objects and release unmanaged resources
        /// </summary>
        void IDisposable.Dispose() { Dispose2(true); GC.SuppressFinalize(this); }
        public void Dispose() { ((IDisposable)this).Dispose(); }
        
        /// <summary>
        /// If autoDestroy is false, your own code must do the releasing "Dispose" in that case
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    var handler = Disposing;
                    if (null != handler)
                        handler();
                }
                CloseHandle();
                disposed = true;
            }
        }

        ~AdsManager()
        {
            Console.WriteLine("WARNING: Object of type AdsManager was not disposed");
        }

        protected virtual void ConstructNative(IntPtr adEvents)
        {
            InitSelf(AdsManager_Construct(adEvents), true);
        }

        public void ShowBanner(string location)
        {
            var nativeSelf = ((Engine.INativeReference)this).Self;
            var ptrlocation = Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(location);
            AdsManager_ShowBanner(nativeSelf, ptrlocation);
            Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptrlocation);
        }

        public void ShowInterstitial(string location)
        {
            var nativeSelf = ((Engine.INativeReference)this).Self;
            var ptrlocation = Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(location);
            AdsManager_ShowInterstitial(nativeSelf, ptrlocation);
            Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptrlocation);
        }

        public bool ShowIncentivized(string location)
        {
            var nativeSelf = ((Engine.INativeReference)this).Self;
            var ptrlocation = Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(location);
            var ret = AdsManager_ShowIncentivized(nativeSelf, ptrlocation);
            Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptrlocation);
            return ret;
        }
        public void ShowOfferwall(string location)
        {
            var nativeSelf = ((Engine.INativeReference)this).Self;
            var ptrlocation = Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(location);
            AdsManager_ShowOfferwall(nativeSelf, ptrlocation);
            Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptrlocation);
        }

        public void HideAds()
        {
            AdsManager_HideAds(((Engine.INativeReference)this).Self);
        }

        public void HideBanners()
        {
            AdsManager_HideBanners(((Engine.INativeReference)this).Self);
        }

        public void HideInterstitials()
        {
            AdsManager_HideInterstitials(((Engine.INativeReference)this).Self);
        }

        public void HideIncentivizeds()
        {
            AdsManager_HideIncentivizeds(((Engine.INativeReference)this).Self);
        }

        public void HideOfferwalls()
        {
            AdsManager_HideOfferwalls(((Engine.INativeReference)this).Self);
        }

        public IntPtr GetGLAdsCachedAssetPath(int adType)
        {
            return AdsManager_GetGLAdsCachedAssetPath(((Engine.INativeReference)this).Self, adType);
        }

        public void EnableTracking()
        {
            AdsManager_EnableTracking(((Engine.INativeReference)this).Self);
        }

        public void DisableTracking()
        {
            AdsManager_DisableTracking(((Engine.INativeReference)this).Self);
        }

        [TemplateIgnore]
        public event AdEvents.AdAvailableChangedCallback OnAdAvailableChanged;
        [TemplateIgnore]
        public event AdEvents.AdViewCallback OnAdView;
        [TemplateIgnore]
        public event AdEvents.AdFinishedCallback OnAdFinished;
        [TemplateIgnore]
        public event AdEvents.AdRewardCallback OnAdReward;
        [TemplateIgnore]
        public event AdEvents.AdErrorCallback OnAdError;
        [TemplateIgnore]
        public event AdEvents.PauseMusicCallback OnPauseMusic;
        [TemplateIgnore]
        public event AdEvents.ResumeMusicCallback OnResumeMusic;

        private bool autoDestroy = true;

        private readonly AdEvents.GetAppIdFunc GetAppIdDelegate = GetAppId;
        private readonly AdEvents.AdAvailableChangedCallback AdAvailableChangedCallbackDelegate = AdAvailableChanged;
        private readonly AdEvents.AdViewCallback AdViewCallbackDelegate = AdView;
        private readonly AdEvents.AdFinishedCallback AdFinishedCallbackDelegate = AdFinished;
        private readonly AdEvents.AdRewardCallback AdRewardCallbackDelegate = AdReward;
        private readonly AdEvents.AdErrorCallback AdErrorCallbackDelegate = AdError;
        private readonly AdEvents.PauseMusicCallback PauseMusicCallbackDelegate = PauseMusic;
        private readonly AdEvents.ResumeMusicCallback ResumeMusicCallbackDelegate = ResumeMusic;

        [Util.Preserve]
        public AdsManager()
        {
            var adEvents = new AdEvents
            {
                GetAppId = GetAppIdDelegate,
                OnAdAvailableChanged = AdAvailableChangedCallbackDelegate,
                OnAdView = AdViewCallbackDelegate,
                OnAdFinished = AdFinishedCallbackDelegate,
                OnAdReward = AdRewardCallbackDelegate,
                OnAdError = AdErrorCallbackDelegate,
                OnPauseMusic = PauseMusicCallbackDelegate,
                OnResumeMusic = ResumeMusicCallbackDelegate
            };

            ConstructNative(((Engine.INativeReference)adEvents).Self);
        }

        

        void Engine.ISystem.OnCreate()
        {
        }

        void Engine.ISystem.OnUpdate(double dt)
        {
        }

        void Engine.ISystem.OnDestroy()
        {
        }

        [TemplateDefineWithTypename("adsManager.GetGLAdsCachedAssetPath(adType)", Condition = "import com.ixtarex.android.ANMP.TordenixBFHM.*;")]
        [TemplateDefine("true", Condition = "__IS_IOS__")]
        public string GLGetGLAdsCachedAssetPath(int adType)
        {
            var strPtr = GetGLAdsCachedAssetPath(adType);
            var str = Engine.MoreMarshal.NativeStringToString(strPtr);
            Engine.MoreMarshal.DestroyNativeString(strPtr);
            return str;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.GetAppIdFunc))]
        static string GetAppId(string name)
        {
            var game = Engine.GameApplication.Instance;
            var cpSettings = game.Settings.GetComponent<CaptainPlanetSettingsComponent>();

            if (null != cpSettings)
            {
                var prop = cpSettings.GetType().GetProperty(name, typeof(string));
                if (prop != null)
                {
                    return prop.GetValue(cpSettings) as string;
                }
            }

            return "";
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.AdAvailableChangedCallback))]
        static void AdAvailableChanged(string location, bool isAvailable)
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnAdAvailableChanged;
            if (null != handler) { handler(location, isAvailable); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.AdViewCallback))]
        static void AdView(AdType adType, AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnAdView;
            if (null != handler) { handler(adType, adProvider, location, uuid, campaignID, creativeID); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.AdFinishedCallback))]
        static void AdFinished(AdType adType, AdProvider adProvider, string location, string uuid, int campaignID, int creativeID)
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnAdFinished;
            if (null != handler) { handler(adType, adProvider, location, uuid, campaignID, creativeID); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.AdRewardCallback))]
        static void AdReward(AdType adType, AdProvider adProvider, bool rewardDelivered, string rewardName, string locationName, string uuid, int campaignID, int creativeID)
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnAdReward;
            if (null != handler) { handler(adType, adProvider, rewardDelivered, rewardName, locationName, uuid, campaignID, creativeID); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.AdErrorCallback))]
        static void AdError(AdType adType, string location)
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnAdError;
            if (null != handler) { handler(adType, location); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.PauseMusicCallback))]
        static void PauseMusic()
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnPauseMusic;
            if (null != handler) { handler(); }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AdEvents.ResumeMusicCallback))]
        static void ResumeMusic()
        {
            var adManager = Engine.GameApplication.Instance.GetSystem<AdsManager>();
            var handler = adManager.OnResumeMusic;
            if (null != handler) { handler(); }
        }
    }
}
