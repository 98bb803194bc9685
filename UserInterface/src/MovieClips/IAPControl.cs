/*
 * Drives in-app purchases for a store item control and handles the results that come back from the
 * transaction system. Each control loads its item's icon while it is on the stage, reloads it when
 * the IAP manager reports downloaded assets, and cancels the pending load when it leaves.
 * BuyIapItem goes through the no-internet check, blocks input, asks the IAP manager to buy, and on
 * success shows a loading overlay guarded by a static watcher count. The static result handlers
 * lift that overlay, wait for online play mode, then show rewards or an error and adjust the menu
 * stack. While the game stays in real-time connection, the watcher loop also polls the connection.
 * If the connection changes, it lifts the overlay and pops the top menu.
 */
using System;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Controls;
using System.Linq;
using UserInterface.Screens;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using System.Diagnostics;
using UserInterface.Screens.RewardSummaries;
using UserInterface.Components;
using Game.Online;
using Game.Scripts.Events;
using Game.Rewards;
using Game.Components.PiggyBank;
using Game.Items;
using Game.Components;
using Game.Tracking;

namespace UserInterface.MovieClips
{
    [BindComponent]
    public abstract class IAPControl : Ixtarex.Engine.UI.Controls.Control
    {
        public MovieClip render;


        /// <summary>
        /// Token for the current icon load only; every RefreshIcon cancels it and makes a new one.
        /// </summary>
        private CancellationTokenSource irisCancellationTokenSource;
        /// <summary>
        /// Static, so a single connection watcher loop is shared by all controls.
        /// </summary>
        private static CancellationTokenSource watchConnectionTokenSource;
        protected IapStoreItem StoreItem;
        public string EntryId => StoreItem?.EntryId;

        public abstract void SetEnable(bool enable);

        /// <summary>
        /// With a null item no stage handlers are hooked, so the icon never loads and EntryId stays
        /// null.
        /// </summary>
        public IAPControl(IapStoreItem item)
        {
            StoreItem = item;
            if (StoreItem != null)
            {
                AddedToStage += OnAddedToStage;
                RemovedFromStage += OnRemovedFromStage;
            }
        }

        public virtual void OnAddedToStage(object sender, EventArgs e)
        {
            if (GameApplication.Instance.GetSystem<IAPManager>() is IAPManager manager)
            {
                manager.OnAssetsDownloaded += RefreshIcon;
            }

            RefreshIcon();
        }

        /// <summary>
        /// Unsubscribing here matches the subscription in OnAddedToStage; without it a detached
        /// control would keep reloading its icon on every asset download.
        /// </summary>
        public virtual void OnRemovedFromStage(object sender, EventArgs e)
        {
            irisCancellationTokenSource?.Cancel();

            if (GameApplication.Instance.GetSystem<IAPManager>() is IAPManager manager)
            {
                manager.OnAssetsDownloaded -= RefreshIcon;
            }
        }

        /// <summary>
        /// Cancelling first keeps an older, slower load from finishing after a newer one. If render
        /// is null a token is still created but nothing loads.
        /// </summary>
        public void RefreshIcon()
        {
            irisCancellationTokenSource?.Cancel();
            irisCancellationTokenSource = new CancellationTokenSource();

            if (render != null)
            {
                MoreAsync.FireAndForgetTask(FlashTools.LoadIrisAssetAsync(StoreItem.Icon, render, irisCancellationTokenSource.Token));
            }
        }

