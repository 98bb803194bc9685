/*
 * Keeps a per-name cache of leaderboards and decides when to refresh it from the server. Callers
 * use GetLeaderboardData, which either returns the cached entry or sends a top-leaderboard RPC;
 * both replies and server-pushed refreshes go through ParseMessage and SetLeaderboard into the
 * cache. OnStart must run before any query, since it fetches the global components the other
 * methods use. When a social event with leaderboard rewarding changes state, score changes are
 * cached into that leaderboard and a refresh is forced whenever the connection comes online.
 */
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Scripts;
using Game.SocialEvents;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.VSS;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine;
using Game.SocialEvents.Rewarding;

namespace Game.Leaderboard
{
    [ComponentSystem]
    public class LeaderboardComponent : ComponentSystem, IFastAccess
    {
        /// <summary>
        /// When set, every parse plays a UI sound, whether the data came from a query or a server
        /// push.
        /// </summary>
        [Debug]
		public static bool LeaderboardQuerySound { get; set; } = false;

        /// <summary>
        /// Its Started and Ended calls are awaited around each RPC in QueryLeaderboard.
        /// </summary>
        public EventReactor EventReactor { get; } = new EventReactor();

        private LeaderboardSaveData cacheData = new LeaderboardSaveData();
        /// <summary>
        /// For each leaderboard name, a queue of disposables that SetLeaderboard disposes and
        /// replaces with an empty queue every time that leaderboard is stored.
        /// </summary>
        private Dictionary<string, Queue<IDisposable>> serverAckConnections = new Dictionary<string, Queue<IDisposable>>();

        /// <summary>
        /// One time stamp shared by all leaderboards, so a query for any name delays the timed
        /// refresh of every other name. It starts at the default value, so the first timed check
        /// finds it long past.
        /// </summary>
        private DateTimeOffset lastQueryTime;
        private TimeManager timeManager;
        private ConfigDataTable configDataTable;
        private SEMComponent sem;
        private EasyOnlineComponent easyOnline;
        private IDisposable scoreChange;
        private IDisposable socialStateChange;
        /// <summary>
        /// Kept so the handler for the previous social event can be removed before a new one is
        /// added.
        /// </summary>
        private Action<EasyOnlineComponent.EConnectionStatus> connectionStatusHandler;

        public override void OnStart()
        {
            sem = World.GetGlobalComponent<SEMComponent>();
            configDataTable = World.GetGlobalComponent<ConfigDataTable>();
            timeManager = World.GetGlobalComponent<TimeManager>();
            easyOnline = World.GetGlobalComponent<EasyOnlineComponent>();
            socialStateChange = sem.WhenSocialEventStateChanged.Subscribe(UpdateSocialEvent);
        }

        public override void OnStop()
        {
            socialStateChange?.Dispose();
        }

        public Task<LeaderboardData> GetLeaderboardData(string leaderboardName, string leaderboardOrder, bool forceQuery = false)
        {
            // A forced query still resets lastQueryTime. Example: with LeaderboardQueryMinutes at
            // 5 and the last query at minute 0, a call at minute 3 returns the cache unless this
            // entry is missing or empty, and a call at minute 6 queries.
            if (ShouldQueryLeaderboard(leaderboardName) || forceQuery)
            {
                return QueryLeaderboard(leaderboardName, leaderboardOrder);
            }
            // Reached only when the entry exists and has rows, because IsLeaderboardEmpty forces a
            // query otherwise, so the indexer finds the key here.
            return Task.FromResult(cacheData.LeaderboardsById[leaderboardName]);
        }

        public void OnLeaderboardRefreshed(NetworkMessage msg)
        {
            // Posts to the world context so the cache is changed there rather than on the thread
            // that delivered the message; a message without an id is dropped.
            World.Context.Post((x) =>
            {
                var jsonMsg = (MessageJsonParam)msg;
                if (jsonMsg.Value["id"] is JToken token)
                {
                    string leaderboardName = token.Value<string>();
                    SetLeaderboard(leaderboardName, ParseMessage(jsonMsg));
                }

            }, this);
        }

