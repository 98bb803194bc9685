/*
 * Holds online player state that is serialized to JSON under fixed property names: display info,
 * registration country, random reward choices, social events, age, gender and handled transaction
 * times. The nested objects and collections start non-null, so a new instance can be read before
 * anything is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Online;
using Ixtarex.CaptainPlanet;
using Game.SocialEvents;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Game.Utils.JsonConverters;
using Game.Localization;
using Game.Components;
using Game.DataTables;

namespace Game.SaveData
{
    public class OnlineOnlySaveData: BaseSaveData
    {
        public class RandomRewardsData
        {
            [JsonProperty("lottoCategory")]
            public string LottoCategory {get; set;}

            [JsonProperty("randomBooster")]
            public string RandomBooster {get; set;}
        }

        public class UserDisplayInfoData
        {
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }

            [JsonProperty("avatar")]
            public string Avatar { get; set; }

            [JsonProperty("displayNameCounter")]
            public int DisplayNameCounter { get; set; } = 0;

            [JsonProperty("displayNameTimestamp")]
            public DateTimeOffset DisplayNameTimestamp { get; set; }
        }
        [JsonProperty("userDisplayInfo")]
        public UserDisplayInfoData UserDisplayInfo { get; set; } = new UserDisplayInfoData();

        [JsonProperty("registrationCountry")]
        public string RegistrationCountry { get; set; }

        [JsonProperty("randomRewards")]
        public RandomRewardsData RandomRewards {get; set;} = new RandomRewardsData();

        [JsonProperty("sem")]
        public Dictionary<string, SocialEvent> OnlineEvents
        {
            get { return onlineEvents; }
            // Entries whose value is null are dropped whenever the dictionary is assigned,
            // including during deserialization; for example, keys a and b with b mapped to null
            // leave only a. Assigning a null dictionary throws from Where.
            set { onlineEvents = value.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value); }
        }
        private Dictionary<string, SocialEvent> onlineEvents = new Dictionary<string, SocialEvent>();

        /// <summary>
        /// Defaults to -1 rather than zero, so an age that was never set differs from an age of
        /// zero.
        /// </summary>
        [JsonProperty("age")]
        public int Age { get; set; } = -1;

        [JsonProperty("gender")]
        public string Gender { get; set; } = CaptainPlanet.Gender.Unknown.ToString();

        [JsonProperty("handled_transactions")]
        public Dictionary<string, DateTimeOffset> HandledTransactions { get; set; } = new Dictionary<string, DateTimeOffset>();
    }
}
