/*
 * Defines the JSON body posted to the webhook. Each property serializes under its lower-case key,
 * and attachments become an array of color and text objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Game.Online
{
    public class Payload
    {
        [JsonProperty("channel")]
        public string Channel { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; }
    }
}
