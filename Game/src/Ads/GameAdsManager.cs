/*
 * Connects the world to the application's AdsManager. On creation it enables tracking, subscribes
 * to the ad view, finish, reward, error and music callbacks, and creates the video provider used
 * for rewarded videos. Each callback is re-posted to World.Context, so Crashlytics keys, the
 * OnReward event and audio pausing run there rather than inside the AdsManager callback itself.
 * Banners and interstitials go straight to AdsManager, while rewarded videos and their
 * availability go through the IVideoProvider. OnDestroy disposes the provider and detaches all
 * handlers.
 */
using System;
using Game.BoardElements;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.VSS;
using System.Threading.Tasks;
using Game.Utils;

namespace Game.Ads
{
    /// <summary>
    /// Event data for a change in the rewarded-video availability of one section.
    /// </summary>
    public class VideoAvailabilityChangedEventArgs : EventArgs
    {
        public string Section { get; }
        public bool IsAvailable { get; }
        
        public VideoAvailabilityChangedEventArgs(string section, bool isAvailable)
        {
            Section = section;
            IsAvailable = isAvailable;
        }
    }

    [Component("Ads/Ads manager")]
    public class GameAdsManager : Component, IFastAccess
    {
        public event EventHandler<VideoAvailabilityChangedEventArgs> OnVideoAvailabilityChanged;
        public event EventHandler OnReward;

        private AdsManager adsManagerSystem;
        private IVideoProvider videoProvider;
    
        protected override void OnCreate()
        {
            adsManagerSystem = World.GetApplicationSystem<AdsManager>();
            adsManagerSystem.EnableTracking();
            adsManagerSystem.OnAdView += AdsManagerSystem_OnAdView;
            adsManagerSystem.OnAdFinished += AdsManagerSystem_OnAdFinished;
            adsManagerSystem.OnAdReward += AdsManagerSystem_OnAdReward;
            adsManagerSystem.OnAdError += AdsManagerSystem_OnAdError;
            adsManagerSystem.OnPauseMusic += AdsManagerSystem_OnPauseMusic;
            adsManagerSystem.OnResumeMusic += AdsManagerSystem_OnResumeMusic;

            InitVideoProvider();
        }

        private void InitVideoProvider()
        {
            // With false, CreateVideoProvider returns an AdVideoProvider here.
            var freeVideoTokens = false;
            UpdateVideoProvider(freeVideoTokens);
        }

        private void UpdateVideoProvider(bool freeVideoTokens)
        {
            // The old provider is disposed first, so an AdVideoProvider's AdsManager subscriptions
            // are released before the replacement is created.
            DestroyVideoProvider();
            videoProvider = CreateVideoProvider(freeVideoTokens);
            videoProvider.OnVideoAvailabilityChanged += RaiseVideoAvailabilityChanged;
        }

        private void RaiseVideoAvailabilityChanged(string section, bool isAvailable)
        {
            // Availability changes are forwarded on World.Context, with this manager as the
            // sender.
            World.Context.Post(() => OnVideoAvailabilityChanged?.Invoke(this, new VideoAvailabilityChangedEventArgs(section, isAvailable)));
        }

        private IVideoProvider CreateVideoProvider(bool isFree)
        {
            if (isFree)
            {
                // The fake provider grants tokens without showing an ad.
                return new FakeVideoProvider();
            }
            else
            {
                return new AdVideoProvider();
            }
        }

        protected override void OnDestroy()
        {
            DestroyVideoProvider();

            // Detaches every handler attached in OnCreate, so AdsManager no longer calls into this
            // component.
            adsManagerSystem.OnAdView -= AdsManagerSystem_OnAdView;
            adsManagerSystem.OnAdFinished -= AdsManagerSystem_OnAdFinished;
            adsManagerSystem.OnAdReward -= AdsManagerSystem_OnAdReward;
            adsManagerSystem.OnAdError -= AdsManagerSystem_OnAdError;
            adsManagerSystem.OnPauseMusic -= AdsManagerSystem_OnPauseMusic;
            adsManagerSystem.OnResumeMusic -= AdsManagerSystem_OnResumeMusic;
            adsManagerSystem = null;
        }

        private void DestroyVideoProvider()
        {
            (videoProvider as IDisposable)?.Dispose();
            videoProvider = null;
        }

        private string LocationToSection(string location)
        {
            return location.Remove(0, "enter_section_".Length);
        }

        private void AdsManagerSystem_OnAdView(AdType adType, AdProvider adProvider, string location, string uuid, int campaignId, int creativeId)
        {
            World.Context.Post(() =>
            {
                // Records the ad being shown as a comma-separated Crashlytics custom key, so a
                // crash during the ad carries its details. OnAdFinished resets the key to an empty
                // string.
                FirebaseCrashlytics.Instance.SetCustomKey("Current Ad", $"{adType},{adProvider},{location},{uuid},{campaignId},{creativeId}");
            });
        }
        
        private void AdsManagerSystem_OnAdFinished(AdType adType, AdProvider adProvider, string location, string uuid, int campaignId, int creativeId)
        {
            World.Context.Post(() =>
            {
                FirebaseCrashlytics.Instance.SetCustomKey("Current Ad", "");
            });
        }
        
        private void AdsManagerSystem_OnAdReward(AdType adType, AdProvider adProvider, bool rewardDelivered, string rewardName, string locationName, string uuid, int campaignID, int creativeID)
        {
            World.Context.Post(() =>
            {
                OnReward?.Invoke(this, EventArgs.Empty);
            });
        }

        private void AdsManagerSystem_OnAdError(AdType adType, string location)
        {
            World.Context.Post(() =>
            {
            });
        }

        private void AdsManagerSystem_OnPauseMusic()
        {
            World.Context.Post(() =>
            {
                // The null-conditional call skips pausing when the world has no
                // AudioContextComponent.
                World.GetGlobalComponent<AudioContextComponent>()?.PauseAudioRendering();
            });
        }
        
        private void AdsManagerSystem_OnResumeMusic()
        {
            World.Context.Post(() =>
            {
                World.GetGlobalComponent<AudioContextComponent>()?.ResumeAudioRendering();
            });
        }

        public void ShowBanner(string section)
        {
            // A section becomes an AdsManager location by adding the "enter_section_" prefix, the
            // same way AdVideoProvider does it.
            adsManagerSystem.ShowBanner("enter_section_" + section);
        }

        public void ShowInterstitial(string section)
        {
            adsManagerSystem.ShowInterstitial("enter_section_" + section);
        }

        public async Task<bool> ShowIncentivized(string section)
        {
            // The screen is kept on while the video plays and released once the ShowVideo task
            // completes, whether it returns true or false.
            PlatformInfo.KeepScreenOn(true);
            // Goes through the provider, so with a FakeVideoProvider no ad is shown and tokens are
            // granted instead.
            var videoShown = await videoProvider.ShowVideo(section);
            PlatformInfo.KeepScreenOn(false);
            
            return videoShown;
        }


        public void HideBanners()
        {
            adsManagerSystem.HideBanners();
        }

        public void HideInterstitials()
        {
            adsManagerSystem.HideInterstitials();
        }
        
        public void HideIncentivizeds()
        {
            adsManagerSystem.HideIncentivizeds();
        }

        public void HideAllAds()
        {
            HideBanners();
            HideInterstitials();
            HideIncentivizeds();
        }

        public bool IsVideoAvailable(string section)
        {
            // Delegates to the current provider. The fake provider always answers true.
            return videoProvider.IsVideoAvailable(section);
        }
    }
}
