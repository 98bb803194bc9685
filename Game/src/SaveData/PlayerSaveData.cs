/*
 * Holds general player state: settings, identifiers, update and ban flags, popup counters, level
 * progress, win and loss streaks and rate-game prompt data. Properties with JsonProperty use the
 * given names in JSON. Most members start with defaults, so a new save works before loading.
 */
using Game.Levels;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Ixtarex.CaptainPlanet;
using Newtonsoft.Json.Converters;

namespace Game.SaveData
{
    public class PlayerSaveData: BaseSaveData
    {
        public bool IsMusicEnabled { get; set; } = true;

        public bool IsSfxAmbEnabled { get; set; } = true;

        public bool IsFirstLaunch { get; set; } = true;


        [JsonProperty("time_token")]
        public long TimeToken { get; set; } = 0;
        
        [JsonProperty("client_id")]
        public string ClientId { get; set; }
        
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("compatibility_version")]
        public int CompatibilityVersion { get; set; } = 0;

        [JsonProperty("dirtiness")]
        public long DirtinessCounter { get; set; }

        [JsonProperty("LastProcessedMessage")]
        public long LastProcessedMessage { get; set; }

        public bool IsBanned { get; set; } = false;

        public string BanMessage { get; set; } = null;

        public bool IsMandatoryUpdate { get; set; } = false;

        public bool IsOptionalUpdate { get; set; } = false;

        public bool NotificationPopupAccepted { get; set; } = false;

        public bool GoogleDisclaimerAccepted { get; set; } = false;

        [JsonProperty("levelsCompleted")]
        public Dictionary<LevelType, Pint> LevelsCompleted { get; set; } = new Dictionary<LevelType, Pint>();

        public int ConsecutiveWins { get; set; } = 0;

        public int ConsecutiveLosses { get; set; } = 0;

        public string WhatsNewLastVersion { get; set; } = string.Empty;

        public string AvailableActionPointLastVersion { get; set; } = string.Empty;

        public string AvailableActionPointLastVersionDynamic { get; set; } = string.Empty;

        public int NotificationPopupShownAtOutOfLife { get; set; } = 0;

        public int NotificationPopupShownAtDailyReward { get; set; } = 0;

        /// <summary>
        /// These constants must match the JSON names: KeyLevelsStarted and KeyPendingTransactions
        /// feed the attributes directly, while KeyClientId, KeyTimeToken and KeyLevelsCompleted
        /// repeat literals above, so changing one side means changing the other.
        /// </summary>
        public const string KeyClientId = "client_id";
        public const string KeyTimeToken = "time_token";
        public const string KeyLevelsCompleted = "levelsCompleted";
        /// <summary>
        /// The attribute can use KeyLevelsStarted before its declaration because constants do not
        /// depend on declaration order.
        /// </summary>
        [JsonProperty(KeyLevelsStarted)]
        public int LevelsStarted { get; set; } = 0;
        public const string KeyLevelsStarted = "levelsStarted";
        public const string KeyPendingTransactions = "pendingTransactions";
        /// <summary>
        /// As a set, adding the same transaction twice keeps one entry.
        /// </summary>
        [JsonProperty(KeyPendingTransactions)]
        public HashSet<string> PendingTransactions { get; set; } = new HashSet<string>();

        /// <summary>
        /// A public field rather than a property; Json.NET serializes public fields by default, so
        /// it is saved with the rest.
        /// </summary>
        public RateGameData RateGame = new RateGameData();
        public class RateGameData
        {
            public string LastInstalledClientID { get; set; }
            public DateTimeOffset LastDateWasPopped { get; set; }
            public bool RateGamePopupAccepted { get; set; } = false;
            public int NumberOfAttempts { get; set; }
        }
    }
}
