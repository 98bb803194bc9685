/*
 * Outcome of a synced purchase, where success means a reward list is present and null marks
 * failure. FailedResult is one lazily created instance shared by all callers, so its settable
 * properties are shared too.
 */
using Game.Rewards;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Online
{
    public class SyncTransactionResult
    {
        public bool IsSuccessful => Rewards != null;
        public string CurrencyCode { get; set; }
        public string ContentID { get; set; }

        public bool IsRefunded { get; set; } = false;

        public int HardCurrencyRefunded { get; set; }
        public float PricePaid { get; set; }
        public string TransactionID { get; set; }
        public IReadOnlyList<QuantifiedReward> Rewards { get; }

        public static SyncTransactionResult FailedResult => failedResult.Value;

        public SyncTransactionResult(IEnumerable<QuantifiedReward> rewards)
        {
            // ToList copies the rewards, so later changes to the source leave Rewards unchanged;
            // null stays null.
            Rewards = rewards?.ToList();
        }

        private static SyncTransactionResult CreateFailedResult()
        {
            return new SyncTransactionResult(null);
        }

        static Lazy<SyncTransactionResult> failedResult = new Lazy<SyncTransactionResult>(CreateFailedResult);
    }
}
