/*
 * Serializable economy state: amounts per currency type, a running 64-bit gold total, and
 * passive-currency data that keeps a reward end time and a reward amount together. The
 * passive-currency entry can be null after deserialization, so GetPassiveCurrencyData is the way
 * to reach it.
 */
using System;
using System.Collections.Generic;
using Game.DataTables;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class EconomySaveData : BaseSaveData
    {
        [JsonProperty("currencyAmount")] public Dictionary<CurrencyType, Pint> CurrencyAmount { get; set; } = new Dictionary<CurrencyType, Pint>();
        [JsonProperty("accumlatedGold")] public Int64 AccumlatedGold { get; set; } = 0;

        // passive currency = lives
        [JsonProperty("passiveCurrency")] public PassiveCurrencyData PassiveCurrency { get; set; }

        /// <summary>
        /// Returns the stored entry, or creates an empty one and assigns it to PassiveCurrency, so
        /// later calls return the same instance and it is serialized with the rest.
        /// </summary>
        public PassiveCurrencyData GetPassiveCurrencyData()
        {
            if (PassiveCurrency == null)
            {
                PassiveCurrency = new PassiveCurrencyData();
            }
            return PassiveCurrency;
        }

        public class PassiveCurrencyData
        {
            [JsonProperty("passiveLifeRewardEndTime")]
            public DateTimeOffset PassiveLifeRewardEndTime { get; set; }

            [JsonProperty("passiveLifeRewardAmount")] public Int32 PassiveLifeRewardAmount { get; set; } = 0;
        }
    }
}
