/*
 * Routes game network messages between the socket and game components. RegisterMessages fills a
 * table from message type to payload class, handler and two flags, and CreateMessage uses that
 * table either to build outgoing messages with a running index or to rebuild incoming ones from
 * header fields. Messages placed in IncommingMessages are drained a few per frame in OnUpdate.
 * Replies carrying an RPC key complete the SendRPCMessage waiting in rpcHooks, and all other
 * messages go to their registered handler. Messages flagged to cache during login are held while
 * the status is LOADING or CONFLICT, then replayed by SendCachedMessages, which holds back
 * SendMessage through cachedMessageLock until the replay ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Ixtarex.Util;
using Game.Components;
using Ixtarex.Engine;
using Game.Leaderboard;
using Newtonsoft.Json.Linq;
using Ixtarex.CaptainPlanet;

namespace Game.Online
{
    /// <summary>
    /// OnPostStart must have run before messages are created, because CreateMessage returns null
    /// for any type missing from entries.
    /// </summary>
    [Component("Online/Message Dispatcher", false)]
    public class MessageDispatcherComponent : Component, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Maps each message type to its payload class, handler and flags. Only RegisterMessage
        /// fills it, and registering the same type again replaces the earlier entry.
        /// </summary>
        private Dictionary<ENetworkMessageType, MessageEntry> entries = new Dictionary<ENetworkMessageType, MessageEntry>();
        /// <summary>
        /// Holds pending RPC waits, keyed by the Index of the sent message; an incoming message
        /// whose RpcKey matches an entry completes it. Entries leave when completed, when the send
        /// is refused, on timeout, or when cancelled while offline.
        /// </summary>
        private Dictionary<uint, TaskCompletionSource<NetworkMessage>> rpcHooks = new Dictionary<uint, TaskCompletionSource<NetworkMessage>>();
        /// <summary>
        /// Caps dispatch in OnUpdate: with 12 messages queued, one frame handles 5, the next frame
        /// 5, and the third frame 2.
        /// </summary>
        private const  int MAX_PROCESSED_MESSAGE_PER_FRAME = 5;
        public GameSocket Socket { get; set; } = null;
        /// <summary>
        /// Consumed in OnUpdate, at most MAX_PROCESSED_MESSAGE_PER_FRAME messages per call; nothing
        /// in this class enqueues into it.
        /// </summary>
        public System.Collections.Generic.Queue<NetworkMessage> IncommingMessages { get; private set; } = null;
        /// <summary>
        /// Static, so indices keep rising across all dispatcher instances. Starting at 1 keeps
        /// every created index distinct from RpcKey 0, which OnUpdate treats as "not a reply".
        /// </summary>
        private static uint messageCounter = 1;
        public delegate void MessageHandler(NetworkMessage msg);
        bool Connected { get; set; } = false;
        /// <summary>
        /// Called once per OnUpdate with the number of messages dequeued in that frame, and only
        /// when at least one was dequeued.
        /// </summary>
        public System.Action<int> OnMessageReceived { get; set; } = null;
        /// <summary>
        /// Raised after each socket send in InternalSendMessage that completes without throwing.
        /// </summary>
        public System.Action OnMessageSent { get; set; } = null;

        /// <summary>
        /// Holds messages that SendMessage kept back during login, until SendCachedMessages or
        /// ClearCachedMessages takes them.
        /// </summary>
        private List<NetworkMessage> cachedMessages = new List<NetworkMessage>();
        /// <summary>
        /// Gate awaited by SendMessage. The constructor completes it, SendCachedMessages swaps in
        /// an unset one and completes it in finally, so sends issued during a replay wait until the
        /// replay ends. RunContinuationsAsynchronously keeps waiting senders from running inside
        /// TrySetResult.
        /// </summary>
        private TaskCompletionSource<bool> cachedMessageLock = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Invoked at the end of RegisterMessages, once the entries table is filled.
        /// </summary>
        public DeferredAction OnMessagesRegistered = new DeferredAction();
        
        public MessageDispatcherComponent() : base()
        {
            IncommingMessages = new System.Collections.Generic.Queue<NetworkMessage>();
            cachedMessageLock.TrySetResult(true);
        }

        public override void OnPostStart()
        {
            // Clearing first drops types that the following registration no longer includes,
            // instead of keeping stale entries.
            entries.Clear();
            // Registration dereferences several global components to bind their handlers, so those
            // components must exist when this runs.
            RegisterMessages();
            base.OnPostStart();
        }

        /// <summary>
        /// RegisterMessage puts this in place of a null handler, so every entry has a delegate and
        /// dispatch in OnUpdate never calls null.
        /// </summary>
        private void NopMessageHandler(NetworkMessage msg)
        {
        }

        private void InvalidMessageHandler(NetworkMessage msg)
        {
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            int handledMessages = 0;

            // The loop stops as soon as the queue is empty or five messages have been taken this
            // frame; the rest wait for later frames.
            while (IncommingMessages.Count > 0 && handledMessages < MAX_PROCESSED_MESSAGE_PER_FRAME)
            {
                var msg = IncommingMessages.Dequeue();

                // A nonzero RpcKey marks a reply, which goes only to the waiting RPC and never to
                // the type handler. A reply with no matching hook, such as one whose wait already
                // timed out, is dropped.
                if (msg.RpcKey != 0)
                {

                    TaskCompletionSource<NetworkMessage> rpcHook = null;
                    if (rpcHooks.TryGetValue(msg.RpcKey, out rpcHook))
                    {
                        // Completing the source resumes the SendRPCMessage awaiting it.
                        // Continuations run asynchronously, so the caller resumes later instead of
                        // inside this loop.
                        rpcHook.SetResult(msg);
                        rpcHooks.Remove(msg.RpcKey);
                    }
                }
                else
                {
                    MessageEntry entry;
                    // Unknown ids leave entry null, so the message is dropped. The cast does not
                    // check that the id is a defined enum value.
                    entries.TryGetValue((ENetworkMessageType)msg.Id, out entry);
                    if (entry != null) entry.handler(msg);
                }

                // Every dequeued message counts toward the per-frame cap, including dropped ones.
                ++handledMessages;
            }

            // This check runs every frame, whether or not anything was dequeued. While offline,
            // every pending RPC is cancelled, so an awaiting SendRPCMessage throws
            // TaskCanceledException instead of waiting for a reply.
            if (World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus == Game.Online.EasyOnlineComponent.EConnectionStatus.OFFLINE)
            {
                foreach (var kvp in rpcHooks)
                {
                    kvp.Value.TrySetCanceled();
                }

                // Clearing after the loop, rather than removing inside it, avoids changing the
                // dictionary while it is being enumerated.
                rpcHooks.Clear();
            }

            if (handledMessages > 0)
            {
                if (OnMessageReceived != null) OnMessageReceived(handledMessages);
            }
        }

        /// <summary>
        /// Each call overwrites any earlier entry for the type. T must derive from NetworkMessage
        /// for CreateMessage to return anything, since the instance is cast with as. Both flags are
        /// handed to SetInternals for messages built by type. Returns true in every case.
        /// </summary>
        public bool RegisterMessage<T>(ENetworkMessageType type, MessageDispatcherComponent.MessageHandler handler = null, bool makeSaveDirty = true, bool cacheDuringLogin = true)
        {
            entries[type] = new MessageEntry() { type = typeof(T), handler = handler == null ? new MessageHandler(NopMessageHandler) : handler, makeSaveDirty = makeSaveDirty, cacheDuringLogin = cacheDuringLogin };
            return true;
        }

        /// <summary>
        /// Sends msg and returns the message whose RpcKey equals msg.Index. Returns null if the
        /// socket is missing or disconnected, or if InternalSendMessage refuses the send. A
        /// timeoutInMilis of zero or less waits with no limit.
        /// </summary>
        public async Task<NetworkMessage> SendRPCMessage(NetworkMessage msg, int timeoutInMilis = 0)
        {
            // The save is marked dirty before any check, so a request that then returns null still
            // counts toward DirtinessCounter.
            if (msg.MakeDirt) World.GetGlobalComponent<Game.Components.PlayerSave>().SaveData.DirtinessCounter++;

            //there is a problem where we are logging in but we have a token acquired so we attempt to send tokens. at this point we don't know the connection status, but we will do one more check here to make sure.
            var cs = World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus;
            if ((cs == EasyOnlineComponent.EConnectionStatus.LOADING || cs == EasyOnlineComponent.EConnectionStatus.CONFLICT) && msg.CacheDuringLogin)
            {
                // Unlike SendMessage, which caches, a request waits here until the connection
                // settles so it can still get a reply.
                await World.GetGlobalComponent<EasyOnlineComponent>().AwaitForConnection();
            }

            if (Socket == null || Socket.Connected == false)
             {
                return null;
            }

            Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // The hook is registered before sending so a reply dispatched early still finds it.
            var rpcTask = WaitForResult(msg);

            // Returns null if the send was refused or failed. The hook is removed in that case.
            if (await InternalSendMessage(msg, false) == false) { rpcHooks.Remove(msg.Index); return null; }

            sw.Stop();
            sw.Reset();
            sw.Start();

            NetworkMessage requestResult = null;
            // With timeoutInMilis 3000 and no reply within 3 seconds, WhenAny finishes with the
            // delay. The hook is then cancelled and removed, and the await on resultTask throws
            // TaskCanceledException rather than returning null.
            if (timeoutInMilis > 0)
            {
                var resultTask = rpcTask;
                var delayTask = Task.Delay(timeoutInMilis);
                await Task.WhenAny(resultTask, delayTask);

                if (!resultTask.IsCompleted)
                {
                    // Cancelling, rather than leaving the source pending, makes the await below
                    // end at once. Removing the key makes a late reply fall through the lookup in
                    // OnUpdate.
                    rpcHooks[msg.Index].TrySetCanceled();
                    rpcHooks.Remove(msg.Index);
                }

                requestResult = await resultTask;
            }
            else
            {
                requestResult = await rpcTask;
            }
            sw.Stop();

            return requestResult;
        }

        /// <summary>
        /// async void: callers cannot await completion or observe a refused or failed send.
        /// </summary>
        public async void SendMessage(NetworkMessage msg)
        {
            // Waits while SendCachedMessages is replaying, so new messages go out after the
            // replayed ones.
            await cachedMessageLock.Task;

            if (msg.MakeDirt)
            {
                World.GetGlobalComponent<Game.Components.PlayerSave>().SaveData.DirtinessCounter++;
                // LastProcessedMessage records this message's Index. SendCachedMessages resends
                // only cached messages whose Index is above the value it is given.
                World.GetGlobalComponent<Game.Components.PlayerSave>().SaveData.LastProcessedMessage = msg.Index;
            }

            var cs = World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus;
            // During LOADING or CONFLICT, a message flagged CacheDuringLogin is held instead of
            // sent. Unflagged messages fall through to InternalSendMessage, which lets them out
            // without the ONLINE check.
            if ((cs == EasyOnlineComponent.EConnectionStatus.LOADING || cs == EasyOnlineComponent.EConnectionStatus.CONFLICT) && msg.CacheDuringLogin)
            {
                CacheMessage(msg);
                return;
            }

            // The result is ignored, so a refused or failed send is neither retried nor cached
            // here.
            await InternalSendMessage(msg, false);
        }

        /// <summary>
        /// Returns false when there is no connected socket, when a CacheDuringLogin message is
        /// tried while the status is not ONLINE, or when the socket send throws.
        /// </summary>
        async Task<bool> InternalSendMessage(NetworkMessage msg, bool dirtCheck = false)
        {
            if (Socket == null || Socket.Connected == false)
            {
                return false;
            }

            // A CacheDuringLogin message goes out only while ONLINE. Messages without the flag go
            // out in any status once the socket is connected.
            if (msg.CacheDuringLogin && World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != Game.Online.EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                return false;
            }

            try
            {

                // Any exception from the send closes the socket and makes this return false
                // without raising OnMessageSent.
                await Socket?.SendMessage(msg);
                OnMessageSent?.Invoke();
                return true;
            }
            catch (Exception)
            {
                Socket?.Close();
            }

            return false;
        }

        void CacheMessage(NetworkMessage msg)
        {
            cachedMessages.Add(msg);
        }

        /// <summary>
        /// Drops the held messages without sending them.
        /// </summary>
        public void ClearCachedMessages()
        {
            cachedMessages.Clear();
        }

        /// <summary>
        /// Replays messages held during login. The gate is reset first, so SendMessage calls
        /// arriving meanwhile wait. The held list is copied and cleared, so the loop can await
        /// sends while the shared list stays free to change. If the status is not ONLINE, the
        /// copied messages are discarded. Example: cached indices 7, 8 and 9 with
        /// lastProcessedMessage 8 send only 9.
        /// </summary>
        public async void SendCachedMessages(int lastProcessedMessage)
        {
            cachedMessageLock = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            List<NetworkMessage> cachedCache = new List<NetworkMessage>();
            cachedCache.AddRange(cachedMessages);
            cachedMessages.Clear();

            try
            {

                if (cachedCache.Count > 0)
                {
                    if (World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
                    {
                        // Messages go out one at a time in cached order, and each send is awaited
                        // before the next starts.
                        foreach (var msg in cachedCache)
                        {
                            //unsaved messages should be resent
                            if (msg.Index > lastProcessedMessage)
                                await InternalSendMessage(msg, true);
                        }
                    }
                }
            }
            finally
            {
                // Placed in finally so the gate reopens even if something in the try throws;
                // otherwise every later SendMessage would wait forever.
                cachedMessageLock.TrySetResult(true);
            }
        }

        /// <summary>
        /// Registers a fresh completion source under msg.Index, replacing any earlier one with the
        /// same index, and returns its task for SendRPCMessage to await.
        /// </summary>
        Task<NetworkMessage> WaitForResult(NetworkMessage msg)
        {
            var source = new TaskCompletionSource<NetworkMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            rpcHooks[msg.Index] = source;

            return source.Task;
        }

        /// <summary>
        /// One registration: the payload class to instantiate, the handler for incoming messages,
        /// and the flags handed to messages created by type.
        /// </summary>
        private class MessageEntry
        {
            public MessageDispatcherComponent.MessageHandler handler;
            public Type type;
            public bool makeSaveDirty = false;
            public bool cacheDuringLogin = true;
        }

        /// <summary>
        /// Builds an outgoing message. It activates the registered class with nonPublic true, so a
        /// private parameterless constructor works. It then stamps the message with the current UTC
        /// time from ToEpoch cast to uint, the next messageCounter value as index, payload size 0
        /// and the entry's flags. An unregistered type gives null.
        /// </summary>
        public NetworkMessage CreateMessage(ENetworkMessageType type, uint rpcKey = 0)
        {
            MessageEntry entry;
            entries.TryGetValue(type, out entry);

            if (entry == null) return null;

            var msg = Activator.CreateInstance(entry.type, true) as NetworkMessage;

            uint currentTimeStamp = (uint)DateTime.UtcNow.ToEpoch();

            msg?.SetInternals(type.ToString(), (ushort)type, 0, currentTimeStamp, messageCounter, rpcKey, entry.makeSaveDirty, entry.cacheDuringLogin);
            // Incremented even when the as cast yields null, so indices stay unique but can skip
            // values.
            messageCounter++;

            return msg;
        }

        /// <summary>
        /// Rebuilds a message from header fields. Unlike the other overload, it keeps the given
        /// index and timestamp and leaves messageCounter untouched.
        /// </summary>
        public NetworkMessage CreateMessage(ushort type, uint payloadSize, uint timestamp, uint index, uint rpcKey)
        {
            // IsDefined rejects numeric ids that have no named member, so a stray id returns null
            // before the lookup.
            if (!Enum.IsDefined(typeof(ENetworkMessageType), (ENetworkMessageType)type))
            {
                return null;
            }

            MessageEntry entry;
            entries.TryGetValue((ENetworkMessageType)type, out entry);

            if (entry == null) return null;

            var msg = Activator.CreateInstance(entry.type, true) as NetworkMessage;
            // The two flags passed here are read from the freshly activated instance, not from the
            // entry.
            msg?.SetInternals(Enum.GetName(typeof(ENetworkMessageType), (ENetworkMessageType)type), type, payloadSize, timestamp, index, rpcKey, msg.MakeDirt, msg.CacheDuringLogin);

            return msg;
        }

        /// <summary>
        /// Registers every message type the client handles. A null or omitted handler becomes
        /// NopMessageHandler, and calls that leave out the last two arguments use true for both
        /// flags. Handlers of global components are bound to the instances found now.
        /// </summary>
        private void RegisterMessages()
        {
            // cacheDuringLogin false lets LOGIN_START be sent during LOADING and skip the ONLINE
            // check in InternalSendMessage.
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.LOGIN_START, NopMessageHandler, false, false);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.HESTIA_CONFIG, HestiaConfigMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.USER_SAVE, World.GetGlobalComponent<PlayerSaveStorage>().OnSaveReceived, false, false);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.HEART_BEAT, World.GetGlobalComponent<EasyOnlineComponent>().HandleHeartBeat, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.NEED_OFFLINE_SAVE, World.GetGlobalComponent<PlayerSaveStorage>().NeedOfflineSaveMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.ACCOUNT_CONFLICT_QUESTION, World.GetGlobalComponent<EasyOnlineComponent>().HandleAccountConflictQuestion, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.ACCOUNT_CONFLICT_ANSWER, NopMessageHandler, false, false);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.LOGIN_STATUS, World.GetGlobalComponent<EasyOnlineComponent>().HandleLoginStatus, false, true);
            // Registered without flags, so this type, like the others written this way, gets
            // makeSaveDirty true and is cached during login.
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SYNC_TRANSACTION, NopMessageHandler);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SYNC_TRANSACTION_SOURCE, NopMessageHandler);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SYNC_TRANSACTION_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.PENDING_TRANSACTIONS, World.GetGlobalComponent<TransactionHandler>().HandlePendingTransactions, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.TIME_TOKEN, World.GetGlobalComponent<EasyOnlineComponent>().HandleTimeTokenNegotiation, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.TIME_TOKEN_ACK, NopMessageHandler, false, false);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.READ_INBOX, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.READ_INBOX_ACK, World.GetGlobalComponent<Inbox>().ReadInboxHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.DESYNC, World.GetGlobalComponent<EasyOnlineComponent>().HandleDesync, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.ACTIVATE_SKILL, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.POINTCUT_TRIGGERED, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, World.GetGlobalComponent<PointcutHandler>().HandlePointcuts, false, true);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SNS_INFO, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SNS_INFO_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.APPLY_HESTIA_CONFIG, NopMessageHandler, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.APPLY_HESTIA_CONFIG_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.GENERATE_REWARD_TILE, NopMessageHandler, false, true);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.GENERATE_COMBO_TILE, NopMessageHandler, false, true);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.COLLECT_TILE, NopMessageHandler);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.RESTART_REQUIRED, World.GetGlobalComponent<EasyOnlineComponent>().HandleRestartRequest, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.CREATE_CLAN, NopMessageHandler, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.CREATE_CLAN_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.ACTIVATE_SEM_EVENTS, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SEM_EVENTS, World.GetGlobalComponent<Game.SocialEvents.SEMComponent>().ReceiveEvents, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.CHANGE_LEVEL_DLC, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.CHECK_DAILY_REWARD_ACK, World.GetGlobalComponent<Game.DailyLogin.DailyLoginComponent>().HandleDailyRewardMessage, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.CHECK_DAILY_REWARD, NopMessageHandler, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.USER_SAVE_ACK, NopMessageHandler, false, false);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.PARTICIPATE_EVENT, NopMessageHandler);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.REWARD_EVENT, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.REWARD_EVENT_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SET_NOTIFICATIONS_FLAG, NopMessageHandler);

            // The gameplay actions below use the defaults, so they are created with makeSaveDirty
            // true and are held while login is in progress.
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.LEVEL_START, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.LEVEL_END, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.BUY_EXTRA_MOVES, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.BUY_BOOSTER, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.RECHARGE_SKILL, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.REGISTER_NARRATIVE_STEP, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.FINISH_NARRATIVE, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SET_LAST_INTERACTED_NARRATIVE, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SEND_PHOTO_DATA, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SELECT_CHARACTER, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.CLAIM_MISSION_REWARD, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.REFILL_LIVES, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.USE_INVENTORY_ITEM, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.FINISH_TUTORIAL, null);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.MUSIC_STATE, null);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SFXAMB_STATE, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SET_CHARACTER_ON_MAP, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SET_CUSTOMIZATION, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SET_LAST_SELECTED_ALBUM_CHARACTER, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.CLAIM_QUEST, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.CLAIM_INBOX_MESSAGE, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.STORY_PROGRESSION_COMPLETED_REMOVE, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.STORY_PROGRESSION_NEW_REMOVE, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.STORY_PROGRESSION_NARRATIVE_ADD, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.STORY_PROGRESSION_UPDATE, null, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.SPIN_THE_WHEEL, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SPIN_THE_WHEEL_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.PROTOCOL_ERROR, NopMessageHandler, false, false);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.NEW_USER, World.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().HandleNewUser, false, false);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.QUERY_HESTIA_CONFIG, NopMessageHandler, false, true);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.QUERY_HESTIA_CONFIG_ACK, NopMessageHandler, false, true);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SET_RATE_GAME_ACCEPTED, NopMessageHandler);
            // The switch message and its ack both skip caching, so they can go out before the
            // status reaches ONLINE.
            RegisterMessage<MessageNoParam>(ENetworkMessageType.SWITCH_TO_ONLINE, World.GetGlobalComponent<EasyOnlineComponent>().ReadyToOnlineSwitch, false, false);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SWITCH_TO_ONLINE_ACK, null, false, false);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SET_PIGGY_MAX_REACHED_TIME, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.SET_WHATS_NEW_SHOWN, null);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.CLAIM_SPE_BATTLEPASS_PREMIUM_REWARD, null);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.CLAIM_SPE_BATTLEPASS_FREE_REWARD, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.CHANGE_SPE_STATE, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.CHANGE_LANGUAGE, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.CHANGE_LANGUAGE_ACK, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.SET_AVAILABLE_ACTION_POINT_SHOWN);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.SET_AVAILABLE_DYNAMIC_ACTION_POINT_SHOWN);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.SET_GOOGLE_DISCLAIMER_ACCEPTED);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.PREPARE_IAP, null, false, false);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.PREPARE_IAP_ACK, null, false, false);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.ADD_DEEP_LINK_PAYLOAD, null);
            RegisterMessage<MessageNoParam>(ENetworkMessageType.ADD_DEEP_LINK_PAYLOAD_ACK, null);
            RegisterMessage<MessageIntParam>(ENetworkMessageType.GET_POST_PROGRESS_LEVELS, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.GET_POST_PROGRESS_LEVELS_ACK, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SET_POST_PROGRESS_STATUS, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.CLAIM_MILESTONE, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SET_EVENT_CHECK_STATE, null);

            RegisterMessage<MessageJsonParam>(ENetworkMessageType.GET_TOP_LEADERBOARD, null, false, true);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.GET_TOP_LEADERBOARD_ACK, World.GetGlobalComponent<LeaderboardComponent>().OnLeaderboardRefreshed, false, true);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SET_USER_DISPLAY_NAME, null);
            RegisterMessage<MessageJsonParam>(ENetworkMessageType.SET_USER_DISPLAY_NAME_ACK, null);
            RegisterMessage<MessageStringParam>(ENetworkMessageType.SET_USER_AVATAR, null);
            
            RegisterMessage<MessageNoParam>(ENetworkMessageType.LEVEL_END_ACK, null);

            RegisterMessage<MessageJsonParam>(ENetworkMessageType.ONLINE_LOG, NopMessageHandler, false, true);

            var unregisteredTypes = string.Join(",", ((ENetworkMessageType[])Enum.GetValues(typeof(ENetworkMessageType))).Where(e => e != ENetworkMessageType.NUM && !entries.ContainsKey(e) && !e.ToString().StartsWith("CHEAT")));

            // Fires only after all registrations above, so listeners can create messages of any
            // type registered here.
            OnMessagesRegistered?.Invoke();
        }

        /// <summary>
        /// Reads config as a JSON string, plus slot and forced, from the payload. It adds slot to
        /// the parsed config as _slot and stashes the result. The cast relies on HESTIA_CONFIG
        /// being registered with MessageJsonParam.
        /// </summary>
        void HestiaConfigMessageHandler(NetworkMessage msg)
        {
            var jsonMessage = (MessageJsonParam)msg;
            var hestiaCloudConfig = JObject.Parse(jsonMessage.Value.Value<string>("config"));
            hestiaCloudConfig.Add("_slot", jsonMessage.Value.Value<int>("slot"));
            bool forced = jsonMessage.Value.Value<bool>("forced");
            GameApplication.Instance.GetSystem<CaptainPlanet>().StashHestiaConfig(hestiaCloudConfig);

            //we received the hestia config after we have connect 
            //that means the transaction result we read when we logged in is invalid
            if (GameApplication.Instance.World.GetGlobalComponent<Store.StoreManager>().IsLoaded == false
                || GameApplication.Instance.World.GetGlobalComponent<PlayerSave>().IsVersionMatch == false)
            {
                // Runs when the store is not loaded or the save version does not match. Otherwise
                // the config stays stashed and is not applied here.
                GameApplication.Instance.World.GetGlobalComponent<PlayerSave>().UpdateClientId();
                GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().ApplyHestiaConfig(forced);
            }
        }
    }
}
