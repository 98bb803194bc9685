/*
 * Carries one UTF-8 string as a message payload, using the stream's tagged, length-prefixed,
 * zero-terminated string encoding.
 */
using Ixtarex.Engine;

namespace Game.Online
{
    public class MessageStringParam : TypedNetworkMessage<string>
    {
        private MessageStringParam(){ }

        public override bool DeserializePayload(NetworkByteStream stream)
        {
            return stream.ReadString(ref value);
        }

        protected override bool SerializePayload(NetworkByteStream stream)
        {
            stream.WriteString(value);
            return true;
        }
    }
}
