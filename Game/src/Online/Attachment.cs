// Click to learn about Mattermost http://docs.mattermost.com/developer/webhooks-incoming.html

using Newtonsoft.Json;
namespace Game.Online
{
    /// <summary>
    /// One attachment entry of a webhook payload. The property names are fixed by the JsonProperty
    /// attributes.
    /// </summary>
    public class Attachment
    {
        [JsonProperty("color")]
        public string Color { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }

    }
}