        /// <summary>
        /// The RPC waits up to 10 * 1000 = 10000 ms, and a cancellation from it is swallowed, so
        /// the purchase request is still sent. The screen enum is passed to the manager as its int
        /// value. The overlay started on success stays up until a transaction result or the watcher
        /// loop lifts it.
        /// </summary>
        public void BuyIapItem(GameTrackingComponent.Screen purchaseLocation)
        {
            HandleNoInternet(async () =>
            {
                using (FlashTools.BlockInput(this))
                {
                    try
                    {
                        await TypedNetworkMessage<object>.SendRPC(Game.Online.ENetworkMessageType.FreebieScratch, 0, 10 * 1000);
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    {
                    }

                    var succeeded = GameApplication.Instance.GetSystem<IAPManager>().BuyIapItem(StoreItem.EntryId, (int)purchaseLocation);

                    if (succeeded)
                    {
                        StartWatchingConnectionStatus();
                    }
                }               
            });
        }

        /// <summary>
        /// An async void wrapper, so callers neither await it nor see its exceptions; OnSuccess
        /// runs only when NoInternetHandler invokes its callback.
        /// </summary>
        private async void HandleNoInternet(Action OnSuccess = null)
        {
            await NoInternetHandler.HandleNoInternet(() => { OnSuccess?.Invoke(); });
        }

        /// <summary>
        /// Counts StartWatchingConnectionStatus calls not yet matched by
        /// StopWatchingConnectionStatus; the loop is cancelled only when it reaches zero.
        /// </summary>
        private static int numOfWatchers = 0;
        /// <summary>
        /// Every call shows the loading overlay, but only the call that finds the count at zero
        /// starts a loop. Two purchases give one loop and a count of 2.
        /// </summary>
        public static void StartWatchingConnectionStatus()
        {
            IngameLoading.ShowLoading();
            if (numOfWatchers == 0)
            {
                watchConnectionTokenSource = new CancellationTokenSource();
                MoreAsync.FireAndForgetTask(WatchConnectionStatus(watchConnectionTokenSource.Token));
            }

            ++numOfWatchers;
        }

        /// <summary>
        /// Polls every 2 s while the world is not offline and the status is RealTime. When either
        /// condition changes, it lifts the overlay and pops the top menu. A cancelled token throws
        /// out of Task.Delay or ThrowIfCancellationRequested, so on cancel neither the overlay
        /// removal nor the pop runs.
        /// </summary>
        private static async Task WatchConnectionStatus(CancellationToken token)
        {
            var easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            var tm = Root.GetGlobalComponent<TimeManager>();

            // Wait 2 seconds between checks
            int pingDelayMS = 2000;
            while (GameApplication.Instance.World.PlayMode != PlayMode.Offline && easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.RealTime)
            {
                await Task.Delay(pingDelayMS, token);
                token.ThrowIfCancellationRequested();
                await easyOnline.CheckConnectionStatus();
                token.ThrowIfCancellationRequested();
            }

            StopBlockingUser();

            Root.Instance.MenuStack.Pop();
        }

        /// <summary>
        /// A count of 2 drops to 1 and returns with the loop still running. From 1 or 0 it cancels
        /// the loop, and the reset stops a count of 0 from staying at -1.
        /// </summary>
        private static void StopWatchingConnectionStatus()
        {
            --numOfWatchers;
            if (numOfWatchers > 0) return;

            watchConnectionTokenSource?.Cancel();
            numOfWatchers = 0;
        }

        private static void StopBlockingUser()
        {
            StopWatchingConnectionStatus();
            IngameLoading.HideLoading();
        }


        /// <summary>
        /// A null or unsuccessful Iap result becomes a failure with an empty entry id and no
        /// rewards. Gift results are ignored here and leave the overlay in place.
        /// </summary>
        public static void OnTransactionFinishedWithResult(SyncTransactionResult transactionResult, TransactionHandler.TransactionType transactionType, string entryId, int errorCode, string errorMessage)
        {
            switch (transactionType)
            {
                case TransactionHandler.TransactionType.Iap:
                    if (transactionResult?.IsSuccessful ?? false)
                    {
                        OnIapFinishedWithResult(true, entryId, errorCode, errorMessage, transactionResult.IsRefunded, transactionResult.Rewards);
                    }
                    else
                    {
                        OnIapFinishedWithResult(false, string.Empty, errorCode, errorMessage, false, null);
                    }
                    break;

                case TransactionHandler.TransactionType.Gift:
                    break;

                case TransactionHandler.TransactionType.DynamicGift:
                    OnDynamicGiftFinishedWithResult(transactionResult, errorMessage);
                    break;
            }
        }

        /// <summary>
        /// The overlay is lifted before either outcome. On failure, errorMessage is passed to
        /// FormatString as a localization key for the OK popup.
        /// </summary>
        private static void OnDynamicGiftFinishedWithResult(SyncTransactionResult transactionResult, string errorMessage)
        {
            StopBlockingUser();
            if (transactionResult?.IsSuccessful ?? false)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_daily_login_bonus");

                if (transactionResult.Rewards != null)
                {
                    var rewardScreen = RewardScreenFactory.CreateFromData(new Data()
                    {
                        EntryId = string.Empty,
                        Rewards = transactionResult.Rewards,
                        TitleId = "UI.DynamicGiftReceivedTitle"
                    });
                    Root.Instance.MenuStack.Push(rewardScreen);
                }
            }
            else
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_negative");
                string m_Message = Root.Instance.Localization.FormatString(errorMessage);
                Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(null, m_Message, true, null);
            }
        }