        private async Task<LeaderboardData> QueryLeaderboard(string leaderboardName, string leaderboardOrder)
        {
            // Stamped before sending, so the cooldown counts from the request, and a failed
            // request still delays the next timed query.
            lastQueryTime = timeManager.GetTimeStamp();
            var token = new JObject() { { "name", leaderboardName }, { "order", leaderboardOrder } };
            await EventReactor.Started();
            var resp = await TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.GET_TOP_LEADERBOARD, token);
            await EventReactor.Ended();
            // A reply that is not JSON leaves the cache as it was.
            if (resp is MessageJsonParam msg)
            {
                SetLeaderboard(leaderboardName, ParseMessage(msg));
            }

            // Might return outdated data
            cacheData.LeaderboardsById.TryGetValue(leaderboardName, out var lbd);
            // A name that was never cached yields an empty leaderboard rather than null.
            return lbd ?? new LeaderboardData();
        }


        private LeaderboardData ParseMessage(MessageJsonParam msg)
        {
            if (LeaderboardQuerySound)
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.
                    StartAction("sfx_ui_take_photo");
            }
            UserData clientData = null;

            if (msg.Value["my_entry"] is JToken clientEntry)
            {
                clientData = clientEntry.ToObject<UserData>();
            }

            List<UserData> LeaderboardUserData = null;

            if (msg.Value["data"] is JToken token)
            {
                LeaderboardUserData = msg.Value["data"].ToObject<List<UserData>>();
            }


            // A missing or null data or my_entry field becomes an empty default, so callers get
            // neither a null list nor a null client entry.
            return new LeaderboardData(LeaderboardUserData ?? new List<UserData>(), clientData ?? new UserData());
        }

        private void SetLeaderboard(string name, LeaderboardData leaderboard)
        {
            cacheData.LeaderboardsById[name] = leaderboard;

            // Disposes whatever was queued for the previous copy of this leaderboard, then starts
            // a fresh queue for it.
            if (serverAckConnections.TryGetValue(name, out var connectionQueue))
            {
                foreach(var conn in connectionQueue)
                {
                    conn.Dispose();
                }
            }
            serverAckConnections[name] = new Queue<IDisposable>();
        }

        private bool ShouldQueryLeaderboard(string id)
        {
            int queryMinutes = configDataTable.Config.LeaderboardQueryMinutes;
            // Queries when the shared cooldown has passed, or when this name has no rows cached.
            return timeManager.GetTimeStamp() > lastQueryTime.AddMinutes(queryMinutes) || IsLeaderboardEmpty(id);
        }

        private bool IsLeaderboardEmpty(string id)
        {
            cacheData.LeaderboardsById.TryGetValue(id, out var leaderboard);
            return leaderboard == null || leaderboard.Leaderboard.Count == 0;
        }

        private void UpdateSocialEvent(SocialEvent socialEvent)
        {
            if (socialEvent.GetRewarding() is LeaderboardRewarding reward)
            {
                string name = reward.LeaderboardName;
                string order = reward.LeaderboardOrder;

                // The previous event's handler is removed first, so only one leaderboard is
                // refreshed on reconnect; this runs even when the new event is not valid, which
                // leaves no handler at all.
                easyOnline.OnConnectionStatusChanged -= connectionStatusHandler;

                void UpdateLeaderboard(EasyOnlineComponent.EConnectionStatus status)
                {
                    if (status == EasyOnlineComponent.EConnectionStatus.ONLINE)
                    {
                        // Forced so that a reconnect refetches regardless of the cooldown.
                        GetLeaderboardData(name, order, true).FireAndForgetTask();
                    }
                }

                if (socialEvent.IsValid)
                {
                    // Replaces any earlier score subscription, so only the current event's scores
                    // reach the cache.
                    scoreChange?.Dispose();
                    scoreChange = socialEvent.GetScoring().ScoreChanged.Subscribe((newScore) =>
                    {
                        // Scores that arrive before the leaderboard has rows are ignored, since
                        // there is no list to place the client in.
                        if (!IsLeaderboardEmpty(name))
                        {
                            var leaderboard = cacheData.LeaderboardsById[name];
                            leaderboard.CacheClientScore(newScore);
                        }
                    });

                    connectionStatusHandler = UpdateLeaderboard;
                    easyOnline.OnConnectionStatusChanged += connectionStatusHandler;
                    // Called once directly so a client that is already online fetches at once
                    // instead of waiting for the next status change.
                    UpdateLeaderboard(easyOnline.ConnectionStatus);
                }
            }
        }
    }
}
