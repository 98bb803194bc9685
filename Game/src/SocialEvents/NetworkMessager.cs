/*
 * Builds small JSON payloads for event milestone claims and event check states and sends them as
 * typed network messages.
 */
using Game.Online;
using Newtonsoft.Json.Linq;

namespace Game.SocialEvents
{
    public static class NetworkMessager
    {
        /// <summary>
        /// rewardGroupIndex defaults to 0 when callers omit it; the JSON key for the milestone is
        /// milestoneIdx.
        /// </summary>
        public static void SendClaimMilestone(string eventId, int milestoneIndex, int rewardGroupIndex = 0)
        {
            var json = new JObject
            {
                ["eventId"] = eventId,
                ["milestoneIdx"] = milestoneIndex,
                ["rewardGroupIndex"] = rewardGroupIndex
            };

            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.CLAIM_MILESTONE, json);
        }

        public static void SendEventCheckState(string eventId, string state)
        {
            var json = new JObject
            {
                ["eventId"] = eventId,
                ["State"] = state
            };

            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.SET_EVENT_CHECK_STATE, json);
        }
    }
}