        /// <summary>
        /// The IAP screen gets the outcome flag; if there is none, the Offers screen is used
        /// instead, and purchaseScreen may end up null. Nothing below runs, and the overlay stays,
        /// until the world's play mode is Online again.
        /// </summary>
        private static async void OnIapFinishedWithResult(bool successful, string entryId, int errorCode, string errorMessage, bool isRefund, System.Collections.Generic.IReadOnlyList<Game.Rewards.QuantifiedReward> rewards)
        {
            UIMenu purchaseScreen = Root.Instance.MenuStack.GetMenuByType<IAP>();
            if (purchaseScreen is IAP iapScreen)
            {
                iapScreen.Successful = successful;
            }

            else
            {
                purchaseScreen = Root.Instance.MenuStack.GetMenuByType<Offers>();
            }

            await GameApplication.Instance.World.WaitUntil(() => (GameApplication.Instance.World.PlayMode == PlayMode.Online));

            if (successful)
            {
                //Once we do not have an internet failure, we should send a message to the server to let the server know our transaction went through.
                //Mainly used to override the saved action in the backend in case of internet failure at the exact time of the mid-mission game save.
                //Potentially it overrides the saved action to 0 (nullaction).
                try
                {
                    // A cancellation here is ignored, so the reward flow still runs.
                    await TypedNetworkMessage<object>.SendRPC(Game.Online.ENetworkMessageType.PlayerIdle, 0, 0);
                }
                catch (OperationCanceledException)
                {
                }

                StopBlockingUser();
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_daily_login_bonus");
                System.Collections.Generic.IReadOnlyList<Game.Rewards.QuantifiedReward> purchasedRewards = null;

                // A piggy bank reward takes precedence over a battle pass reward. If its Use
                // returns false, purchasedRewards stays null and no reward screen appears.
                if (rewards.FirstOrDefault(qr => qr.Reward.Id == "PiggyBank") is QuantifiedReward piggyReward)
                {
                    if ((piggyReward.Reward as PiggyBankItem).Use())
                    {
                        purchasedRewards = Root.GetGlobalComponent<Game.Components.PiggyBank.PiggyBankManager>().ClaimReward();
                    }
                }
                else
                if (rewards.FirstOrDefault(qr => qr.Reward.Id == "SideProgressBattlePass") is QuantifiedReward battlePassItem)
                {
                    // A battle pass purchase redirects the top menu instead of showing a reward
                    // screen.
                    if ((battlePassItem.Reward as BattlePassItem).Use())
                    {
                        var menu = Root.Instance.MenuStack.Top as UIMenu;
                        menu.Redirect(new Screens.BattlePass.Redirection(justPurchased: true));
                    }
                }
                else
                {
                    purchasedRewards = rewards;
                }

                if (purchasedRewards != null)
                {
                    var rewardScreen = RewardScreenFactory.CreateFromData(new Data()
                    {
                        EntryId = entryId,
                        Rewards = purchasedRewards,
                        TitleId = isRefund ? "UI.RefundSuccessfulTitle" : "UI.PurchaseSummaryTitle"
                    });
                    // When the purchase screen is on top, the reward screen replaces it; otherwise
                    // it is pushed over the current top.
                    if (Root.Instance.MenuStack.Top == purchaseScreen)
                        Root.Instance.MenuStack.Switch(rewardScreen);
                    else
                        Root.Instance.MenuStack.Push(rewardScreen);
                }
            }
            else
            {
                StopBlockingUser();

                // With errorCode -19 no sound or popup appears, but the purchase screen is still
                // removed below.
                if (errorCode != -19)
                {
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_negative");

                    string message, code;

                    // && binds tighter than ||. So this is either a code from -45 to -43, or code
                    // 0 with a non-empty message, and both show the localized errorMessage with
                    // the bare code.
                    if (-45 <= errorCode && errorCode <= -43 || (errorCode == 0 && !string.IsNullOrEmpty(errorMessage)))
                    {
                        message = Root.Instance.Localization.FormatString(errorMessage);
                        code = errorCode.ToString();
                    }
                    else
                    {
                        message = Root.Instance.Localization.FormatString("UI.IAPTransactionFailed");
                        // For errorMessage "X" and errorCode -7 this formats "\n (X[-7])" before
                        // localizing it.
                        code = Root.Instance.Localization.FormatString(string.Format("\n ({0}[{1}])", errorMessage, errorCode));
                    }

                    Root.GetGlobalComponent<EventManager>().UI_ShowTransactionFailed?.Invoke(null, message, code);
                }

                if (purchaseScreen != null)
                    Root.Instance.MenuStack.Remove(purchaseScreen);
            }
        }
    }
}
