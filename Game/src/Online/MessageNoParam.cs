/*
 * Message with an empty payload: only the header goes on the wire, and payload reads and writes
 * succeed without touching the stream.
 */
using Ixtarex.Engine;

namespace Game.Online
{
    public class MessageNoParam : TypedNetworkMessage<object>
    {
        private MessageNoParam() { }

        public override bool DeserializePayload(NetworkByteStream stream)
        {
            return true;
        }

        protected override bool SerializePayload(NetworkByteStream stream)
        {
            return true;
        }
    }
}
