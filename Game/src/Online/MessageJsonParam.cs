/*
 * Carries a JSON token as a message payload, stored as a deflate-compressed byte-array record; a
 * token that cannot be read back fails deserialization.
 */
using Ixtarex.Engine;

using Newtonsoft.Json.Linq;
namespace Game.Online
{
    public class MessageJsonParam : TypedNetworkMessage<JToken>
    {
        private MessageJsonParam() { }

        public override bool DeserializePayload(NetworkByteStream stream)
        {
            value = stream.ReadJson();
            return value != null;
        }

        protected override bool SerializePayload(NetworkByteStream stream)
        {
            return stream.WriteJson(value);
        }
    }
}
