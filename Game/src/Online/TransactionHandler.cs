/*
 * Reconciles in-app purchases, dynamic gifts and ad rewards with the server: each sync sends an
 * RPC, grants the acknowledged rewards through RewardFacade, records the result in save data and
 * raises tracking events. IAP results arrive from the IAP manager's callback, which is subscribed
 * only between OnStart and OnStop. Pending-transaction messages are routed by source: IAP ids are
 * queued on the IAP manager, gift ids on FirebaseGameComponent, and ads are synced right away.
 * SyncTransaction is shared by IAP and gifts; it waits for a connectivity check, blocks concurrent
 * handling of the same id, and writes a pending marker to storage before the RPC.
 */
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Firebase;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Rewards;
using Newtonsoft.Json.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Tracking.DataClasses;
using Game.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Online {
    public class TransactionHandler : Component
    {
        #region CONST
        /// <summary>
        /// Serves both as the argument of the ad source sync RPC and as the "source" value that
        /// TransactionTypeOf maps to Ad.
        /// </summary>
        private const string kAdsSource = "ads";
        #endregion
        #region FIELDS

        private IAPManager iapManager;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Keys are the prefixed id, a colon and the entry id, e.g. "ecomm_T1:E1". A key exists
        /// only while SyncTransaction awaits its RPC, so a second sync of the same key meanwhile
        /// returns FailedResult instead of granting twice.
        /// </summary>
        public HashSet<string> TransactionsBeeingHandled { get; } = new HashSet<string>();

        #endregion
        
        /// <summary>
        /// TransactionTypeOf maps incoming source strings onto Iap, Ad or DynamicGift.
        /// </summary>
        public enum TransactionType {
            Iap,
            Ad,
            DynamicGift,
            Gift
        }

        #region LIFECYCLE
        public sealed override void OnStart() {
            iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            iapManager.OnTransactionFinished += OnTransactionFinished;
        }

        /// <summary>
        /// Unsubscribes from the same instance OnStart subscribed to before dropping the reference.
        /// </summary>
        public sealed override void OnStop() {
            iapManager.OnTransactionFinished -= OnTransactionFinished;
            iapManager = null;
        }
        #endregion

        /// <summary>
        /// The sync runs only when both ids are non-empty; otherwise syncResult stays null and
        /// listeners still get the event. The message passed on is errorMessage, or errorString
        /// when errorMessage is empty.
        /// </summary>
        private async void OnTransactionFinished(string entryId, string ecommTransactionId, int errorCode, string errorMessage, string errorString) {
            //based on the verification warehouse callback we might not have a successful result
            var eventManager = World.GetGlobalComponent<EventManager>();
            SyncTransactionResult syncResult = null;

            if (!string.IsNullOrEmpty(entryId) && !string.IsNullOrEmpty(ecommTransactionId)) {
                // The "ecomm_" prefix turns transaction "T1" into "ecomm_T1", which is the id sent
                // to the server and stored in HandledTransactions.
                syncResult = await SyncTransaction(ecommTransactionId, entryId, "ecomm_", TransactionType.Iap);
            }

            eventManager.OnTransactionFinishedWithResult?.Invoke(syncResult, TransactionType.Iap, entryId, errorCode, string.IsNullOrEmpty(errorMessage) ? errorString : errorMessage);
        }

        /// <summary>
        /// Returns FailedResult rather than null whenever there is no connection, the key is
        /// already in flight, the transaction was already processed, the RPC is cancelled or the
        /// ack does not parse. Rewards are granted inside ParseSyncAck, and tracking runs only on a
        /// successful result.
        /// </summary>
        private async Task<SyncTransactionResult> SyncTransaction(string transactionId, string entryId, string transactionPrefix, TransactionType transactionType) {
            SyncTransactionResult result = null;
            string transactionIdWithPrefix = transactionPrefix + transactionId;

            // A subscriber to OnHandleNoInternet must complete this source; with no subscriber the
            // await does not finish. RunContinuationsAsynchronously keeps the rest of this method
            // from running inline inside that subscriber's SetResult call.
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            World.GetGlobalComponent<EventManager>().OnHandleNoInternet?.Invoke(source);
            await source.Task;
            
            // A false result skips the RPC and all save changes, so result stays null and
            // FailedResult is returned.
            if (source.Task.Result) {
                var pendingTransactionId = transactionIdWithPrefix + ":" + entryId;

                if(TransactionsBeeingHandled.Contains(pendingTransactionId)) {
                    //also added as a pending transaction
                    return SyncTransactionResult.FailedResult;
                }
                
                try {
                    // isPending matches any stored pending entry that starts with the prefixed id,
                    // whatever entry id it was stored with.
                    var isProcessed = World.GetGlobalComponent<OnlineOnlyComponent>().SaveData.HandledTransactions.ContainsKey(transactionIdWithPrefix);
                    var isPending = World.GetGlobalComponent<PlayerSave>().PendingTransactions.Any(id =>id.StartsWith(transactionIdWithPrefix));

                    // The pending marker is written to storage before the RPC, so it is already
                    // persisted if the app stops before the ack arrives.
                    if (!isProcessed && !isPending) {
                        World.GetGlobalComponent<PlayerSave>().PendingTransactions.Add(pendingTransactionId);
                        World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll(); //save as soon as possible
                    }
                    
                    // Added whether or not the marker was stored; the finally block always removes
                    // it, including on cancellation.
                    TransactionsBeeingHandled.Add(pendingTransactionId);
                    // The as-cast yields null for any reply that is not a MessageJsonParam, which
                    // leaves result null.
                    var ack = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.SYNC_TRANSACTION, transactionIdWithPrefix, 0) as MessageJsonParam;
                    
                    // For an already processed id the ack is ignored, so its rewards are not
                    // granted a second time.
                    if (!isProcessed && ack != null) {
                        result = ParseSyncAck(ack.Value);
                        World.GetGlobalComponent<PlayerSave>().PendingTransactions.Remove(pendingTransactionId);

                        // Only an ack with content is recorded as handled. An empty ack still
                        // clears the pending marker but leaves the id unrecorded, so a later sync
                        // still sees isProcessed as false.
                        if (ack.Value.HasValues) {
                            World.GetGlobalComponent<OnlineOnlyComponent>().SaveData.HandledTransactions.Add(transactionIdWithPrefix, DateTimeOffset.MinValue);
                        }

                        World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                    }
                }
                catch (TaskCanceledException) { }
                finally { 
                    TransactionsBeeingHandled.Remove(pendingTransactionId); 
                }
            }

            // A refund reverses tracked gold and sends a refund event; otherwise the granted
            // rewards are tracked as income.
            if (result?.IsSuccessful == true) {
                if(result.IsRefunded) {
                    TrackIAPRefund(result);
                }
                else {
                    TrackRewards(result.Rewards, transactionId, transactionType);
                }

                World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }

            return result ?? SyncTransactionResult.FailedResult;
        }

        /// <summary>
        /// Reads two ack shapes. With source "transaction" or "dynamic_gift", items is an array of
        /// {"item","quantity"} objects. Otherwise items is an object mapping reward id to amount,
        /// e.g. {"Gold":100} grants 100 Gold. A "refunded_id" value marks the object form as a
        /// refund and copies its price, currency, content id and the Gold amount into the result.
        /// Any other shape yields FailedResult.
        /// </summary>
        private SyncTransactionResult ParseSyncAck(JToken ack) {
            SyncTransactionResult result = null;

            if (ack.SafeGetString("source", "") == "transaction" || ack.SafeGetString("source", "") == "dynamic_gift") {
                if (ack["items"] is JArray items) {
                    var addedRewards = AddRewards(items, "item", "quantity");
                    result = new SyncTransactionResult(addedRewards);
                }
            }
            else {
                if (ack["items"] is JObject items) {
                    var addedRewards = AddRewards(items);
                    result = new SyncTransactionResult(addedRewards);

                    if (ack["refunded_id"] is JValue value) {
                        result.IsRefunded = true;
                        result.TransactionID = value.ToString();
                        result.CurrencyCode = ack["currency"].ToString();
                        result.ContentID = ack["content_id"].ToString();
                        result.HardCurrencyRefunded = (int)items["Gold"];
                        result.PricePaid = (float)ack["price"];
                    }
                }
            }

            return result ?? SyncTransactionResult.FailedResult;
        }

        /// <summary>
        /// Each property name is a reward id and its value is cast to int. Rewards for which
        /// RewardFacade.Add returns null are left out of the list; listed amounts are the requested
        /// ones.
        /// </summary>
        private List<QuantifiedReward> AddRewards(JObject items) {
            var addedRewards = new List<QuantifiedReward>();
            var rewardFacade = World.GetGlobalComponent<RewardFacade>();

            foreach (var rewardAmountPair in items) {
                var id = rewardAmountPair.Key;
                var amount = (int)rewardAmountPair.Value;

                var reward = rewardFacade.Add(id, amount);
                if (reward != null) {
                    addedRewards.Add(new QuantifiedReward(reward, amount, true));
                }
            }
            return addedRewards;
        }

        /// <summary>
        /// Missing keys fall back to "" and 0, and these values are still passed to
        /// RewardFacade.Add.
        /// </summary>
        private List<QuantifiedReward> AddRewards(JArray items, string nameKey, string amountKey) {
            var addedRewards = new List<QuantifiedReward>();
            var rewardFacade = World.GetGlobalComponent<RewardFacade>();

            foreach (var rewardAmountPair in items) {
                var id = rewardAmountPair.SafeGetString(nameKey, "");
                var amount = rewardAmountPair.SafeGetInt(amountKey, 0);

                var reward = rewardFacade.Add(id, amount);
                if (reward != null) {
                    addedRewards.Add(new QuantifiedReward(reward, amount, true));
                }
            }
            return addedRewards;
        }

        /// <summary>
        /// Gold is not put into the tracking args; it is added to the PurchasedGold counter
        /// instead. Other rewards whose id parses as an ItemName fill numbered slots, and
        /// unparsable ids are skipped. For example, Gold×100, A×5 and B×2 (A and B parsable) add
        /// 100 to PurchasedGold, fill slots 01 and 02, and leave trackItemIndex at 3.
        /// </summary>
        private void TrackRewards(IReadOnlyList<QuantifiedReward> rewards, string ecommTransactionId, TransactionType transactionType) {
            var incomeArgs = new CurrencyItemIncomeArgs();
            int trackItemIndex = 1;
            foreach (var reward in rewards) {
                var trackingItemNameIfAny = GetTrackingItemName(reward.Reward);
                if (trackingItemNameIfAny == GameTrackingComponent.ItemName.GOLD) {
                    // Gold is proccessed by the Economy so only save it now
                    World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount.TryGetValue(CurrencyType.PurchasedGold, out var previousGoldAmount);
                    // A missing or negative stored amount is replaced by the reward amount rather
                    // than added to.
                    if (previousGoldAmount is null || previousGoldAmount < 0)
                        World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] = reward.Amount;
                    else
                        World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] += reward.Amount;
                }
                else if (trackingItemNameIfAny is { } trackingItemName) {
                    FillTrackingArgs(incomeArgs, trackItemIndex, trackingItemName, reward.Amount);
                    trackItemIndex++;
                }
            }

            // The income event is sent only when at least one non-gold item filled a slot;
            // gold-only rewards send nothing.
            var hasReward = trackItemIndex > 1;
            if (hasReward) {
                incomeArgs.progress_index = TrackingHelperFunctions.GetPlayerProgress();
                // Any type other than DynamicGift, i.e. Iap on this path, is reported as a bundle
                // purchase.
                incomeArgs.income_criteria = transactionType == TransactionType.DynamicGift ? GameTrackingComponent.IncomeCriteria.UA_DYNAMIC_GIFT : GameTrackingComponent.IncomeCriteria.BUNDLE_PURCHASE;
                incomeArgs.income_source = transactionType == TransactionType.DynamicGift ? GameTrackingComponent.IncomeSource.UA_DYNAMIC_GIFT : GameTrackingComponent.IncomeSource.IAP_BUNDLE;
                incomeArgs.transaction_id = ecommTransactionId;
                World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(incomeArgs);
            }
        }

        /// <summary>
        /// Fields are found by reflection from a two-digit suffix, so index 3 targets item_name03
        /// and item_amount03. When a field is missing, an error is logged, that value is skipped
        /// and the event is still sent.
        /// </summary>
        private void FillTrackingArgs(CurrencyItemIncomeArgs trackingArgs, int index, GameTrackingComponent.ItemName trackingItem, int amount) {
            var itemNameField = trackingArgs.GetType().GetField(string.Format("item_name{0:00}", index));
            if (itemNameField != null) {
                itemNameField.SetValue(trackingArgs, trackingItem);
            }
            else {
                Debug.LogError("Filling and sending tracking args failed: missing tacking args field (item name); index=" + index);
            }

            var itemAmountField = trackingArgs.GetType().GetField(string.Format("item_amount{0:00}", index));
            if (itemAmountField != null) {
                itemAmountField.SetValue(trackingArgs, amount);
            }
            else {
                Debug.LogError("Filling and sending tracking args failed: missing tacking args field (item amount); index=" + index);
            }
        }

        /// <summary>
        /// Refunded gold is subtracted from PurchasedGold and clamped at zero, e.g. 30 - 100 gives
        /// 0. Unlike TrackRewards, the refund event is always sent, even with no item slots filled.
        /// </summary>
        private void TrackIAPRefund(SyncTransactionResult syncResult) {
            var refundArgs = new IAPRefundArgs();
            int trackItemIndex = 1;
            foreach (var reward in syncResult.Rewards) {
                var trackingItemNameIfAny = GetTrackingItemName(reward.Reward);
                if (trackingItemNameIfAny == GameTrackingComponent.ItemName.GOLD) {
                    // Gold is proccessed by the Economy so only save it now
                    World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] = Math.Max(World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] - reward.Amount, 0);
                }
                else if (trackingItemNameIfAny is { } trackingItemName) {
                    FillRefundTrackingArgs(refundArgs, trackItemIndex, trackingItemName, reward.Amount);
                    trackItemIndex++;
                }
            }

            refundArgs.currency_code = syncResult.CurrencyCode;
            refundArgs.content_id = syncResult.ContentID;
            refundArgs.hard_currency_refunded = syncResult.HardCurrencyRefunded;
            refundArgs.price_paid = syncResult.PricePaid;
            refundArgs.transaction_id = syncResult.TransactionID;

            World.GetGlobalComponent<GameTrackingComponent>().OnIapPackRefunded(refundArgs);
        }

        /// <summary>
        /// Uses the same reflection scheme as FillTrackingArgs, with item_refundedNN for the item
        /// name instead of item_nameNN.
        /// </summary>
        private void FillRefundTrackingArgs(IAPRefundArgs refundArgs, int index, GameTrackingComponent.ItemName trackingItem, int amount) {
            var itemNameField = refundArgs.GetType().GetField(string.Format("item_refunded{0:00}", index));
            if (itemNameField != null) {
                itemNameField.SetValue(refundArgs, trackingItem);
            }
            else {
                Debug.LogError("Filling and sending tracking args failed: missing tacking args field (item name); index=" + index);
            }

            var itemAmountField = refundArgs.GetType().GetField(string.Format("item_amount{0:00}", index));
            if (itemAmountField != null) {
                itemAmountField.SetValue(refundArgs, amount);
            }
            else {
                Debug.LogError("Filling and sending tracking args failed: missing tacking args field (item amount); index=" + index);
            }
        }

        /// <summary>
        /// Parsing ignores case, so reward id "gold" maps to ItemName.GOLD; ids with no matching
        /// member give null.
        /// </summary>
        private GameTrackingComponent.ItemName? GetTrackingItemName(IReward reward) {
            const bool IgnoreCase = true;
            if (Enum.TryParse(reward.Id, IgnoreCase, out GameTrackingComponent.ItemName trackingItem)) {
                return trackingItem;
            }
            return null;
        }

        /// <summary>
        /// The message is cast directly, so any other message type throws here. Each
        /// HandlePendingTransaction call is async void and is not awaited, so the entries proceed
        /// independently.
        /// </summary>
        public void HandlePendingTransactions(NetworkMessage message) {
            var jsonMessage = (MessageJsonParam)message;
            foreach (var pendingTransaction in jsonMessage.Value) {
                HandlePendingTransaction(pendingTransaction);
            }
        }

        /// <summary>
        /// IAP and gift entries are only queued for later handling, while an ad entry triggers an
        /// ad sync right away. An unknown source makes TransactionTypeOf throw inside this async
        /// void method.
        /// </summary>
        private async void HandlePendingTransaction(JToken pendingTransaction) {
            var transactionId = pendingTransaction.SafeGetString("name", "");
            var entryId = pendingTransaction.SafeGetString("entry_id", "");
            var source = pendingTransaction.SafeGetString("source", "");

            var hasPendingAd = false;
            switch (TransactionTypeOf(source)) {
                case TransactionType.Iap: 
                    AddPendingIapTransaction(transactionId, entryId);
                    break;
                case TransactionType.Ad:
                     hasPendingAd = true;
                    break;
                case TransactionType.DynamicGift:
                    AddPendingDynamicGiftTransaction(transactionId);
                    break;
            }
            
            if (hasPendingAd) {
                await SyncAdTransactions();
            }
        }

        private TransactionType TransactionTypeOf(string source) {
            switch (source) {
                case "ecomm": return TransactionType.Iap;
                case kAdsSource: return TransactionType.Ad;
                case "transaction":
                // These are the same two sources that ParseSyncAck reads in the array form.
                case "dynamic_gift": return TransactionType.DynamicGift;
                default:
                    throw new NotSupportedException("Unknown transaction source: " + source);
            }
        }

        /// <summary>
        /// Looks up the IAP manager again rather than using the field, so it does not depend on
        /// OnStart having run.
        /// </summary>
        public void AddPendingIapTransaction(string transactionId, string entryId) {
            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            iapManager.AddPendingTransaction(transactionId, entryId);
        }

        public void AddPendingDynamicGiftTransaction(string transactionId) {
            World.GetGlobalComponent<FirebaseGameComponent>().PendingGifts.Add(transactionId);
        }

        /// <summary>
        /// With an empty prefix and entry id, the handled key is the bare id and the pending key is
        /// the id plus a colon, e.g. "G7:". The gift is removed from PendingGifts whatever the
        /// outcome. The event always carries the fixed error code and message, so listeners must
        /// look at syncResult, which is null for an empty id.
        /// </summary>
        public async Task HandlePendingDynamicGiftTransaction(string transactionId) {
            var eventManager = World.GetGlobalComponent<EventManager>();

            SyncTransactionResult syncResult = null;
            
            if (!string.IsNullOrEmpty(transactionId)) {
                syncResult = await SyncTransaction(transactionId, string.Empty, string.Empty, TransactionType.DynamicGift);
                
                World.GetGlobalComponent<FirebaseGameComponent>().PendingGifts.Remove(transactionId);
            }

            const int errorCode = 666;
            const string errorMessage = "UI.SYNC_DYNAMIC_GIFT_TRANSACTION_FAILED";
            
            eventManager.OnTransactionFinishedWithResult?.Invoke(syncResult, TransactionType.DynamicGift, string.Empty, errorCode, errorMessage);
        }
        #region AD TRANSACTIONS

        /// <summary>
        /// Returns true whenever the reply is JSON, even with no entries. Each value of the reply
        /// is parsed as an ack, which grants its rewards. Nothing here writes to
        /// HandledTransactions or the pending lists.
        /// </summary>
        public async Task<bool> SyncAdTransactions() {
            var success = false;
            var ack = await SafeSyncTransactionSourceMessage();
            if (ack != null) {
                if (ack is MessageJsonParam ackMessage) {
                    success = true;
                    foreach (var pendingAdTransaction in ackMessage.Value.Values()) {
                        SyncTransactionResult transactionResult = ParseSyncAck(pendingAdTransaction);
                        if (transactionResult.IsSuccessful) {
                            TrackRewards(transactionResult.Rewards);
                        }
                    }
                }
                else {
                }
            }

            return success;
        }

        /// <summary>
        /// An empty first reply is requested once more, after a 5 second wait on iOS, and the
        /// second reply is returned even if it is empty too. Cancellation of either request returns
        /// null.
        /// </summary>
        private async Task<NetworkMessage> SafeSyncTransactionSourceMessage()
        {
            NetworkMessage result;
            try {
                var ack = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.SYNC_TRANSACTION_SOURCE, kAdsSource, 0);
                if (ack is MessageJsonParam ackMessage && ackMessage.Value.HasValues == false) {
                    // If after login we don't have any ad transactions and we are on iOS, 
                    // maybe we won't have any because the server processing our last ad took too long.
                    if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS) {
                        await Task.Delay(5000);
                    }
                    ack = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.SYNC_TRANSACTION_SOURCE, kAdsSource, 0);
                }

                result = ack;
            }
            catch (TaskCanceledException) {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Sends one income event per reward, unlike the batched overload used for purchases.
        /// </summary>
        private void TrackRewards(IReadOnlyList<QuantifiedReward> rewards) => rewards.ForEach(TrackReward); 

        private void TrackReward(QuantifiedReward reward) {
            // Fills only slot 01 and uses fixed ad source and criteria values with step 0.
            var adRewardCalled = new CurrencyItemIncomeArgs {
                item_name01 = TrackingHelperFunctions.GetItemName(reward.Reward.Id), 
                item_amount01 = reward.Amount,
                progress_index = TrackingHelperFunctions.GetPlayerProgress(),
                income_source = GameTrackingComponent.IncomeSource.AD_REWARD,
                income_criteria = GameTrackingComponent.IncomeCriteria.AD_WATCHED,
                income_step = 0
            };

            World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(adRewardCalled);
        }
        #endregion
    }
}
