/*
 * Persisted inbox, split into a user list and a system list of messages whose fields map onto JSON
 * names. DataCenterMessage and TunaInboxMessage extend the base message with extra payloads.
 * Immediate is computed, excluded from JSON, and true only for data-center messages. Each gift key
 * of a Tuna message joins a command and an item at its first underscore, and the two static
 * helpers split them apart.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Game.SaveData
{
    public class InboxSaveData : BaseSaveData
    {
        [JsonProperty("user")] public List<InboxMessage> UserInbox { get; set; } = new List<InboxMessage>();
        [JsonProperty("system")] public List<InboxMessage> SystemInbox { get; set; } = new List<InboxMessage>();
    }

    public class InboxMessage
    {
        [JsonProperty("fed_id")]
        public String senderFedId;     // federation id = sender id
        [JsonProperty("display_name")]
        public String displayName;     // display name of the sender
        [JsonProperty("avatar")]
        public String avatar;          // avatar data of the sender

        [JsonProperty("id")]
        public String id;              // message id
        [JsonProperty("message")]
        public String message;

        [JsonProperty("created")]
        public Int64 created;

        [JsonProperty("mandatory")]
        public Boolean mandatory;
        [JsonProperty("processed")]
        public Boolean processed;

        [JsonProperty("type")]
        public InboxMessageType msgType;

        /// <summary>
        /// Never read from or written to JSON; subclasses override it to mark messages that are to
        /// be handled at once.
        /// </summary>
        [JsonIgnore] public virtual Boolean Immediate => false;
    }

    public class DataCenterMessage : InboxMessage
    {
        [JsonProperty("dataCenterName")]
        public String dataCenterName;
        [JsonProperty("action")]
        public DataCenterMessageAction action;
        [JsonIgnore] public override bool Immediate => true;

        public enum DataCenterMessageAction
        {
            Switch,
            Reset,
            Invalid,
        }
    }

    public class TunaInboxMessage : InboxMessage
    {
        [JsonProperty("gifts")]
        public Dictionary<String, Int64> gifts;

        /// <summary>
        /// Returns the text after the first underscore of the key, e.g. "a_b_c" gives "b_c"; a key
        /// without an underscore gives an empty string.
        /// </summary>
        [UsedImplicitly]
        public static String GetItem(KeyValuePair<String, Int64> gift)
        {
            var index = gift.Key.IndexOf('_');
            if (index != -1)
                return gift.Key.Substring(index + 1);
            return String.Empty;
        }

        /// <summary>
        /// Parses the text before the first underscore as a TunaGiftCommand name, e.g. "a_b_c"
        /// parses "a"; with no underscore the whole key is parsed. The count in the gift's value is
        /// not used.
        /// </summary>
        [UsedImplicitly]
        public static TunaGiftCommand GetCommand(KeyValuePair<String, Int64> gift)
        {
            var index = gift.Key.IndexOf('_');
            var commandText = gift.Key;
            if (index != -1)
            {
                commandText = gift.Key.Substring(0, index);
            }
            var command = TunaGiftCommand.Unknown;
            Enum.TryParse(commandText, out command);
            return command;
        }
    }
}
