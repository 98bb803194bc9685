/*
 * Holds the player's persistent progress and flags in PlayerSaveData and exposes them with side
 * effects. Some setters reset counters or send network messages, and some getters read the
 * PlayerSaveStorage. Win and loss results pass through UpdateConsecutives, which updates the
 * streak counters, raises ConsecutiveChanged and recomputes the first-try flag.
 * ShouldStopUserFromPlaying combines an empty-storage check, the client-version check and the ban
 * and mandatory-update flags.
 */
using System;
using System.Collections.Generic;
using Game.Boosters;
using Game.Online;
using Game.SaveData;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Game.Online.TypedNetworkMessage<long>;

namespace Game.Components
{
    [Component("Components/PlayerSave")]
    public class PlayerSave: PermanentComponent<PlayerSaveData>
    {
        public event Action<bool> ConsecutiveChanged;

        public bool IsTimeTokenDirty
        {
            get
            {
                // The key is built from the runtime type name, for example
                // "PlayerSave.time_token". If no token is stored, the value falls back to
                // TimeToken itself, so the property reads as not dirty.
                var token = World.GetGlobalComponent<PlayerSaveStorage>().GetToken($"{GetType().Name}.time_token");
                var value = token != null ? token.Value<long>() : TimeToken;
                return value != TimeToken;
            }
        }

        [TemplateIgnore(true)]
        public long TimeToken
        {
            get => SaveData.TimeToken;
            set
            {
                // Each new token also resets DirtinessCounter to 0.
                SaveData.DirtinessCounter = 0;
                SaveData.TimeToken = value;
            }
        }

        [TemplateIgnore(true)]
        public int LevelsCompleted
        {
            // Returns 0 while the main line is not tracked (another line, such as an event's, may be).
            get => SaveData.LevelsCompleted.TryGetValue(Levels.LevelType.Main, out var main) ? main.Get() : 0;
            set
            {
                // Only a higher count is stored. With 5 stored, setting 3 does nothing and setting
                // 7 stores 7.
                if (value > SaveData.LevelsCompleted[Levels.LevelType.Main])
                {
                    SaveData.LevelsCompleted[Levels.LevelType.Main] = value;
                }
            }
        }

        public bool IsVersionMatch
        {
            get
            {
                // ClientId is filled in from storage on demand. If storage holds data but no
                // client_id token, it becomes an empty string, so the lookup is not repeated. If
                // storage is empty, it stays null and the lookup runs again on the next call.
                if (SaveData.ClientId == null)
                {
                    var storage = World.GetGlobalComponent<PlayerSaveStorage>();
                    if (!storage.Empty)
                    {
                        SaveData.ClientId = storage.GetToken("PlayerSave.client_id")?.ToObject<string>() ?? "";
                    }
                }

                return SaveData.ClientId == GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().ClientID_Version;
            }
        }

        public HashSet<string> PendingTransactions => SaveData.PendingTransactions;

        public List<BoosterType> PreLevelBoosters { get; set; } = new List<BoosterType>();

        public bool IsFirstTryOnCurrentMainLevel { get; private set; }
        public bool IsFirstTryOnPreviousMainLevel { get; private set; }

        public void UpdateClientId()
        {
            SaveData.ClientId = GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>().ClientID_Version;
        }

        /// <summary>
        /// Indicates whether the user accepted or not the rate game popup
        /// </summary>
        public bool RateGamePopupAccepted
        {
            get => SaveData.RateGame.RateGamePopupAccepted;
            set
            {
                SaveData.RateGame.RateGamePopupAccepted = value;
                // Records the client id and the time of this prompt. Each set adds one attempt,
                // but accepting resets the count: declining twice gives 2, and accepting
                // afterwards gives 0.
                SaveData.RateGame.LastInstalledClientID = SaveData.ClientId;
                SaveData.RateGame.LastDateWasPopped = DateTime.UtcNow;
                SaveData.RateGame.NumberOfAttempts++;
          
                if (value)
                {
                    SaveData.RateGame.NumberOfAttempts = 0;
                }

                // Tells the server the choice, sending 1 for accepted and 0 for declined.
                Send(ENetworkMessageType.SET_RATE_GAME_ACCEPTED, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Indicates whether the user accepted or not the google disclaimer popup
        /// </summary>
        public bool GoogleDisclaimerAccepted
        {
            get => this.SaveData.GoogleDisclaimerAccepted;
            set
            {
                this.SaveData.GoogleDisclaimerAccepted = value;

                Send(ENetworkMessageType.SET_GOOGLE_DISCLAIMER_ACCEPTED, value ? 1 : 0);
            }
        }

        public void UpdateFirstTryOnCurrentMainLevel()
        {
            // This is true right after a win and before any loss. A win leaves wins at 1 and
            // losses at 0, which gives true. A following loss sets wins to 0 and losses to 1,
            // which gives false.
            IsFirstTryOnCurrentMainLevel = SaveData.ConsecutiveLosses == 0 && SaveData.ConsecutiveWins != 0;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // The flag is not part of SaveData, so it is recomputed from the loaded counters.
            UpdateFirstTryOnCurrentMainLevel();
        }

        internal void UpdateConsecutives(bool success)
        {
            if (success)
            {
                SaveData.ConsecutiveWins++;
                SaveData.ConsecutiveLosses = 0;
                // This is copied before the recompute below, so it keeps the flag for the level
                // that was just won.
                IsFirstTryOnPreviousMainLevel = IsFirstTryOnCurrentMainLevel;
            }
            else
            {
                SaveData.ConsecutiveWins = 0;
                SaveData.ConsecutiveLosses++;
            }

            // Handlers see the updated counters, but IsFirstTryOnCurrentMainLevel still holds its
            // old value until the next line runs.
            ConsecutiveChanged?.Invoke(success);

            UpdateFirstTryOnCurrentMainLevel();
        }

        public bool ShouldStopUserFromPlaying()
        {
            var storage = World.GetGlobalComponent<PlayerSaveStorage>();
            // Any one of the four conditions blocks play. Reading IsVersionMatch may also fill
            // ClientId from storage.
            return storage.Empty || !IsVersionMatch || SaveData.IsBanned || SaveData.IsMandatoryUpdate;
        }
    }
}
