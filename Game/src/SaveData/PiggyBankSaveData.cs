using System;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class PiggyBankSaveData: BaseSaveData
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] // this will create a default savedata if the feature was not existed previously
        public Pint AccumulatedGold { get; set; } = 0;
        public DateTimeOffset MaximumReachedShownTime { get; set; }
        public bool FirstTimeMileStoneReached { get; set; }
        public bool IsPiggyBankPurchased { get; set; }
        public DateTimeOffset PromotionEndDate { get; set; }
    }
}
