/*
 * Runs a rewarded-video flow. While online, it disables UI input, gets an ad token that is either
 * already in the inventory or granted after an incentivized video and an ad-transaction sync,
 * claims the reward for that token through the global reward giver, then re-enables input. A
 * connection-status handler is attached only for the length of Start, and it shows an error popup
 * when the connection drops. Subclasses pass the ad section name to the constructor.
 */
using Game.Ads;
using Game.Inventories;
using Game.Items;
using Game.Online;
using Game.Rewards;
using Game.Scripts.Events;
using Ixtarex.Engine;
using System;
using System.Threading.Tasks;
using UserInterface.Screens;

namespace UserInterface.Utils
{
    public abstract class VideoAdSequence<TAdRewardGiver, TAdToken, TReward> 
        where TAdRewardGiver : PricedRewardGiver<TAdToken, TReward> 
        where TAdToken : class, IInventoryItem, new() where TReward : class
    {
        private const string logCategory = "Ads";

        /// <summary>
        /// The ad section passed to ShowIncentivized when a video is requested.
        /// </summary>
        private readonly string section;
        private readonly GameAdsManager gameAdsManager;
        private readonly TransactionHandler transactionHandler;

        protected VideoAdSequence(string section)
        {
            this.section = section;

            gameAdsManager = Root.GetGlobalComponent<GameAdsManager>();
            transactionHandler = Root.GetGlobalComponent<TransactionHandler>();
        }

        /// <summary>
        /// When mayWatchVideo is false, only a token already owned is claimed and no video is
        /// shown. Returns null when offline, when no token is held, or when the claim yields
        /// nothing.
        /// </summary>
        public async Task<TReward> Start(bool mayWatchVideo)
        {
            TReward result = null;
            var easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            await NoInternetHandler.HandleNoInternet(null, () => { if (mayWatchVideo) ShowNoInternetError(false); });

            // The handler is removed again before returning, so drops in the connection are
            // reported only while this sequence runs.
            easyOnline.OnConnectionStatusChanged += EasyOnline_OnConnectionStatusChanged;

            if (easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                // Input stays disabled across both awaits and is re-enabled below even when no
                // token was obtained.
                FlashTools.DisableUiInput();
                var adToken = await ReceiveToken(mayWatchVideo);

                if (adToken != null) result = await ClaimReward(adToken);

                FlashTools.DisableUiInput(false);
            }

            easyOnline.OnConnectionStatusChanged -= EasyOnline_OnConnectionStatusChanged;

            return result;
        }

        private void EasyOnline_OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus connectionStatus)
        {
            if (connectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                gameAdsManager.HideIncentivizeds();
                ShowNoInternetError(true);
            }
        }

        private async Task<TAdToken> ReceiveToken(bool mayWatchVideo)
        {
            TAdToken result = null;
            var token = new TAdToken();
            var inventory = Root.GetGlobalComponent<Inventory>();

            // A token already in the inventory skips the video. For example, with mayWatchVideo
            // false and no token, this block is skipped and the check below returns null.
            if (!inventory.HasItem(token) & mayWatchVideo)
            {
                await IngameLoading.ShowLoadingAsync();
                var videoShown = await gameAdsManager.ShowIncentivized(section);

                if (videoShown)
                {
                    // The inventory is checked again only after this sync, so a failed sync shows
                    // the popup and then yields null.
                    var adsSynced = await transactionHandler.SyncAdTransactions();
                    if (!adsSynced) ShowNoInternetError(true);
                }
                else
                    ShowNoAdAvailableError();

                IngameLoading.HideLoading();
            }

            // A fresh instance is tested with HasItem, so the token returned is this new object
            // rather than the stored item.
            if (inventory.HasItem(token)) result = token;

            return result;
        }

        private async Task<TReward> ClaimReward(TAdToken adToken)
        {
            await IngameLoading.ShowLoadingAsync();

            var rewardGiver = Root.GetGlobalComponent<TAdRewardGiver>();
            TReward reward = null;

            // If the reward giver is not registered, the reward stays null and no popup is shown.
            if (rewardGiver != null)
            {
                reward = await rewardGiver.ClaimReward(adToken);

                // A null reward from the giver is reported to the player as a connection error.
                if (reward == null)
                    ShowNoInternetError(true);
            }

            IngameLoading.HideLoading();

            return reward;
        }

        private void ShowNoAdAvailableError()
        {
            var text = Root.Instance.Localization.FormatString((LocId)"UI.NoAdAvailable");
            Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup(null, text, true, null);
        }

        /// <summary>
        /// Nothing is shown when showPopUp is false.
        /// </summary>
        private void ShowNoInternetError(bool showPopUp)
        {
            if(showPopUp)
            {
                var text = Root.Instance.Localization.FormatString((LocId)"UI.NoInternetError");
                Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup(null, text, true, null);
            }
        }
    }
}
