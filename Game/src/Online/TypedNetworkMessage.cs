/*
 * Adds a typed payload value to NetworkMessage, plus static helpers that send it through the
 * world's message dispatcher. Send fires without waiting; SendRPC awaits the dispatcher's reply.
 * SendRPC returns null when there is no dispatcher, when the created message has another payload
 * type, or when the wait is cancelled.
 */
using System.Threading.Tasks;
using Ixtarex.Engine;

namespace Game.Online
{
    public abstract class TypedNetworkMessage<T> : NetworkMessage
    {
        protected T value = default(T);
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        protected TypedNetworkMessage() { }

        public static void Send(ENetworkMessageType type, T value, uint rpcIndex = 0)
        {
            var dispatcher = GameApplication.Instance.World.GetGlobalComponent<MessageDispatcherComponent>();
            if (dispatcher != null)
            {
                // The dispatcher builds the message for this type id; if that class carries a
                // different payload type, the as-cast gives null and nothing is sent.
                var msg = dispatcher.CreateMessage(type, rpcIndex) as TypedNetworkMessage<T>;

                if (msg != null)
                {
                    msg.Value = value;
                    dispatcher.SendMessage(msg);
                }
            }
        }

        public static async Task<NetworkMessage> SendRPC(ENetworkMessageType type, T value, int timeoutInMilis = 0)
        {
            var dispatcher = GameApplication.Instance.World.GetGlobalComponent<MessageDispatcherComponent>();
            if (dispatcher != null)
            {
                // RPC requests always pass 0 here, unlike Send, which forwards its rpcIndex.
                var msg = dispatcher.CreateMessage(type, 0) as TypedNetworkMessage<T>;

                if (msg != null)
                {
                    msg.Value = value;
                    try
                    {
                        return await dispatcher.SendRPCMessage(msg, timeoutInMilis);
                    }
                    catch(System.OperationCanceledException)
                    {
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
