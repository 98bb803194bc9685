/*
 * Wraps the application's AdsManager for rewarded videos. It keeps the set of sections whose video
 * is currently available, and it turns the manager's finished and error callbacks into the result
 * of an awaitable ShowVideo. The manager's locations are the section name with "enter_section_" in
 * front, so the prefix is added when showing and stripped when availability changes. Event
 * handlers are attached in the constructor, and Dispose must detach them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.Ads
{
    public class AdVideoProvider : IVideoProvider, IDisposable
    {
        private readonly AdsManager adsManagerSystem;
        private readonly HashSet<string> availableVideos = new HashSet<string>();
        /// <summary>
        /// Pending result of the current ShowVideo. Only one is tracked, so a new call replaces it.
        /// </summary>
        private TaskCompletionSource<bool> incentivizedCompletionSource;
        
        public event Action<string, bool> OnVideoAvailabilityChanged;

        public AdVideoProvider()
        {
            adsManagerSystem = GameApplication.Instance.GetSystem<AdsManager>();
            adsManagerSystem.OnAdAvailableChanged += AdsManagerSystem_OnAdAvailableChanged;
            adsManagerSystem.OnAdFinished += AdsManagerSystem_OnAdFinished;
            adsManagerSystem.OnAdError += AdsManagerSystem_OnAdError;
        }
        
        public void Dispose()
        {
            adsManagerSystem.OnAdAvailableChanged -= AdsManagerSystem_OnAdAvailableChanged;
            adsManagerSystem.OnAdFinished -= AdsManagerSystem_OnAdFinished;
            adsManagerSystem.OnAdError -= AdsManagerSystem_OnAdError;
        }

        public bool IsVideoAvailable(string section)
        {
            return availableVideos.Contains(section);
        }

        public async Task<bool> ShowVideo(string section)
        {
            // RunContinuationsAsynchronously keeps the code after the await from running inline
            // inside the ad manager callback that completes the source.
            incentivizedCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var success = adsManagerSystem.ShowIncentivized("enter_section_" + section);
            if (success)
            {
                success = await incentivizedCompletionSource.Task;
                incentivizedCompletionSource = null;
            }

            return success;
        }

        private void AdsManagerSystem_OnAdAvailableChanged(string location, bool isAvailable)
        {
            var section = LocationToSection(location);
            bool availabilityChanged;
            if (isAvailable)
            {
                // HashSet.Add and Remove return false when nothing changed, so a duplicate report
                // raises no event.
                availabilityChanged = availableVideos.Add(section);
            }
            else
            {
                availabilityChanged = availableVideos.Remove(section);
            }

            if (availabilityChanged)
            {
                OnVideoAvailabilityChanged?.Invoke(section, isAvailable);
            }
        }
        
        string LocationToSection(string location)
        {
            // Drops the first 14 characters without checking them, so "enter_section_IV_Lottery"
            // becomes "IV_Lottery". A string shorter than the prefix makes String.Remove throw.
            return location.Remove(0, "enter_section_".Length);
        }
        
        private void AdsManagerSystem_OnAdFinished(AdType adType, AdProvider adProvider, string location, string uuid, int campaignId, int creativeId)
        {
            if (adType == AdType.ADS_INCENTIVISED)
            {
                incentivizedCompletionSource?.TrySetResult(true);
            }
        }
        
        private void AdsManagerSystem_OnAdError(AdType adType, string location)
        {
            if (adType == AdType.ADS_INCENTIVISED)
            {
                incentivizedCompletionSource?.TrySetResult(false);
            }
        }
    }
}
