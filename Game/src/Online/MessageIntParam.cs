/*
 * Carries one 64-bit integer as a message payload, using the stream's tagged, big-endian long
 * encoding both ways.
 */
using Ixtarex.Engine;

namespace Game.Online
{
    public class MessageIntParam : TypedNetworkMessage<long>
    {
        private MessageIntParam() { }

        public override bool DeserializePayload(NetworkByteStream stream)
        {
            return stream.ReadLong(ref value);
        }

        protected override bool SerializePayload(NetworkByteStream stream)
        {
            stream.WriteLong(value);
            return true;
        }
    }
}
