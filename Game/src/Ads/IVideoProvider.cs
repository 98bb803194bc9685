/*
 * Source of rewarded videos per section: availability checks, change notifications, and an
 * awaitable show that yields success.
 */
using System;
using System.Threading.Tasks;

namespace Game.Ads
{
    public interface IVideoProvider
    {
        event Action<string, bool> OnVideoAvailabilityChanged;
        bool IsVideoAvailable(string section);
        Task<bool> ShowVideo(string section);
    }
}
